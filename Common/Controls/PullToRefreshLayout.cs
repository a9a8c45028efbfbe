using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// Holds pull-to-refresh state as bindable properties: whether pulling is allowed, whether a
    /// refresh is running, and the command that performs it. BeginRefresh starts a refresh from
    /// code.
    /// </summary>
    public class PullToRefreshLayout : ContentView
    {
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(PullToRefreshLayout), true);
        /// <summary>
        /// Two-way, so setting it in BeginRefresh reaches a bound view model, and the view model
        /// can set it back to false when done.
        /// </summary>
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(PullToRefreshLayout), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(PullToRefreshLayout), null);

        public bool IsPullToRefreshEnabled
        {
            get => (bool)GetValue(IsPullToRefreshEnabledProperty);
            set => SetValue(IsPullToRefreshEnabledProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        public void BeginRefresh()
        {
            // Returns without action when pulling is disabled, a refresh is already running, or
            // the command reports it cannot execute. A null command passes this check.
            if (!IsPullToRefreshEnabled || IsRefreshing || RefreshCommand?.CanExecute(null) == false)
                return;
            // IsRefreshing is set before the command runs, so a second BeginRefresh made during
            // the command returns early.
            SetValueCore(IsRefreshingProperty, true);
            RefreshCommand?.Execute(null);
        }
    }
}
