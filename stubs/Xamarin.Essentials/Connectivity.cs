// Stand-in for Xamarin.Essentials (served only as a throwing reference build): network access as the host sets it.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static NetworkAccess networkAccess = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // The host sets the device's network state; a change is announced to the subscribers.
        public static NetworkAccess NetworkAccess
        {
            get => networkAccess;
            set
            {
                if (networkAccess == value)
                    return;
                networkAccess = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }
    }
}
