/*
 * Registers and unregisters the device's Firebase token with an Azure Notification Hub, and
 * receives Firebase messages, turning each non-empty data payload into a local notification
 * through NotificationService_Android. Both hub calls run on a pool thread and swallow any
 * exception, so the returned tasks complete normally even when registration fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Extensions;
using Common.DependencyServices;
using Firebase.Iid;

namespace Common.Droid.DependencyServices
{
    public class PushNotificationService_Android : IPushNotificationService
    {
        public Task Start(string hubName, string connectionString, params string[] tags)
        {
            // Task.Run unwraps the async registration, so the returned task finishes only when
            // registration does.
            return Task.Run(() => FCMService.RegisterDevice(hubName, connectionString, tags));
        }

        public Task Stop(string hubName, string connectionString)
        {
            return Task.Run(() => UnregisterDevice(hubName, connectionString));
        }

        private static async Task UnregisterDevice(string hubName, string connectionString)
        {
            try
            {
                var instanceIdResult = await FirebaseInstanceId.Instance.GetInstanceId().AsAsync<IInstanceIdResult>();
                var hub = new WindowsAzure.Messaging.NotificationHub(hubName, connectionString, Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext);
                // Removes every hub registration for this device's current token.
                hub.UnregisterAll(instanceIdResult.Token);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// These attributes declare the service and the Firebase messaging and instance-ID intents it
    /// receives.
    /// </summary>
    [Android.App.Service]
    [Android.App.IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [Android.App.IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FCMService : Firebase.Messaging.FirebaseMessagingService
    {

        public override void OnMessageReceived(Firebase.Messaging.RemoteMessage message)
        {
            var data = message.Data.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // Messages without a data payload are ignored here.
            if (data.Count == 0)
                return;

            // A random hash gives each notification its own ID, so new notifications do not
            // replace earlier ones unless two hashes collide.
            var notificationId = Guid.NewGuid().GetHashCode();
            NotificationService_Android.SendNotification(data, notificationId);
        }

        public static async Task RegisterDevice(string hubName, string connectionString, params string[] tags)
        {
            // The notification channel is created before the internet check, so it exists even
            // when registration is skipped while offline.
            NotificationService_Android.CreateNotificationChannel();
            
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
                return;

            try
            {
                var instanceIdResult = await FirebaseInstanceId.Instance.GetInstanceId().AsAsync<IInstanceIdResult>();
                var refreshedToken = instanceIdResult.Token;
                var hub = new WindowsAzure.Messaging.NotificationHub(hubName, connectionString, Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext);
                hub.Register(refreshedToken, tags);
            }
            catch (Exception)
            {
            }
        }
    }
}
