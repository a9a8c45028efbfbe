// Stands in for Rg.Plugins.Popup's PopupPage and popup animation types. Host hook: SendBackgroundClicked() taps the
// background around the popup (raises BackgroundClicked and, when CloseWhenBackgroundIsClicked, removes the page).
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), new ScaleAnimation());

        public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public event EventHandler BackgroundClicked;

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool IsAnimationEnabled
        {
            get => (bool)GetValue(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        public async Task SendBackgroundClicked()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (OnBackgroundClicked())
                await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
        void Preparing(View content, Pages.PopupPage page);

        void Disposing(View content, Pages.PopupPage page);

        Task Appearing(View content, Pages.PopupPage page);

        Task Disappearing(View content, Pages.PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>Animations end at once here, as every animation of the Xamarin.Forms stand-in.</summary>
    public class ScaleAnimation : IPopupAnimation
    {
        /// <summary>
        /// Rg.Plugins.Popup's ScaleAnimation scales the content as the popup appears and
        /// disappears; these bodies leave the content and the page untouched.
        /// </summary>
        public void Preparing(View content, Pages.PopupPage page)
        {
        }

        public void Disposing(View content, Pages.PopupPage page)
        {
        }

        public Task Appearing(View content, Pages.PopupPage page) => Task.CompletedTask;

        public Task Disappearing(View content, Pages.PopupPage page) => Task.CompletedTask;
    }
}
