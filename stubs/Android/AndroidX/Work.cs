// Stand-in for AndroidX.Work (WorkManager) of the AndroidX bindings: enqueued periodic work is kept in the data folder
// (work.json), so a restarted phone still has it; the device runs it with WorkManager.RunPending() ("run pending background
// work"): each worker is made with a context and parameters and its DoWork() runs on a thread-pool thread. The work stays.
using System.Text.Json;
using Android.Content;
using StandIn;

namespace AndroidX.Work
{
    public interface IOperation { }

    internal sealed class Operation : Java.Lang.Object, IOperation { }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal string WorkerName { get; set; } = "";

        public abstract class Builder : Java.Lang.Object { }
    }

    public sealed class PeriodicWorkRequest : WorkRequest
    {
        public new sealed class Builder : WorkRequest.Builder
        {
            private readonly PeriodicWorkRequest _r = new();
            private Builder(Type type) => _r.WorkerName = type.FullName!;
            public static Builder From<T>(TimeSpan repeatInterval) where T : ListenableWorker => new(typeof(T));
            public PeriodicWorkRequest Build() => _r;
        }
    }

    public class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters() { }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context appContext, WorkerParameters workerParams) => ApplicationContext = appContext;

        public Context ApplicationContext { get; }

        internal abstract Result Run();

        /// <summary>The outcome of a work: Result.InvokeSuccess(), InvokeFailure() or InvokeRetry(), as the binding names them.</summary>
        public abstract class Result : Java.Lang.Object
        {
            public static Result InvokeSuccess() => new Success();
            public static Result InvokeFailure() => new Failure();
            public static Result InvokeRetry() => new Retry();
            public sealed class Success : Result { }
            public sealed class Failure : Result { }
            public sealed class Retry : Result { }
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
        private List<string>? _work;

        private static string FilePath => Path.Combine(Host.DataDir, "work.json");

        /// <summary>The enqueued workers' type names, read from the data folder the first time.</summary>
        private List<string> Work => _work ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<List<string>>(File.ReadAllText(FilePath)) ?? new() : new();

        public static WorkManager GetInstance(Context? context) => Manager;

        public IOperation Enqueue(WorkRequest request)
        {
            lock (Manager)
            {
                Work.Add(request.WorkerName);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Work));
            }
            return new Operation();
        }

        /// <summary>
        /// Runs the enqueued work, each DoWork() on a thread-pool thread, waiting for it; periodic work stays enqueued.
        /// Call it off the main thread.
        /// </summary>
        public static void RunPending()
        {
            List<string> work;
            lock (Manager) work = Manager.Work.ToList();
            foreach (var name in work)
            {
                var type = Host.App?.GetType(name);
                if (type == null) continue;
                try
                {
                    var worker = (ListenableWorker)Activator.CreateInstance(type, Host.Application, new WorkerParameters())!;
                    Task.Run(worker.Run).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("work " + name + ": " + e);
                }
            }
        }
    }
}
