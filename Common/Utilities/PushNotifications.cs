/*
 * Passes the data of a pressed push notification to the handler set in NotificationReceived. Null
 * data and a missing handler are both ignored.
 */
using System;
using System.Collections.Generic;

namespace Common.Utilities
{
    public static class PushNotifications
    {
        public static Action<Dictionary<string, string>> NotificationReceived { get; set; }

        public static void NotificationPressed(Dictionary<string, string> data)
        {
            if (data != null)
            {
                NotificationReceived?.Invoke(data);
            }
        }
    }
}
