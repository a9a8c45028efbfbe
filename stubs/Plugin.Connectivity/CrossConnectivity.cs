// Stands in for Plugin.Connectivity (CrossConnectivity.Current, IConnectivity, ConnectivityChanged). The device is
// connected unless the environment variable FM_OFFLINE is "1" or "true". Host hook: CrossConnectivity.SetConnected(bool)
// changes that setting at run time and raises ConnectivityChanged (on the caller's thread) when the state changes.
using System;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }

        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        const string OfflineSetting = "FM_OFFLINE";

        static readonly ConnectivityImplementation implementation = new ConnectivityImplementation();

        public static IConnectivity Current => implementation;

        public static void SetConnected(bool connected)
        {
            bool wasConnected = implementation.IsConnected;
            Environment.SetEnvironmentVariable(OfflineSetting, connected ? null : "1");
            if (wasConnected != connected)
                implementation.OnConnectivityChanged(connected);
        }

        class ConnectivityImplementation : IConnectivity
        {
            public bool IsConnected
            {
                get
                {
                    string offline = Environment.GetEnvironmentVariable(OfflineSetting);
                    return !(offline == "1" || string.Equals(offline, "true", StringComparison.OrdinalIgnoreCase));
                }
            }

            public event ConnectivityChangedEventHandler ConnectivityChanged;

            public void OnConnectivityChanged(bool connected) => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
        }
    }
}
