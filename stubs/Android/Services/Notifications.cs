// Stand-in for the notification parts of Mono.Android (Android.App.NotificationManager, NotificationChannel, Notification,
// PendingIntent; Android.Media.RingtoneManager, AudioAttributes; Android.Provider.Settings): a posted notification is listed
// in Host.Notifications as "notification: <title> — <text> [sound] [vibrate]".
using Android.Content;
using StandIn;

namespace Android.App
{
    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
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

        /// <summary>How the screen lists it, with its sound and vibration when it has them.</summary>
        public string Describe()
        {
            var text = "notification: " + Title + " — " + (BigText ?? Text);
            if (Sound != null || Defaults.HasFlag(NotificationDefaults.Sound)) text += " [sound]";
            if (Vibrate is { Length: > 0 } || Defaults.HasFlag(NotificationDefaults.Vibrate)) text += " [vibrate]";
            return text;
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string? name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string? Name { get; set; }
        public NotificationImportance Importance { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager Instance { get; } = new();
        private readonly Dictionary<string, NotificationChannel> _channels = new();
        private readonly List<(string? tag, int id, string line)> _shown = new();

        /// <summary>
        /// The context is ignored and every caller shares one manager, unlike Android, which
        /// returns the system service for that context.
        /// </summary>
        public static NotificationManager FromContext(Context? context) => Instance;

        public void CreateNotificationChannel(NotificationChannel channel) { lock (_channels) _channels[channel.Id] = channel; }

        public void Notify(int id, Notification? notification) => Notify(null, id, notification);

        /// <summary>Lists the notification in Host.Notifications, in place of one with the same tag and id.</summary>
        public void Notify(string? tag, int id, Notification? notification)
        {
            if (notification == null) return;
            var line = notification.Describe();
            lock (_shown)
            {
                var index = _shown.FindIndex(s => s.tag == tag && s.id == id);
                if (index >= 0) _shown[index] = (tag, id, line); else _shown.Add((tag, id, line));
                Publish();
            }
        }

        public void CancelAll() { lock (_shown) { _shown.Clear(); Publish(); } }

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
        /// <summary>
        /// Each call makes a new object, and the flags are only stored. Android instead returns an
        /// existing PendingIntent that matches the intent and request code, and gives null under
        /// NoCreate when there is none.
        /// </summary>
        public static PendingIntent GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent, requestCode, flags);
    }
}

namespace Android.Provider
{
    public static class Settings { }
}
