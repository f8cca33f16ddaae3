// Stand-in for the notification parts of Mono.Android (Android.App.NotificationManager, NotificationChannel, Notification,
// PendingIntent; Android.Media.RingtoneManager, AudioAttributes; Android.Provider.Settings): a posted notification is listed
// in Host.Notifications as "notification: <title> — <text> [sound] [vibrate]".
using System.Runtime.CompilerServices;
using Android.Content;
using StandIn;

namespace Android.App
{
    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
    public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }
    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }
    [Flags] public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }
    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824, NoCreate = 536870912, CancelCurrent = 268435456, UpdateCurrent = 134217728,
        Immutable = 67108864, Mutable = 33554432
    }

    public class Notification : Java.Lang.Object
    {
        public string? ChannelId { get; internal set; }
        public string? Title { get; internal set; }
        public string? Text { get; internal set; }
        public string? BigText { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent? ContentIntent { get; set; }
        public Android.Net.Uri? Sound { get; set; }
        public long[]? Vibrate { get; set; }
        public NotificationDefaults Defaults { get; set; }
        public int Priority { get; internal set; }
        public string? Category { get; internal set; }

        /// <summary>How the screen lists it, with the channel's sound and vibration when it has them.</summary>
        public string Describe(NotificationChannel? channel)
        {
            var text = "notification: " + Title + " — " + (BigText ?? Text);
            if (Sound != null || Defaults.HasFlag(NotificationDefaults.Sound) || channel?.Sound != null) text += " [sound]";
            if (Vibrate is { Length: > 0 } || Defaults.HasFlag(NotificationDefaults.Vibrate) || channel?.ShouldVibrate() == true) text += " [vibrate]";
            return text;
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence? name, NotificationImportance importance) : this(id, name?.ToString(), importance) { }
        public NotificationChannel(string id, string? name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public NotificationImportance Importance { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public int LightColor { get; set; }
        public Android.Net.Uri? Sound { get; private set; }
        public Android.Media.AudioAttributes? AudioAttributes { get; private set; }
        private bool _vibrate;
        private long[]? _pattern;
        public void EnableVibration(bool vibration) => _vibrate = vibration;
        public bool ShouldVibrate() => _vibrate || _pattern is { Length: > 0 };
        public void SetVibrationPattern(long[]? pattern) { _pattern = pattern; if (pattern is { Length: > 0 }) _vibrate = true; }
        public long[]? GetVibrationPattern() => _pattern;
        public void SetSound(Android.Net.Uri? sound, Android.Media.AudioAttributes? audioAttributes) { Sound = sound; AudioAttributes = audioAttributes; }
        public void EnableLights(bool lights) { }
        public void SetShowBadge(bool showBadge) { }
        public void SetBypassDnd(bool bypassDnd) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager Instance { get; } = new();
        private readonly Dictionary<string, NotificationChannel> _channels = new();
        private readonly List<(string? tag, int id, string line)> _shown = new();
        private string _dataDir = "";

#pragma warning disable CA2255 // registers the system service when the library loads, as the host would at boot
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register() => SystemServices.Register(Context.NotificationService, Instance);

        public static NotificationManager FromContext(Context? context) => Instance;

        public void CreateNotificationChannel(NotificationChannel channel) { lock (_channels) _channels[channel.Id] = channel; }
        public void DeleteNotificationChannel(string channelId) { lock (_channels) _channels.Remove(channelId); }
        public NotificationChannel? GetNotificationChannel(string channelId) { lock (_channels) return _channels.GetValueOrDefault(channelId); }
        public IList<NotificationChannel> NotificationChannels { get { lock (_channels) return _channels.Values.ToList(); } }
        public bool AreNotificationsEnabled() => true;

        public void Notify(int id, Notification? notification) => Notify(null, id, notification);

        /// <summary>Lists the notification in Host.Notifications, in place of one with the same tag and id.</summary>
        public void Notify(string? tag, int id, Notification? notification)
        {
            if (notification == null) return;
            var line = notification.Describe(notification.ChannelId == null ? null : GetNotificationChannel(notification.ChannelId));
            lock (_shown)
            {
                Forget();
                var index = _shown.FindIndex(s => s.tag == tag && s.id == id);
                if (index >= 0) _shown[index] = (tag, id, line); else _shown.Add((tag, id, line));
                Publish();
            }
        }

        public void Cancel(int id) => Cancel(null, id);
        public void Cancel(string? tag, int id) { lock (_shown) { Forget(); _shown.RemoveAll(s => s.tag == tag && s.id == id); Publish(); } }
        public void CancelAll() { lock (_shown) { _shown.Clear(); Publish(); } }

        // A new data folder is a new phone: it shows none of the old one's notifications.
        private void Forget()
        {
            if (_dataDir == Host.DataDir) return;
            _dataDir = Host.DataDir;
            _shown.Clear();
        }

        private void Publish()
        {
            lock (Host.Notifications)
            {
                Host.Notifications.Clear();
                Host.Notifications.AddRange(_shown.Select(s => s.line));
            }
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; }
        public int RequestCode { get; }
        public PendingIntentFlags Flags { get; }
        private PendingIntent(Intent intent, int requestCode, PendingIntentFlags flags) { Intent = intent; RequestCode = requestCode; Flags = flags; }
        public static PendingIntent GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent, requestCode, flags);
        public static PendingIntent GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags, Android.OS.Bundle? options) => new(intent, requestCode, flags);
        public static PendingIntent GetBroadcast(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent, requestCode, flags);
        public static PendingIntent GetService(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent, requestCode, flags);
        /// <summary>Performs the intent, as tapping the notification does.</summary>
        public void Send() => Host.StartActivity(new Intent(Intent), Host.Application);
        public void Cancel() { }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }
    public enum AudioUsageKind { Unknown = 0, Media = 1, Alarm = 4, Notification = 5, NotificationRingtone = 6, NotificationEvent = 10 }
    public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2, Movie = 3, Sonification = 4 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Notification ? "notification_sound" : type == RingtoneType.Alarm ? "alarm_alert" : "ringtone"));
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioUsageKind Usage { get; private set; }
        public AudioContentType ContentType { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly AudioAttributes _attributes = new();
            public Builder SetUsage(AudioUsageKind usage) { _attributes.Usage = usage; return this; }
            public Builder SetContentType(AudioContentType contentType) { _attributes.ContentType = contentType; return this; }
            public AudioAttributes Build() => _attributes;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";
        public const string ExtraChannelId = "android.provider.extra.CHANNEL_ID";

        public static class System
        {
            public static Android.Net.Uri DefaultNotificationUri { get; } = Android.Net.Uri.Parse("content://settings/system/notification_sound");
            public static Android.Net.Uri DefaultRingtoneUri { get; } = Android.Net.Uri.Parse("content://settings/system/ringtone");
        }

        public static class Secure
        {
            public const string AndroidId = "android_id";
        }
    }
}
