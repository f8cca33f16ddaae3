// Stand-in for AndroidX.Core.App of the AndroidX Core binding: NotificationCompat (builder and styles), NotificationManagerCompat
// (Notify lists the notification in Host.Notifications), ActivityCompat (permissions granted at once) and ActivityOptionsCompat.
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityMin = -2, PriorityLow = -1, PriorityDefault = 0, PriorityHigh = 1, PriorityMax = 2;
        public const int DefaultAll = -1, DefaultSound = 1, DefaultVibrate = 2, DefaultLights = 4;
        public const int VisibilitySecret = -1, VisibilityPrivate = 0, VisibilityPublic = 1;
        public const string CategoryMessage = "msg", CategoryRecommendation = "recommendation", CategoryReminder = "reminder", CategoryStatus = "status";

        public abstract class Style : Java.Lang.Object
        {
            internal string? BigTextValue { get; set; }
            internal string? BigContentTitle { get; set; }
            internal string? SummaryText { get; set; }
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle() { }
            public BigTextStyle(Builder? builder) => builder?.SetStyle(this);
            public BigTextStyle BigText(string? cs) { BigTextValue = cs; return this; }
            public BigTextStyle BigText(Java.Lang.ICharSequence? cs) => BigText(cs?.ToString());
            public BigTextStyle SetBigContentTitle(string? title) { BigContentTitle = title; return this; }
            public BigTextStyle SetBigContentTitle(Java.Lang.ICharSequence? title) => SetBigContentTitle(title?.ToString());
            public BigTextStyle SetSummaryText(string? cs) { SummaryText = cs; return this; }
            public BigTextStyle SetSummaryText(Java.Lang.ICharSequence? cs) => SetSummaryText(cs?.ToString());
        }

        public class InboxStyle : Style
        {
            private readonly List<string?> _lines = new();
            public InboxStyle AddLine(string? cs) { _lines.Add(cs); BigTextValue = string.Join(" / ", _lines); return this; }
            public InboxStyle SetBigContentTitle(string? title) { BigContentTitle = title; return this; }
            public InboxStyle SetSummaryText(string? cs) { SummaryText = cs; return this; }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _n = new();
            private Style? _style;

            public Builder(Context? context, string channelId) => _n.ChannelId = channelId;
            public Builder(Context? context) { }

            public Builder SetChannelId(string channelId) { _n.ChannelId = channelId; return this; }
            public Builder SetContentTitle(string? title) { _n.Title = title; return this; }
            public Builder SetContentTitle(Java.Lang.ICharSequence? title) => SetContentTitle(title?.ToString());
            public Builder SetContentText(string? text) { _n.Text = text; return this; }
            public Builder SetContentText(Java.Lang.ICharSequence? text) => SetContentText(text?.ToString());
            public Builder SetSubText(string? text) => this;
            public Builder SetTicker(string? text) => this;
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap? icon) => this;
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent? intent) { _n.ContentIntent = intent; return this; }
            public Builder SetSound(Android.Net.Uri? sound) { _n.Sound = sound; return this; }
            public Builder SetVibrate(long[]? pattern) { _n.Vibrate = pattern; return this; }
            public Builder SetDefaults(int defaults) { _n.Defaults = (NotificationDefaults)defaults; return this; }
            public Builder SetPriority(int priority) { _n.Priority = priority; return this; }
            public Builder SetCategory(string? category) { _n.Category = category; return this; }
            public Builder SetStyle(Style? style) { _style = style; return this; }
            public Builder SetVisibility(int visibility) => this;
            public Builder SetColor(int argb) => this;
            public Builder SetLights(int argb, int onMs, int offMs) => this;
            public Builder SetNumber(int number) => this;
            public Builder SetWhen(long when) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Builder SetGroup(string? groupKey) => this;
            public Builder SetSilent(bool silent) { if (silent) { _n.Sound = null; _n.Vibrate = null; _n.Defaults = 0; } return this; }
            public Builder AddAction(int icon, string? title, PendingIntent? intent) => this;

            public Notification Build()
            {
                if (_style?.BigTextValue != null) _n.BigText = _style.BigTextValue;
                if (_style?.BigContentTitle != null && _n.Title == null) _n.Title = _style.BigContentTitle;
                return _n;
            }
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public const int ImportanceNone = 0, ImportanceMin = 1, ImportanceLow = 2, ImportanceDefault = 3, ImportanceHigh = 4, ImportanceMax = 5;
        private static readonly NotificationManagerCompat Instance = new();
        public static NotificationManagerCompat From(Context? context) => Instance;
        private static NotificationManager Manager => NotificationManager.Instance;

        public void Notify(int id, Notification notification) => Manager.Notify(id, notification);
        public void Notify(string? tag, int id, Notification notification) => Manager.Notify(tag, id, notification);
        public void Cancel(int id) => Manager.Cancel(id);
        public void Cancel(string? tag, int id) => Manager.Cancel(tag, id);
        public void CancelAll() => Manager.CancelAll();
        public bool AreNotificationsEnabled() => true;
        public void CreateNotificationChannel(NotificationChannel channel) => Manager.CreateNotificationChannel(channel);
        public NotificationChannel? GetNotificationChannel(string channelId) => Manager.GetNotificationChannel(channelId);
    }

    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        /// <summary>Every permission is granted: the activity's OnRequestPermissionsResult is posted with Granted.</summary>
        public static void RequestPermissions(global::Android.App.Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);

        public static bool ShouldShowRequestPermissionRationale(global::Android.App.Activity activity, string permission) => false;
        public static void FinishAffinity(global::Android.App.Activity activity) => activity.FinishAffinity();
        public static void FinishAfterTransition(global::Android.App.Activity activity) => activity.Finish();
        public static void Recreate(global::Android.App.Activity activity) => activity.Recreate();
    }

    public class ActivityOptionsCompat : Java.Lang.Object
    {
        public static ActivityOptionsCompat MakeSceneTransitionAnimation(global::Android.App.Activity activity, Android.Views.View sharedElement, string sharedElementName) => new();
        public static ActivityOptionsCompat MakeCustomAnimation(Context context, int enterResId, int exitResId) => new();
        public static ActivityOptionsCompat MakeBasic() => new();
        public Bundle ToBundle() => new();
    }
}
