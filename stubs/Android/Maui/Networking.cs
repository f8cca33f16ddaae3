// Stand-in for MAUI Essentials' Microsoft.Maui.Networking: Connectivity reports Internet over Wi-Fi unless the device is
// set offline (StandIn.Host.SetOffline), and raises ConnectivityChanged on the main thread when that changes.
using StandIn;

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public enum ConnectionProfile { Unknown = 0, Bluetooth = 1, Cellular = 2, Ethernet = 3, WiFi = 4 }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }
        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
        public override string ToString() => $"{NetworkAccess} [{string.Join(", ", ConnectionProfiles)}]";
    }

    public static class Connectivity
    {
        /// <summary>
        /// This stub reports only None or Internet, and only a WiFi profile, set from the offline
        /// switch alone; MAUI reads the platform's actual network state and can report Local,
        /// ConstrainedInternet and other profiles.
        /// </summary>
        public static NetworkAccess NetworkAccess => Host.Offline ? NetworkAccess.None : NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            Host.Offline ? Array.Empty<ConnectionProfile>() : new[] { ConnectionProfile.WiFi };

        public static event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

        internal static void RaiseChanged()
        {
            var args = new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles.ToList());
            Host.Post(() => ConnectivityChanged?.Invoke(null, args));
        }
    }
}
