// Stand-in for Android's activity manager: starts the app's activities from intents, keeps the back
// stack, and records the intents that go to other apps. Not Android API.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace StandIn;

public static partial class Host
{
    /// <summary>Called when an activity is started or finished, so the device can tell the screen changed.</summary>
    public static event Action? ActivitiesChanged;

    public static void StartActivity(Intent intent, Context? from)
    {
        var type = intent.ComponentType ?? ResolveInApp(intent);
        if (type == null)
        {
            if (intent.Data?.Scheme == "market") throw new ActivityNotFoundException("No Activity found to handle " + intent);
            Record("intent: " + intent);
            return;
        }
        Post(() => Launch(type, intent));
    }

    /// <summary>The app activity whose intent filter takes a VIEW intent's scheme and host, if any.</summary>
    public static Type? ResolveInApp(Intent intent)
    {
        if (App == null || intent.Data == null) return null;
        foreach (var t in App.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t)))
        foreach (IntentFilterAttribute f in Attribute.GetCustomAttributes(t, typeof(IntentFilterAttribute)))
            if (f.Actions.Contains(intent.Action) && f.DataScheme == intent.Data.Scheme && f.DataHost == intent.Data.Host)
                return t;
        return null;
    }

    public static Type? MainLauncher() => App?.GetTypes().FirstOrDefault(t =>
        (Attribute.GetCustomAttribute(t, typeof(ActivityAttribute)) as ActivityAttribute)?.MainLauncher == true);

    private static void Launch(Type type, Intent intent)
    {
        var attribute = Attribute.GetCustomAttribute(type, typeof(ActivityAttribute)) as ActivityAttribute;
        var single = attribute?.LaunchMode is LaunchMode.SingleInstance or LaunchMode.SingleTask;
        var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
        if (intent.Flags.HasFlag(ActivityFlags.ClearTask) && intent.Flags.HasFlag(ActivityFlags.NewTask))
            foreach (var a in Activities.ToList()) Remove(a, false);
        else if (existing != null && (single || intent.Flags.HasFlag(ActivityFlags.ClearTop)))
        {
            foreach (var a in Activities.SkipWhile(a => a != existing).Skip(1).ToList()) Remove(a, false);
            existing.Intent = intent;
            existing.DeliverNewIntent(intent);
            existing.Resume();
            ActivitiesChanged?.Invoke();
            return;
        }
        var previous = Current;
        var activity = (Activity)Activator.CreateInstance(type)!;
        Activities.Add(activity);
        previous?.Pause();
        activity.Launch(intent, null);
        if (previous != null && (Attribute.GetCustomAttribute(previous.GetType(), typeof(ActivityAttribute)) as ActivityAttribute)?.NoHistory == true)
            previous.Finish();
        ActivitiesChanged?.Invoke();
    }

    /// <summary>Destroys a finished activity and resumes the one below it.</summary>
    public static void Remove(Activity activity) => Remove(activity, true);

    private static void Remove(Activity activity, bool resumeBelow)
    {
        activity.IsFinishing = true;
        if (!Activities.Contains(activity)) return;
        lock (Overlays) Overlays.RemoveAll(o => o is IOverlay ov && ov.Owner == activity);
        activity.Destroy();
        Activities.Remove(activity);
        if (resumeBelow) Current?.Resume();
        ActivitiesChanged?.Invoke();
    }

    public static void Recreate(Activity activity)
    {
        var index = Activities.IndexOf(activity);
        if (index < 0) return;
        lock (Overlays) Overlays.RemoveAll(o => o is IOverlay ov && ov.Owner == activity);
        activity.Destroy();
        var fresh = (Activity)Activator.CreateInstance(activity.GetType())!;
        Activities[index] = fresh;
        fresh.Launch(activity.Intent ?? new Intent(), new Android.OS.Bundle());
        ActivitiesChanged?.Invoke();
    }
}

/// <summary>Something shown over an activity (dialog, sheet, popup, toast, snackbar): the device prints and addresses it.</summary>
public interface IOverlay
{
    Activity? Owner { get; }
    /// <summary>The view tree shown, if any.</summary>
    Android.Views.View? Content { get; }
    /// <summary>A one-line heading for the screen (e.g. "toast: Saved").</summary>
    string Describe();
    /// <summary>Closes it as the back key would.</summary>
    void Back();
    /// <summary>Gone by itself after a while (toast, snackbar): back goes past it.</summary>
    bool Transient => false;
}
