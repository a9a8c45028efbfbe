/*
 * Starts and stops push notification registration through the platform IPushNotificationService,
 * tagging the device with the customer and the logged-in user.
 */
using System;
using System.Threading.Tasks;
using Common.DependencyServices;
using Common.Models;
using FM.Service;
using Xamarin.Forms;

namespace FMApp.Common.Helpers
{
    public static class FMPushNotifications
    {
        const string HubName = "<FM_NOTIFICATION_HUB_NAME>";
        const string ConnectionString = "<FM_NOTIFICATION_HUB_CONNECTION_STRING>";

        public static bool NotificationsEnabled { get; set; }

        /// <summary>
        /// Returns false without calling the service when no user is logged in, and also when Start
        /// throws; the exception is swallowed, so callers only see the boolean.
        /// </summary>
        public static async Task<bool> TryStartingNotifications()
        {
            if (!UserData.IsLoggedIn)
            {
                return false;
            }

            try
            {
                await DependencyService.Get<IPushNotificationService>().Start(HubName, ConnectionString, "customer:" + WS.CustomerID, "user:" + UserData.Email);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void Stop()
        {
            DependencyService.Get<IPushNotificationService>().Stop(HubName, ConnectionString);
        }
    }
}
