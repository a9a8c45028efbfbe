/*
 * Keeps the signed-in user's account data in static properties and persists it in the
 * Xamarin.Forms application properties under keys that begin with "UserData.". Without a running
 * application, LoadSettings leaves all values unchanged and SaveSettings stores nothing.
 * SaveSettings writes every value and then starts a flush without awaiting it. LogOut clears the
 * login fields and saves at once, so IsLoggedIn reads false after the next LoadSettings.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.Models
{
    public static class UserData
    {
        const string KeyPrefix = "UserData.";

        public static string Auth { get; set; }
        public static string Email { get; set; }
        public static string DisplayedName { get; set; }
        /// <summary>
        /// Starts as empty rather than null, and LoadSettings keeps it that way: a missing value
        /// loads as "".
        /// </summary>
        public static string CustomerID { get; set; } = "";
        public static string CustomerName { get; set; }
        public static string CustomerAlias { get; set; }
        public static string EndPoint { get; set; }
        public static int SiteRightsID { get; set; }
        public static bool IsDemoUser { get; set; }

        /// <summary>
        /// Needs both a token and an email; if either is null or empty, the user counts as logged
        /// out.
        /// </summary>
        public static bool IsLoggedIn => !string.IsNullOrEmpty(Auth) && !string.IsNullOrEmpty(Email);

        public static void LoadSettings()
        {
            var properties = Application.Current?.Properties;
            if (properties == null)
            {
                return;
            }
            Auth = Get(properties, nameof(Auth)) as string;
            Email = Get(properties, nameof(Email)) as string;
            DisplayedName = Get(properties, nameof(DisplayedName)) as string;
            CustomerID = Get(properties, nameof(CustomerID)) as string ?? "";
            CustomerName = Get(properties, nameof(CustomerName)) as string;
            CustomerAlias = Get(properties, nameof(CustomerAlias)) as string;
            EndPoint = Get(properties, nameof(EndPoint)) as string;
            // A value that is absent or stored with another type falls back to 0 for SiteRightsID
            // and to false for IsDemoUser.
            SiteRightsID = Get(properties, nameof(SiteRightsID)) as int? ?? 0;
            IsDemoUser = Get(properties, nameof(IsDemoUser)) as bool? ?? false;
        }

        public static void SaveSettings()
        {
            var application = Application.Current;
            if (application == null)
            {
                return;
            }
            var properties = application.Properties;
            Set(properties, nameof(Auth), Auth);
            Set(properties, nameof(Email), Email);
            Set(properties, nameof(DisplayedName), DisplayedName);
            Set(properties, nameof(CustomerID), CustomerID);
            Set(properties, nameof(CustomerName), CustomerName);
            Set(properties, nameof(CustomerAlias), CustomerAlias);
            Set(properties, nameof(EndPoint), EndPoint);
            Set(properties, nameof(SiteRightsID), SiteRightsID);
            Set(properties, nameof(IsDemoUser), IsDemoUser);
            application.SavePropertiesAsync();
        }

        public static void LogOut()
        {
            // CustomerID, CustomerName, CustomerAlias and EndPoint are not cleared here, so they
            // stay saved after logout.
            Auth = null;
            Email = null;
            DisplayedName = null;
            SiteRightsID = 0;
            IsDemoUser = false;
            SaveSettings();
        }

        static object Get(IDictionary<string, object> properties, string name)
        {
            properties.TryGetValue(KeyPrefix + name, out object value);
            return value;
        }

        static void Set(IDictionary<string, object> properties, string name, object value)
        {
            // A null value removes the key instead of storing null, so the next Get finds no entry
            // and returns null.
            if (value == null)
            {
                properties.Remove(KeyPrefix + name);
            }
            else
            {
                properties[KeyPrefix + name] = value;
            }
        }
    }
}
