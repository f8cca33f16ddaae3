// The app's manifest as the stand-in host reads it (not Android API).
namespace StandIn;

/// <summary>The app's manifest package and label, read from Properties/AndroidManifest.xml beside the app.</summary>
public static class Manifest
{
    private static System.Xml.Linq.XElement? Root
    {
        get
        {
            var path = Path.Combine(Path.GetDirectoryName(Host.ResourceDir) ?? "", "Properties", "AndroidManifest.xml");
            return File.Exists(path) ? System.Xml.Linq.XDocument.Load(path).Root : null;
        }
    }
    public static string Package => (string?)Root?.Attribute("package") ?? "app";
    public static string VersionName => (string?)Root?.Attribute(Res.AndroidNs + "versionName") ?? "1.0";
    public static int VersionCode => int.TryParse((string?)Root?.Attribute(Res.AndroidNs + "versionCode"), out var v) ? v : 1;
    public static string Label => Res.Resolve((string?)Root?.Element("application")?.Attribute(Res.AndroidNs + "label") ?? Package);
}
