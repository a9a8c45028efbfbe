/*
 * Posts local notifications on Android. On Android 8 and later, CreateNotificationChannel has to
 * run before anything is posted, because every notification is built for the same channel id.
 * SendNotification turns a key/value payload into a tap intent carrying all the entries and shows
 * it under the caller's id.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Common.Droid.Controls;
using Plugin.CurrentActivity;

namespace Common.Droid.DependencyServices
{
    public static class NotificationService_Android
    {
        public const string ChannelId = "calbedex_notifications";

        public static void CreateNotificationChannel()
        {
            // Channels exist only from API 26 on, and older versions post without one.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            var channel = new NotificationChannel(ChannelId, "Notifications", NotificationImportance.Default);
            var notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        public static void SendNotification(Dictionary<string, string> data, int notificationId)
        {
            var context = Application.Context;
            // Targets the type of the activity currently shown, or the fallback when none is
            // tracked; ClearTop with SingleTop lets an existing instance receive the intent
            // instead of stacking a new one.
            var intent = new Intent(context, CrossCurrentActivity.Current.Activity?.GetType() ?? typeof(ExtentedFormsAppCompatActivity));
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            foreach (var entry in data)
                intent.PutExtra(entry.Key, entry.Value);
            intent.PutExtra("DLXNOTIFICATION", "true");

            data.TryGetValue("title", out var title);
            // "message" wins over "body", and if neither key is present the text stays null.
            if (!data.TryGetValue("message", out var message))
                data.TryGetValue("body", out message);

            // Using the notification id as request code keeps one pending intent per id, and
            // UpdateCurrent refreshes its extras when that id is reused.
            var pendingIntent = PendingIntent.GetActivity(context, notificationId, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            var notification = new NotificationCompat.Builder(context, ChannelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                .SetAutoCancel(true)
                .SetPriority(NotificationCompat.PriorityHigh)
                .SetContentIntent(pendingIntent)
                .Build();

            // Posting again with the same id replaces the notification already shown.
            NotificationManagerCompat.From(context).Notify(notificationId, notification);
        }
    }
}
