// Stand-in for AndroidX.Work (WorkManager) of the AndroidX bindings: enqueued work is kept in memory and in the data folder
// (work.json), so a restarted phone still has it; the device runs it with WorkManager.RunPending() ("run pending background
// work"): each worker is made with a context and parameters and its DoWork() runs on a thread-pool thread. Periodic work stays.
using System.Text.Json;
using Android.Content;
using StandIn;

namespace AndroidX.Work
{
    public interface IOperation { }

    internal sealed class Operation : Java.Lang.Object, IOperation { }

    /// <summary>Java enums bound as classes.</summary>
    public sealed class NetworkType : Java.Lang.Object
    {
        private readonly string _name;
        private NetworkType(string name) => _name = name;
        public static NetworkType NotRequired { get; } = new("NOT_REQUIRED");
        public override string ToString() => _name;
    }

    public class Constraints : Java.Lang.Object
    {
        public static Constraints None { get; } = new();
        public NetworkType RequiredNetworkType { get; private set; } = NetworkType.NotRequired;
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        public Guid Id { get; } = Guid.NewGuid();
        internal Type? WorkerType { get; set; }
        internal string? WorkerName { get; set; }
        internal TimeSpan? Interval { get; set; }
        internal Constraints Constraints { get; set; } = Constraints.None;
        internal List<string> TagList { get; } = new();

        public abstract class Builder : Java.Lang.Object { }
    }

    public sealed class PeriodicWorkRequest : WorkRequest
    {
        public new sealed class Builder : WorkRequest.Builder
        {
            private readonly PeriodicWorkRequest _r = new();
            private Builder(Type type, TimeSpan repeatInterval)
            {
                _r.WorkerType = type;
                _r.WorkerName = type.FullName;
                _r.Interval = repeatInterval < TimeSpan.FromMinutes(15) ? TimeSpan.FromMinutes(15) : repeatInterval;
            }
            public static Builder From<T>(TimeSpan repeatInterval) where T : ListenableWorker => new(typeof(T), repeatInterval);
            public PeriodicWorkRequest Build() => _r;
        }
    }

    public class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(Guid id, IEnumerable<string> tags, int runAttemptCount) { Id = id; Tags = tags.ToList(); RunAttemptCount = runAttemptCount; }
        public Guid Id { get; }
        public ICollection<string> Tags { get; }
        public int RunAttemptCount { get; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        private readonly WorkerParameters _params;

        protected ListenableWorker(Context appContext, WorkerParameters workerParams)
        {
            ApplicationContext = appContext;
            _params = workerParams;
        }

        public Context ApplicationContext { get; }

        internal abstract Result Run();

        /// <summary>The outcome of a work: Result.InvokeSuccess(), InvokeFailure() or InvokeRetry(), as the binding names them.</summary>
        public abstract class Result : Java.Lang.Object
        {
            public static Result InvokeSuccess() => new Success();
            public static Result InvokeFailure() => new Failure();
            public static Result InvokeRetry() => new Retry();
            public sealed class Success : Result { public override string ToString() => "success"; }
            public sealed class Failure : Result { public override string ToString() => "failure"; }
            public sealed class Retry : Result { public override string ToString() => "retry"; }
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams) { }
        public abstract Result DoWork();
        internal override Result Run() => DoWork();
    }

    public class WorkManager : Java.Lang.Object
    {
        private static readonly WorkManager Manager = new();
        private readonly List<Entry> _work = new();
        private string? _dataDir;

        private sealed class Entry
        {
            public Guid Id { get; set; }
            public string Worker { get; set; } = "";
            public double? IntervalMinutes { get; set; }
            public string? UniqueName { get; set; }
            public string? Network { get; set; }
            public List<string> Tags { get; set; } = new();
            public int Attempts { get; set; }
        }

        public static WorkManager GetInstance(Context? context) => Manager;

        public IOperation Enqueue(WorkRequest request) => Add(request, null, false);

        /// <summary>
        /// Runs the enqueued work whose constraints hold, each DoWork() on a thread-pool thread, waiting for it; one-time
        /// work that succeeded or failed is removed, periodic work stays. Returns how many works ran. Call it off the main thread.
        /// </summary>
        public static int RunPending()
        {
            var ran = 0;
            foreach (var entry in Manager.Change(_ => { }, w => w.ToList()))
            {
                if (Host.Offline && entry.Network is "CONNECTED" or "UNMETERED" or "METERED" or "NOT_ROAMING") continue;
                if (entry.Network == "UNMETERED" && !Host.Wifi) continue;
                var type = Host.App?.GetType(entry.Worker) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(entry.Worker)).FirstOrDefault(t => t != null);
                if (type == null) continue;
                ListenableWorker.Result result;
                try
                {
                    var worker = (ListenableWorker)Activator.CreateInstance(type, Host.Application, new WorkerParameters(entry.Id, entry.Tags, entry.Attempts))!;
                    result = Task.Run(worker.Run).GetAwaiter().GetResult() ?? ListenableWorker.Result.InvokeFailure();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("work " + entry.Worker + ": " + e);
                    result = ListenableWorker.Result.InvokeFailure();
                }
                ran++;
                Manager.Change(w =>
                {
                    var live = w.FirstOrDefault(e => e.Id == entry.Id);
                    if (live == null) return;
                    live.Attempts = result is ListenableWorker.Result.Retry ? live.Attempts + 1 : 0;
                    if (live.IntervalMinutes == null && result is not ListenableWorker.Result.Retry) w.Remove(live);
                });
            }
            return ran;
        }

        private IOperation Add(WorkRequest request, string? uniqueName, bool replace)
        {
            return Change(w =>
            {
                if (uniqueName != null && w.Any(e => e.UniqueName == uniqueName))
                {
                    if (!replace) return;
                    w.RemoveAll(e => e.UniqueName == uniqueName);
                }
                w.Add(new Entry
                {
                    Id = request.Id, Worker = request.WorkerName ?? request.WorkerType?.FullName ?? "", UniqueName = uniqueName,
                    IntervalMinutes = request.Interval?.TotalMinutes, Network = request.Constraints.RequiredNetworkType.ToString(),
                    Tags = request.TagList.ToList()
                });
            });
        }

        private IOperation Change(Action<List<Entry>> change)
        {
            Change(change, _ => 0);
            return new Operation();
        }

        /// <summary>Changes the list under the lock, loading it first when the data folder is another phone's, and saves it.</summary>
        private T Change<T>(Action<List<Entry>> change, Func<List<Entry>, T> read)
        {
            lock (_work)
            {
                var path = Path.Combine(Host.DataDir, "work.json");
                if (_dataDir != Host.DataDir)
                {
                    _dataDir = Host.DataDir;
                    _work.Clear();
                    if (File.Exists(path)) _work.AddRange(JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(path)) ?? new());
                }
                var before = JsonSerializer.Serialize(_work);
                change(_work);
                var after = JsonSerializer.Serialize(_work);
                if (after != before && Host.DataDir != "") File.WriteAllText(path, after);
                return read(_work);
            }
        }
    }
}
