// Stand-in for the Android host process: the main looper thread, the installed app, its activity stack
// and what is shown over it. Not Android API; the device (stubs/Device) drives it.
using System.Collections.Concurrent;
using System.Reflection;
using Android.App;
using Android.Content;

namespace StandIn;

public static partial class Host
{
    private static readonly BlockingCollection<Action> Queue = new();
    private static readonly List<(DateTime due, long seq, Action action)> Delayed = new();
    private static long _seq;
    private static int _busy;
    private static Thread? _main;

    public static Assembly? App { get; private set; }
    public static string ResourceDir { get; private set; } = "";
    public static string DataDir { get; private set; } = "";
    public static Application Application { get; private set; } = null!;
    public static readonly List<Activity> Activities = new();
    /// <summary>Dialogs, sheets, popups, toasts and snackbars shown over the current activity, newest last.</summary>
    public static readonly List<object> Overlays = new();
    /// <summary>What left the app: intents for other apps, e-mail drafts, spoken text, notifications.</summary>
    public static readonly List<string> Records = new();
    public static readonly List<string> Notifications = new();
    public static bool Offline { get; set; }
    public static string Language { get; set; } = "ar";

    public static Activity? Current => Activities.LastOrDefault(a => !a.IsFinishing);
    public static bool IsMainThread => Thread.CurrentThread == _main;

    /// <summary>Installs the app: its assembly and resources, with the data folder of this phone.</summary>
    public static void Install(Assembly app, string dataDir)
    {
        App = app;
        ResourceDir = Path.Combine(Path.GetDirectoryName(app.Location)!, "Resources");
        DataDir = Path.GetFullPath(dataDir);
        Directory.CreateDirectory(DataDir);
        Res.Load(app);
        Net.Watch();
        if (_main == null)
        {
            _main = new Thread(Loop) { IsBackground = true, Name = "main" };
            _main.Start();
        }
        Invoke(() => Application = new Application());
    }

    private static void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new MainContext());
        while (true)
        {
            Action? next = null;
            lock (Delayed)
            {
                var now = DateTime.UtcNow;
                var due = Delayed.Where(d => d.due <= now).OrderBy(d => d.due).ThenBy(d => d.seq).FirstOrDefault();
                if (due.action != null)
                {
                    Delayed.Remove(due);
                    next = due.action;
                }
            }
            if (next == null && !Queue.TryTake(out next, 20)) continue;
            Interlocked.Increment(ref _busy);
            try { next(); }
            catch (Exception e) { Console.Error.WriteLine("main thread: " + e); }
            finally { Interlocked.Decrement(ref _busy); }
        }
    }

    public static void Post(Action action) => Queue.Add(action);

    public static void PostDelayed(Action action, long millis)
    {
        lock (Delayed) Delayed.Add((DateTime.UtcNow.AddMilliseconds(millis), _seq++, action));
    }

    /// <summary>Runs the action on the main thread and waits for it.</summary>
    public static void Invoke(Action action)
    {
        if (IsMainThread) { action(); return; }
        Exception? error = null;
        using var done = new ManualResetEventSlim();
        Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
        done.Wait();
        if (error != null) throw new Exception(error.Message, error);
    }

    public static T Invoke<T>(Func<T> func)
    {
        T result = default!;
        Invoke(() => { result = func(); });
        return result;
    }

    /// <summary>
    /// Lets the main thread settle: runs until nothing is queued, nothing runs on the thread pool and
    /// no delayed post is due within <paramref name="horizonMs"/>, for <paramref name="quietMs"/> in a row.
    /// </summary>
    public static void Settle(int quietMs = 400, int horizonMs = 3000, int maxMs = 20000)
    {
        var start = DateTime.UtcNow;
        var quietSince = DateTime.UtcNow;
        while ((DateTime.UtcNow - start).TotalMilliseconds < maxMs)
        {
            bool pending;
            lock (Delayed)
                pending = Delayed.Any(d => d.due <= DateTime.UtcNow.AddMilliseconds(horizonMs));
            pending |= Queue.Count > 0 || Volatile.Read(ref _busy) > 0 || ThreadPool.PendingWorkItemCount > 0 || Net.InFlight > 0;
            if (pending) quietSince = DateTime.UtcNow;
            else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMs) return;
            Thread.Sleep(10);
        }
    }

    public static void Record(string what)
    {
        lock (Records) Records.Add(what);
    }

    private sealed class MainContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => Host.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }
}

/// <summary>Counts the HTTP requests in flight (the app's own HttpClient calls included), so the device can wait for them.</summary>
public static class Net
{
    private static int _inFlight;
    public static int InFlight => Volatile.Read(ref _inFlight);

    static Net() => System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new Observer<System.Diagnostics.DiagnosticListener>(l =>
    {
        if (l.Name == "HttpHandlerDiagnosticListener")
            l.Subscribe(new Observer<KeyValuePair<string, object?>>(e =>
            {
                if (e.Key.EndsWith("HttpRequestOut.Start")) Interlocked.Increment(ref _inFlight);
                else if (e.Key.EndsWith("HttpRequestOut.Stop")) Interlocked.Decrement(ref _inFlight);
            }), (name, _, _) => name.StartsWith("System.Net.Http.HttpRequestOut"));
    }));

    /// <summary>Starts counting; called once at install.</summary>
    public static void Watch() { }

    private sealed class Observer<T>(Action<T> next) : IObserver<T>
    {
        public void OnNext(T value) => next(value);
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }
}
