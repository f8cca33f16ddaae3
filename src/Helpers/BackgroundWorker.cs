using Android.App;
using Android.Content;
using AndroidX.Core.App;
using AndroidX.Work;
using Wordpress.Activities;

namespace Wordpress.Helpers;

/// <summary>
/// The hourly check that MainActivity enqueues: while notifications are on, asks the site for its
/// newest post and, when it is not the last one seen ("ArticleID"), as the feed's own check has
/// it, posts a notification that opens the app and keeps the new id.
/// </summary>
public class BackgroundWorker : Worker
{
    private const string ChannelId = "new_posts";

    public BackgroundWorker(Context context, WorkerParameters workerParams) : base(context, workerParams)
    {
    }

    public override Result DoWork()
    {
        try
        {
            if (!Function.Pref.GetBoolean("INotifications", true)) return Result.InvokeSuccess();
            if (Function.IsNotConnected()) return Result.InvokeRetry();

            var newest = GetJson.CheckNewPost(ApplicationContext).GetAwaiter().GetResult();
            var seen = Function.Pref?.GetString("ArticleID", "0");
            // "0" is both "none stored yet" and CheckNewPost's answer when the site gave no post.
            if (seen != "0" && newest is not (null or "0") && newest != seen)
            {
                Notify();
                GetJson.LastArticle(newest);
            }

            return Result.InvokeSuccess();
        }
        catch (Exception)
        {
            return Result.InvokeRetry();
        }
    }

    private void Notify()
    {
        var context = ApplicationContext;
        var manager = NotificationManager.FromContext(context);
        manager.CreateNotificationChannel(new NotificationChannel(ChannelId, context.GetString(Resource.String.app_name), NotificationImportance.Default));

        var intent = new Intent(context, typeof(SplashScreen));
        intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
        var defaults = (Function.Pref.GetBoolean("INotifSound", true) ? NotificationCompat.DefaultSound : 0) |
                       (Function.Pref.GetBoolean("INotifVibrate", true) ? NotificationCompat.DefaultVibrate : 0);
        var notification = new NotificationCompat.Builder(context, ChannelId)
            .SetContentTitle(context.GetString(Resource.String.app_name))
            .SetContentText(context.GetString(Resource.String.new_post_notification))
            .SetSmallIcon(Resource.Mipmap.ic_launcher)
            .SetAutoCancel(true)
            .SetDefaults(defaults)
            .SetContentIntent(PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.Immutable))
            .Build();
        NotificationManagerCompat.From(context).Notify(1, notification);
    }
}
