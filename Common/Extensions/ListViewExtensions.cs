/*
 * Attaches a nested-scrolling flag to list views, with static get and set helpers.
 */
using Xamarin.Forms;

namespace Common.Extensions
{
    public static class ListViewExtensions
    {
        /// <summary>
        /// Defaults to true, so every list view has it on until the setter turns it off.
        /// </summary>
        public static readonly BindableProperty NestedScrollingEnabledProperty = BindableProperty.CreateAttached("NestedScrollingEnabled", typeof(bool), typeof(ListViewExtensions), true);

        public static bool GetNestedScrollingEnabled(BindableObject listView) => (bool)listView.GetValue(NestedScrollingEnabledProperty);

        public static void SetNestedScrollingEnabled(BindableObject listView, bool value) => listView.SetValue(NestedScrollingEnabledProperty, value);
    }
}
