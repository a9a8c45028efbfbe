/*
 * Static helpers shared by the FM and help desk apps. They fetch classification settings and
 * floor-plan labels from the web service, format map positions, validate email addresses and pick
 * per-app values for the app secret and crash-report info. Both service calls first check
 * connectivity through the IAppUtils dependency service. They return empty results when offline or
 * when the call throws, so callers never see those exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using RalsaRo.Geometry2D;
using FM.Database;
using FM.Service;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FM.Common.Helpers
{
    /// <summary>
    /// A label to draw on a floor plan, built by GetFloorPlanLabels from one SignPosition: map
    /// coordinates, text with blank lines removed, and the sign's color.
    /// </summary>
    public class RegistrationSign
    {
        public Double2 Position { get; set; }
        public string Text { get; set; }
        public uint Color { get; set; }
    }
    public static class FMUtilities
    {
        /// <summary>
        /// HelpDesk implicitly takes the value 2; GetAppSecret and UpdateInfo treat every value
        /// other than FM as the help desk app.
        /// </summary>
        public enum AppType { FM = 1, HelpDesk }

        public static async Task<RPC_ClassificationSettings> GetClassificationSettings(int masterID)
        {
            RPC_ClassificationSettings result = new RPC_ClassificationSettings();

            // Offline, the empty settings object created above is returned without calling the
            // service.
            if (DependencyService.Get<IAppUtils>().IsInternetAvailable())
            {
                try
                {
                    result = await WS.S.GetClassificationSettingsAsync(masterID);
                }
                catch (Exception)
                {
                    result = new RPC_ClassificationSettings();
                }
            }

            return result;
        }

        public static async Task<List<RegistrationSign>> GetFloorPlanLabels(int drawingMasterID)
        {
            List<SignPosition> floorSigns = new List<SignPosition>();

            if (DependencyService.Get<IAppUtils>().IsInternetAvailable())
            {
                try
                {
                    // The same drawing ID goes to the help desk endpoint or the FM endpoint,
                    // depending on WS.IsHelpDesk.
                    if (WS.IsHelpDesk)
                    {
                        floorSigns = await WS.S.GetFloorPlanLabelsHelpdeskAsync(drawingMasterID);
                    }
                    else
                    {
                        floorSigns = await WS.S.GetFloorPlanLabelsAsync(drawingMasterID);
                    }

                }
                catch (Exception)
                {
                    floorSigns = new List<SignPosition>();
                }
            }


            var result = new List<RegistrationSign>();
            // A null list from the service, or no list at all when offline or failing, yields an
            // empty result rather than null.
            if (floorSigns != null && floorSigns.Count > 0)
            {
                foreach (SignPosition signPos in floorSigns)
                {
                    result.Add(new RegistrationSign
                    {
                        Color = signPos.Color,
                        Position = new Double2(signPos.MapX, signPos.MapY),
                        Text = RemoveEmptyLines(signPos.Name)
                    });
                }
            }

            return result;
        }

        static string RemoveEmptyLines(string lines)
        {
            // With Multiline, the first alternative removes each whitespace-only line together
            // with its newline, and the second strips every carriage return; TrimEnd with an empty
            // array then trims trailing whitespace, so "A\r\n\r\nB\n" becomes "A\nB".
            return Regex.Replace(lines, @"^\s*$\n|\r", string.Empty, RegexOptions.Multiline).TrimEnd(new char[0]);
        }
        
        public static string GetPositionString(Double2? selectedPosition)
        {
            if (selectedPosition.HasValue == false)
            {
                return "";
            }

            var posX = selectedPosition.Value.X.ToString(CultureInfo.InvariantCulture);
            var posY = selectedPosition.Value.Y.ToString(CultureInfo.InvariantCulture);

            // Both coordinates are cut to their first eight characters only when each string is at
            // least ten long, so 12.3456789012 becomes "12.34567"; if either is shorter, both are
            // returned in full. Invariant culture keeps the decimal separator a period, so the ",
            // " between the values stays unambiguous.
            if (posX.Length >= 10 && posY.Length >= 10)
            {
                return posX.Substring(0, 8) + ", " + posY.Substring(0, 8);
            }

            return posX + ", " + posY;
        }

        public static void SetFMAndHelpDeskSpecificSettings()
        {
        }

        /// <summary>
        /// Returns one of four secrets, chosen by app type and by whether the runtime platform is
        /// Android.
        /// </summary>
        public static string GetAppSecret(AppType appType)
        {
            var isAndroid = Device.RuntimePlatform == "Android" ? true : false;
            if (appType == AppType.FM)
            {
                if (isAndroid == false)
                {
                    return "<FM_APP_SECRET_NON_ANDROID>";
                }
                else
                {
                    return "<FM_APP_SECRET_ANDROID>";
                }
            }
            else
            {
                if (isAndroid == false)
                {
                    return "<HELPDESK_APP_SECRET_NON_ANDROID>";
                }
                else
                {
                    return "<HELPDESK_APP_SECRET_ANDROID>";
                }
            }
        }

        public static void UpdateInfo(AppType appType)
        {
            if (appType == AppType.FM)
            {
                // The FM app builds the crash-report text from UserData, the help desk app from
                // Settings.
                CrashReporting.AdditionalInfo = UserData.DisplayedName + " (" + UserData.Email + ") - CustomerName: " + UserData.CustomerName;
            }
            else
            {
                CrashReporting.AdditionalInfo = Settings.UserEmail + " - CustomerName: " + Settings.CustomerName;
            }
        }
        
        public static bool IsValidEmailAddress(string emailAddress)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(emailAddress))
                    return false;

                var addr = new MailAddress(emailAddress);
                return addr.Address == emailAddress;
            }
            catch
            {
                return false;
            }
        }
    }
}
