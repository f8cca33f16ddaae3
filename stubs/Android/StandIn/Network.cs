// The device's network switch (not Android API): offline / online, raising MAUI's Connectivity.ConnectivityChanged on
// the main thread as the phone's network broadcast would.
namespace StandIn;

public static partial class Host
{
    public static void SetOffline(bool offline)
    {
        if (Offline == offline) return;
        Offline = offline;
        Microsoft.Maui.Networking.Connectivity.RaiseChanged();
    }
}
