// Stand-in for Android.OS of Mono.Android: bundles, the main looper's handler, timers and the build version.
using StandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object?> _map = new();
        internal Android.Content.Intent? Intent { get; init; }
        public Bundle() { }
        public void PutString(string? key, string? value) => _map[key ?? ""] = value;
        public void PutInt(string? key, int value) => _map[key ?? ""] = value;
        internal void Put(string key, object? value) => _map[key] = value;
        public object? Get(string? key) => _map.GetValueOrDefault(key ?? "");
        public string? GetString(string? key) => Get(key) as string;
        public int GetInt(string? key) => GetInt(key, 0);
        public int GetInt(string? key, int defaultValue) => Get(key) is int i ? i : defaultValue;
        public ICollection<string> KeySet() => _map.Keys.ToList();
    }

    public abstract class CountDownTimer : Java.Lang.Object
    {
        private readonly long _millisInFuture, _interval;
        private int _generation;
        protected CountDownTimer(long millisInFuture, long countDownInterval)
        {
            _millisInFuture = millisInFuture;
            _interval = countDownInterval;
        }
        public abstract void OnFinish();
        public abstract void OnTick(long millisUntilFinished);
        public void Cancel() => Interlocked.Increment(ref _generation);
        public CountDownTimer Start()
        {
            var generation = Interlocked.Increment(ref _generation);
            var end = DateTime.UtcNow.AddMilliseconds(_millisInFuture);
            void Step()
            {
                if (generation != _generation) return;
                var left = (long)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0) { OnFinish(); return; }
                if (left >= _interval) OnTick(left);
                Host.PostDelayed(Step, Math.Min(left, _interval));
            }
            // When millisInFuture is zero or less, Android's CountDownTimer calls OnFinish inside
            // Start, before Start returns. Here OnFinish comes later, from the posted step.
            Host.Post(Step);
            return this;
        }
    }

    public enum BuildVersionCodes { JellyBeanMr1 = 17, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// These are fixed values: this stub always reports API level 34, release 14 and the
            /// model and manufacturer below, while Android reads them from the device's build.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
            public static string Release => "14";
        }
        public static string Manufacturer => "StandIn";
        public static string Model => "Device";
    }
}
