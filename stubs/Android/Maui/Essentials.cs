// Stand-in for MAUI Essentials (Microsoft.Maui.ApplicationModel, .Communication, .Devices, .Storage) on the stand-in host:
// the main thread, the app context, app and device info, the launcher, browser, share and e-mail (recorded in Host.Records).
using Android.Content;
using StandIn;

namespace Microsoft.Maui.ApplicationModel
{
    public static class MainThread
    {
        /// <summary>As MAUI: runs at once when already on the main thread, else posts to it.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Host.IsMainThread) action(); else Host.Post(action);
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (Host.IsMainThread) return Task.FromResult(func());
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Host.Post(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }
    }

    public static class Platform
    {
        /// <summary>The application context, as MAUI gives it.</summary>
        public static Context AppContext => Host.Application;
        /// <summary>
        /// Both methods do nothing in this stub. In MAUI, Init registers the activity with
        /// Essentials, and OnRequestPermissionsResult passes permission results back to pending
        /// permission requests.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle? bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public static class AppInfo
    {
        public static string PackageName => StandIn.Manifest.Package;
        public static string Name => StandIn.Manifest.Label;
        public static string VersionString => StandIn.Manifest.VersionName;
    }

    public class FeatureNotSupportedException : NotSupportedException { }
}

namespace Microsoft.Maui.ApplicationModel.Communication
{
    public class EmailMessage
    {
        public EmailMessage() { }
        public string? Subject { get; set; }
        public string? Body { get; set; }
        public List<string>? To { get; set; } = new();
        public List<string>? Cc { get; set; } = new();
    }

    public static class Email
    {
        /// <summary>The mail app's draft: recorded (to, subject, body) in Host.Records, so the screen shows it.</summary>
        public static Task ComposeAsync(EmailMessage? message)
        {
            // No mail app is opened, and the task is already complete. MAUI's ComposeAsync opens
            // the device's mail app and throws FeatureNotSupportedException where composing isn't
            // supported.
            message ??= new EmailMessage();
            var lines = new List<string> { "e-mail draft to " + string.Join(", ", message.To ?? new List<string>()) };
            if (message.Cc is { Count: > 0 }) lines.Add("cc: " + string.Join(", ", message.Cc));
            lines.Add("subject: " + message.Subject);
            lines.Add("body: " + message.Body?.TrimEnd().Replace("\n", "\n   "));
            Host.Record(string.Join("\n   ", lines));
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Maui.Devices
{
    public static class DeviceInfo
    {
        public static string Model => Android.OS.Build.Model;
        public static string Manufacturer => Android.OS.Build.Manufacturer;
        public static string VersionString => Android.OS.Build.VERSION.Release;
        public static Version Version => Version.TryParse(VersionString.Contains('.') ? VersionString : VersionString + ".0", out var v) ? v : new Version(0, 0);
    }

    public enum DisplayOrientation { Unknown = 0, Portrait = 1, Landscape = 2 }

    public readonly struct DisplayInfo
    {
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public override string ToString() => $"{Width}x{Height} @{Density} {Orientation}";
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>The stand-in display never turns, so this is never raised.</summary>
        public static event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
    }
}

namespace Microsoft.Maui.Storage
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Folder("files");

        private static string Folder(string name)
        {
            var path = Path.Combine(Host.DataDir, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
