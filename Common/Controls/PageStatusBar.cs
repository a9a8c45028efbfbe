/*
 * Shows a centered, translated "No connection" label only while the device is offline and the bar
 * is enabled. It subscribes to the connectivity plugin's ConnectivityChanged in the constructor
 * and unsubscribes only in Dispose, so each instance must be disposed to stop receiving events.
 */
using System;
using Xamarin.Forms;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Common.Utilities;

namespace Common.Controls
{
    public class PageStatusBar : ContentView, IDisposable
    {
        readonly Label label = new Label { HorizontalTextAlignment = TextAlignment.Center };

        public PageStatusBar()
        {
            Content = label;
            CrossConnectivity.Current.ConnectivityChanged += Connectivity_Changed;
            Update(CrossConnectivity.Current.IsConnected);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                Update(CrossConnectivity.Current.IsConnected);
        }

        void Connectivity_Changed(object sender, ConnectivityChangedEventArgs e)
        {
            // The update is marshalled to the main thread before it touches the label.
            Device.BeginInvokeOnMainThread(() => Update(e.IsConnected));
        }

        void Update(bool isConnected)
        {
            label.Text = isConnected ? null : L.T("No connection");
            // Disabling the bar hides it even while offline.
            IsVisible = IsEnabled && !isConnected;
        }

        public void Dispose()
        {
            CrossConnectivity.Current.ConnectivityChanged -= Connectivity_Changed;
        }
    }
}
