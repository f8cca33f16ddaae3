// Stand-in for AndroidX.Core.App of the AndroidX Core binding: NotificationCompat (builder and styles), NotificationManagerCompat
// (Notify lists the notification in Host.Notifications), ActivityCompat (permissions granted at once) and ActivityOptionsCompat.
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const int DefaultSound = 1, DefaultVibrate = 2;

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _n = new();

            public Builder(Context? context, string channelId) => _n.ChannelId = channelId;

            public Builder SetContentTitle(string? title) { _n.Title = title; return this; }
            public Builder SetContentText(string? text) { _n.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent? intent) { _n.ContentIntent = intent; return this; }
            public Builder SetDefaults(int defaults) { _n.Defaults = (NotificationDefaults)defaults; return this; }

            public Notification Build()
            {
                // Returns the builder's own Notification on every call, so setters called after
                // Build change notifications already built; the library builds a new one each
                // time.
                return _n;
            }
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        private static readonly NotificationManagerCompat Instance = new();
        public static NotificationManagerCompat From(Context? context) => Instance;
        private static NotificationManager Manager => NotificationManager.Instance;

        public void Notify(int id, Notification notification) => Manager.Notify(id, notification);
    }

    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        /// <summary>Every permission is granted: the activity's OnRequestPermissionsResult is posted with Granted.</summary>
        public static void RequestPermissions(global::Android.App.Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }

    public class ActivityOptionsCompat : Java.Lang.Object
    {
        /// <summary>
        /// Ignores its arguments and returns empty options.
        /// </summary>
        public static ActivityOptionsCompat MakeSceneTransitionAnimation(global::Android.App.Activity activity, Android.Views.View sharedElement, string sharedElementName) => new();
        public Bundle ToBundle() => new();
    }
}
