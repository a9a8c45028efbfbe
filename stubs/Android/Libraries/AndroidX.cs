// Stand-in for the AndroidX libraries 002 binds to (Core, AppCompat, Fragment, Browser): compat helpers over the stand-in's Android classes.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);

        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);

        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// The authority is ignored and the result is a plain file URI. AndroidX's FileProvider
        /// gives a content URI under that authority.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.FromFile(file);
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);

        /// <summary>
        /// This is always false. Android returns true after the user has denied the permission
        /// without asking not to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager manager;

        NotificationManagerCompat(Context context)
        {
            manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
        }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context);

        /// <summary>
        /// This is always true, whatever the notification settings are. AndroidX reflects the
        /// user's choice.
        /// </summary>
        public bool AreNotificationsEnabled() => true;

        public void Notify(int id, Notification notification) => manager.Notify(id, notification);

        public void Cancel(int id) => manager.Cancel(id);
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityDefault = 0;
        public const int PriorityHigh = 1;

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            /// <summary>
            /// SetSmallIcon, SetPriority and SetStyle keep nothing, so a built notification carries
            /// no icon, priority or style. AndroidX stores each of them on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetPriority(int pri) => this;
            public Builder SetStyle(Style style) => this;

            /// <summary>
            /// The same Notification comes back from every call, so setter calls made after Build
            /// change a notification already handed out.
            /// </summary>
            public Notification Build() => notification;
        }

        public abstract class Style : Java.Lang.Object { }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text) => this;
        }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity { }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity { }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        View.IOnClickListener navigationOnClickListener;

        public Toolbar(Context context) : base(context) { }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
        public string Subtitle { get; set; }

        public void SetNavigationOnClickListener(View.IOnClickListener listener) => navigationOnClickListener = listener;

        /// <summary>A tap on the navigation (back) button.</summary>
        public bool PerformNavigationClick()
        {
            navigationOnClickListener?.OnClick(this);
            return navigationOnClickListener != null;
        }
    }

    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context) : base(context) { }
    }

    public class AppCompatImageButton : Android.Widget.ImageButton
    {
        public AppCompatImageButton(Context context) : base(context) { }
    }
}

namespace AndroidX.Browser.CustomTabs
{
    /// <summary>Opens the URL in the device's browser: an activity the host records and that covers the app.</summary>
    public class CustomTabsIntent : Java.Lang.Object
    {
        CustomTabsIntent()
        {
            Intent = new Intent(Intent.ActionView);
        }

        public Intent Intent { get; }

        public void LaunchUrl(Context context, Android.Net.Uri url)
        {
            Intent.SetData(url);
            context.StartActivity(Intent);
        }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetShowTitle(bool showTitle) => this;

            public CustomTabsIntent Build() => new CustomTabsIntent();
        }
    }
}
