using System;
using System.Collections.Generic;

namespace Common.Utilities
{
    /// <summary>
    /// Hands the data of a pressed push notification to the app.
    /// </summary>
    public static class PushNotifications
    {
        /// <summary>Gets the data of each notification the user pressed.</summary>
        public static Action<Dictionary<string, string>> NotificationReceived { get; set; }

        /// <summary>Called by the platform when the app is opened from a notification; null data is no notification.</summary>
        public static void NotificationPressed(Dictionary<string, string> data)
        {
            if (data != null)
            {
                NotificationReceived?.Invoke(data);
            }
        }
    }
}
