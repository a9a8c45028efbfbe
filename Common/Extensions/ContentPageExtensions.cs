/*
 * Defines attached page properties for iOS swipe-back and status bar style, with swipe-back on and
 * dark content as the defaults.
 */
using Xamarin.Forms;

namespace Common.Extensions
{
    // Only iOS acts on these
    public static class ContentPageExtensions
    {
        public enum StatusBarStyleiOSEnum
        {
            DarkContent,
            LightContent
        }

        /// <summary>
        /// Each page keeps its own value, and the default of true holds until
        /// SetIOSSwipeBackEnabled changes it.
        /// </summary>
        public static readonly BindableProperty IOSSwipeBackEnabledProperty = BindableProperty.CreateAttached("IOSSwipeBackEnabled", typeof(bool), typeof(ContentPageExtensions), true);

        public static readonly BindableProperty StatusBarStyleiOSProperty = BindableProperty.CreateAttached("StatusBarStyleiOS", typeof(StatusBarStyleiOSEnum), typeof(ContentPageExtensions), StatusBarStyleiOSEnum.DarkContent);

        public static bool GetIOSSwipeBackEnabled(BindableObject page) => (bool)page.GetValue(IOSSwipeBackEnabledProperty);

        public static void SetIOSSwipeBackEnabled(BindableObject page, bool value) => page.SetValue(IOSSwipeBackEnabledProperty, value);

        /// <summary>
        /// Only a setter is offered for the status bar style, as an extension method on Page; the
        /// value stays DarkContent until it is called.
        /// </summary>
        public static void SetStatusBarStyleiOS(this Page page, StatusBarStyleiOSEnum value) => page.SetValue(StatusBarStyleiOSProperty, value);
    }
}
