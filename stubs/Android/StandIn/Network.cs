// The device's network switch (not Android API): offline / online and Wi-Fi / cellular, raising MAUI's
// Connectivity.ConnectivityChanged on the main thread as the phone's network broadcast would.
namespace StandIn;

public static partial class Host
{
    private static bool _wifi = true;

    /// <summary>True when the phone is on Wi-Fi, false on a cellular network (when online).</summary>
    public static bool Wifi => _wifi;

    public static void SetOffline(bool offline)
    {
        if (Offline == offline) return;
        Offline = offline;
        Microsoft.Maui.Networking.Connectivity.RaiseChanged();
    }

    public static void SetWifi(bool wifi)
    {
        if (_wifi == wifi) return;
        _wifi = wifi;
        if (!Offline) Microsoft.Maui.Networking.Connectivity.RaiseChanged();
    }
}
