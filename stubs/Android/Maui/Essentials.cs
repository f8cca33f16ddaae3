// Stand-in for MAUI Essentials (Microsoft.Maui.ApplicationModel, .Communication, .Devices, .Storage) on the stand-in host:
// the main thread, the app context, app and device info, the launcher, browser, share and e-mail (recorded in Host.Records).
using Android.Content;
using StandIn;

namespace Microsoft.Maui.ApplicationModel
{
    public static class MainThread
    {
        public static bool IsMainThread => Host.IsMainThread;

        /// <summary>As MAUI: runs at once when already on the main thread, else posts to it.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Host.IsMainThread) action(); else Host.Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) =>
            InvokeOnMainThreadAsync(() => { action(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (Host.IsMainThread) return Task.FromResult(func());
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Host.Post(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> func) => InvokeOnMainThreadAsync<Task>(func).Unwrap();
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> func) => InvokeOnMainThreadAsync<Task<T>>(func).Unwrap();
    }

    public static class Platform
    {
        /// <summary>The application context, as MAUI gives it.</summary>
        public static Context AppContext => Host.Application;
        public static Android.App.Activity? CurrentActivity => Host.Current;
        public static void Init(Android.App.Activity activity, Android.OS.Bundle? bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public static class AppInfo
    {
        public static string PackageName => StandIn.Manifest.Package;
        public static string Name => StandIn.Manifest.Label;
        public static string VersionString => StandIn.Manifest.VersionName;
        public static Version Version => Version.TryParse(StandIn.Manifest.VersionName, out var v) ? v : new Version(1, 0);
        public static string BuildString => StandIn.Manifest.VersionCode.ToString();
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string? message) : base(message) { }
    }

    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }

    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(true);
        public static Task<bool> CanOpenAsync(Uri uri) => CanOpenAsync(uri.ToString());
        public static Task<bool> OpenAsync(Uri uri) => OpenAsync(uri.ToString());

        /// <summary>Starts a VIEW intent as MAUI does: an app activity if one takes it, else recorded.</summary>
        public static Task<bool> OpenAsync(string uri)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).AddFlags(ActivityFlags.NewTask);
            Host.StartActivity(intent, Host.Application);
            return Task.FromResult(true);
        }
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        public static Task<bool> OpenAsync(Uri uri) => OpenAsync(uri.ToString());
        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode) => OpenAsync(uri.ToString(), launchMode);

        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Host.Record("browser: " + uri);
            return Task.FromResult(true);
        }
    }

    public class ShareTextRequest
    {
        public ShareTextRequest() { }
        public ShareTextRequest(string text) => Text = text;
        public ShareTextRequest(string text, string title) { Text = text; Title = title; }
        public string? Title { get; set; }
        public string? Subject { get; set; }
        public string? Text { get; set; }
        public string? Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(string text) => RequestAsync(new ShareTextRequest(text));
        public static Task RequestAsync(string text, string title) => RequestAsync(new ShareTextRequest(text, title));

        /// <summary>Starts the share chooser as MAUI does; it leaves the app, so the host records it.</summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            var text = string.Join("\n", new[] { request.Text, request.Uri }.Where(s => !string.IsNullOrEmpty(s)));
            var send = new Intent(Intent.ActionSend).SetType("text/plain").PutExtra(Intent.ExtraText, text);
            if (request.Subject != null) send.PutExtra(Intent.ExtraSubject, request.Subject);
            Host.StartActivity(Intent.CreateChooser(send, request.Title), Host.Application);
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Maui.ApplicationModel.Communication
{
    public enum EmailBodyFormat { PlainText = 0, Html = 1 }

    public class EmailMessage
    {
        public EmailMessage() { }
        public EmailMessage(string subject, string body, params string[] to) { Subject = subject; Body = body; To = to.ToList(); }
        public string? Subject { get; set; }
        public string? Body { get; set; }
        public EmailBodyFormat BodyFormat { get; set; }
        public List<string>? To { get; set; } = new();
        public List<string>? Cc { get; set; } = new();
        public List<string>? Bcc { get; set; } = new();
    }

    public static class Email
    {
        public static Task ComposeAsync() => ComposeAsync(new EmailMessage());
        public static Task ComposeAsync(string subject, string body, params string[] to) => ComposeAsync(new EmailMessage(subject, body, to));

        /// <summary>The mail app's draft: recorded (to, subject, body) in Host.Records, so the screen shows it.</summary>
        public static Task ComposeAsync(EmailMessage? message)
        {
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
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;
        private DevicePlatform(string name) => _name = name;
        public static DevicePlatform Android { get; } = new("Android");
        public static DevicePlatform iOS { get; } = new("iOS");
        public static DevicePlatform Unknown { get; } = new("Unknown");
        public static DevicePlatform Create(string platform) => new(platform);
        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object? obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
        public override string ToString() => _name ?? "";
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string _name;
        private DeviceIdiom(string name) => _name = name;
        public static DeviceIdiom Phone { get; } = new("Phone");
        public static DeviceIdiom Tablet { get; } = new("Tablet");
        public static DeviceIdiom Unknown { get; } = new("Unknown");
        public bool Equals(DeviceIdiom other) => _name == other._name;
        public override bool Equals(object? obj) => obj is DeviceIdiom p && Equals(p);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public static bool operator ==(DeviceIdiom a, DeviceIdiom b) => a.Equals(b);
        public static bool operator !=(DeviceIdiom a, DeviceIdiom b) => !a.Equals(b);
        public override string ToString() => _name ?? "";
    }

    public enum DeviceType { Unknown = 0, Physical = 1, Virtual = 2 }

    public static class DeviceInfo
    {
        public static string Model => Android.OS.Build.Model;
        public static string Manufacturer => Android.OS.Build.Manufacturer;
        public static string Name => Android.OS.Build.Model;
        public static string VersionString => Android.OS.Build.VERSION.Release;
        public static Version Version => Version.TryParse(VersionString.Contains('.') ? VersionString : VersionString + ".0", out var v) ? v : new Version(0, 0);
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public enum DisplayOrientation { Unknown = 0, Portrait = 1, Landscape = 2 }
    public enum DisplayRotation { Unknown = 0, Rotation0 = 1, Rotation90 = 2, Rotation180 = 3, Rotation270 = 4 }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation, float rate = 60)
        {
            Width = width; Height = height; Density = density; Orientation = orientation; Rotation = rotation; RefreshRate = rate;
        }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
        public float RefreshRate { get; }
        public override string ToString() => $"{Width}x{Height} @{Density} {Orientation}";
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;
        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        private static DisplayOrientation _orientation = DisplayOrientation.Portrait;

        public static bool KeepScreenOn { get; set; }

        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var m = Android.Content.Res.Resources.Instance.DisplayMetrics;
                var portrait = _orientation != DisplayOrientation.Landscape;
                double w = Math.Min(m.WidthPixels, m.HeightPixels), h = Math.Max(m.WidthPixels, m.HeightPixels);
                return new DisplayInfo(portrait ? w : h, portrait ? h : w, m.Density, _orientation,
                    portrait ? DisplayRotation.Rotation0 : DisplayRotation.Rotation90);
            }
        }

        public static event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged;

        /// <summary>Stand-in hook: the device turns the phone; the change is raised on the main thread.</summary>
        public static void SetOrientation(DisplayOrientation orientation)
        {
            if (_orientation == orientation) return;
            _orientation = orientation;
            Host.Post(() => MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(MainDisplayInfo)));
        }
    }
}

namespace Microsoft.Maui.Storage
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Folder("files");
        public static string CacheDirectory => Folder("cache");

        private static string Folder(string name)
        {
            var path = Path.Combine(Host.DataDir, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
