/*
 * Defines attached properties that mark a toolbar item as a left bar button and choose an iOS
 * bottom bar orientation per page, defaulting to false and Default.
 */
using Xamarin.Forms;

namespace Common.Extensions
{
    public static class ToolbarExtensions
    {
        public enum BottomBarOrientation
        {
            Default,
            None,
            Horizontal,
            Left
        }

        public static readonly BindableProperty IsLeftBarButtonProperty = BindableProperty.CreateAttached("IsLeftBarButton", typeof(bool), typeof(ToolbarExtensions), false);

        public static readonly BindableProperty BottomBarOrientationiOSProperty = BindableProperty.CreateAttached("BottomBarOrientationiOS", typeof(BottomBarOrientation), typeof(ToolbarExtensions), BottomBarOrientation.Default);

        public static bool GetIsLeftBarButton(this BindableObject item) => (bool)item.GetValue(IsLeftBarButtonProperty);

        /// <summary>
        /// Called with no value, it marks the item as a left bar button.
        /// </summary>
        public static void SetIsLeftBarButton(this BindableObject item, bool value = true) => item.SetValue(IsLeftBarButtonProperty, value);

        /// <summary>
        /// Unlike the item helpers, these orientation helpers are plain static methods, not
        /// extension methods.
        /// </summary>
        public static BottomBarOrientation GetBottomBarOrientationiOS(BindableObject page) => (BottomBarOrientation)page.GetValue(BottomBarOrientationiOSProperty);

        public static void SetBottomBarOrientationiOS(BindableObject page, BottomBarOrientation value) => page.SetValue(BottomBarOrientationiOSProperty, value);
    }
}
