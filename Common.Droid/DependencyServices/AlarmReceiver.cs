/*
 * Posts a notification that arrives packed inside a broadcast intent, under the id sent alongside
 * it.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace Common.Droid.DependencyServices
{
    [BroadcastReceiver]
    public class AlarmReceiver: BroadcastReceiver
    {
        /// <summary>
        /// Senders must store the extras under these same keys, or OnReceive reads nothing.
        /// </summary>
        public static string NOTIFICATION_ID = "notification_id";
        public static string NOTIFICATION = "notification";

        public override void OnReceive(Context context, Intent intent)
        {
            var notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            var notification = (Notification)intent.GetParcelableExtra(NOTIFICATION);
            // If the id extra is missing, it defaults to 0, so such notifications replace one
            // another.
            var id = intent.GetIntExtra(NOTIFICATION_ID, 0);

            notificationManager?.Notify(id, notification);
        }
    }
}
