// Stand-in for Android.App notifications, pending intents and AlertDialog of Mono.Android: shown notifications and dialogs are recorded by the host.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Android.App
{
    public class Notification : Java.Lang.Object, IParcelable
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        internal readonly Dictionary<int, Notification> Active = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels)
                Channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            lock (Active)
                Active[id] = notification;
        }

        public void Cancel(int id)
        {
            lock (Active)
                Active.Remove(id);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 67108864,
        UpdateCurrent = 134217728,
        CancelCurrent = 268435456,
        OneShot = 1073741824,
    }

    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        PendingIntent(Intent intent, int requestCode)
        {
            Intent = intent;
            RequestCode = requestCode;
        }

        public Intent Intent { get; }
        public int RequestCode { get; }

        /// <summary>
        /// Context and flags are ignored here and each call gives a new object; on Android a call
        /// with an equal intent and request code gives back the existing pending intent, and the
        /// flags decide whether its extras are updated or it is cancelled first.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, requestCode);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, requestCode);
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class AlertDialog : Java.Lang.Object
    {
        readonly Dictionary<DialogButtonType, (string text, EventHandler<DialogClickEventArgs> handler)> buttons = new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();

        AlertDialog() { }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public bool IsShowing { get; private set; }

        /// <summary>The buttons' texts, for the host to show.</summary>
        public IReadOnlyDictionary<DialogButtonType, string> ButtonTexts
        {
            get
            {
                var texts = new Dictionary<DialogButtonType, string>();
                foreach (var b in buttons)
                    texts[b.Key] = b.Value.text;
                return texts;
            }
        }

        public void Show()
        {
            IsShowing = true;
            AndroidHost.Current.Record(this);
        }

        public void Dismiss() => IsShowing = false;

        internal void Click(DialogButtonType which)
        {
            if (!buttons.TryGetValue(which, out var button))
                throw new InvalidOperationException($"The dialog \"{Title}\" has no {which} button");
            // The dialog is marked dismissed before the handler runs, so IsShowing is already
            // false inside it; on Android the button's listener runs first and the dismissal
            // follows.
            Dismiss();
            button.handler?.Invoke(this, new DialogClickEventArgs((int)which));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Neutral, text, handler);

            Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons[which] = (text, handler);
                return this;
            }

            /// <summary>
            /// Each call gives back the same dialog object, unlike Android, where every create call
            /// builds a new dialog.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}
