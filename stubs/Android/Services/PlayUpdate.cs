// Stand-in for the Play Core in-app update binding (Xamarin.Google.Android.Play.Core.AppUpdate, .Install, .Install.Model,
// .Tasks): the store answers "no update available" unless a test sets AppUpdateManagerFactory.UpdateAvailable; a started
// update flow is recorded in Host.Records with its type and request code. Task listeners run on the main thread.
using StandIn;

namespace Xamarin.Google.Android.Play.Core.Tasks
{
    public interface IOnSuccessListener { void OnSuccess(Java.Lang.Object? result); }

    /// <summary>Play Core's task: already complete with its result; listeners are posted to the main thread.</summary>
    public class Task : Java.Lang.Object
    {
        private readonly Java.Lang.Object? _result;
        private readonly Java.Lang.Exception? _exception;
        internal Task(Java.Lang.Object? result, Java.Lang.Exception? exception = null) { _result = result; _exception = exception; }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            if (_exception == null) Host.Post(() => listener.OnSuccess(_result));
            return this;
        }
    }
}

namespace Xamarin.Google.Android.Play.Core.Install.Model
{
    public static class AppUpdateType { public const int Immediate = 1; }

    public static class UpdateAvailability
    {
        public const int UpdateNotAvailable = 1, UpdateAvailable = 2;
    }
}

namespace Xamarin.Google.Android.Play.Core.AppUpdate
{
    using Xamarin.Google.Android.Play.Core.Install.Model;
    using PlayTask = Xamarin.Google.Android.Play.Core.Tasks.Task;

    public class AppUpdateInfo : Java.Lang.Object
    {
        private readonly bool _available;
        private readonly int _versionCode;
        internal AppUpdateInfo(bool available, int versionCode) { _available = available; _versionCode = versionCode; }

        public int UpdateAvailability() => _available ? Install.Model.UpdateAvailability.UpdateAvailable : Install.Model.UpdateAvailability.UpdateNotAvailable;
        public bool IsUpdateTypeAllowed(int appUpdateType) => _available;
    }

    public interface IAppUpdateManager
    {
        /// <summary>Java's getAppUpdateInfo(), a property in the binding.</summary>
        PlayTask AppUpdateInfo { get; }
        bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, global::Android.App.Activity activity, int requestCode);
    }

    public static class AppUpdateManagerFactory
    {
        /// <summary>Stand-in switch for tests: whether the store offers an update (false: "no update available").</summary>
        public static bool UpdateAvailable { get; set; }
        /// <summary>Stand-in: the version code the store offers when an update is available.</summary>
        public static int AvailableVersionCode { get; set; } = global::StandIn.Manifest.VersionCode + 1;

        public static IAppUpdateManager Create(global::Android.Content.Context context) => new Manager();

        private sealed class Manager : Java.Lang.Object, IAppUpdateManager
        {
            public PlayTask AppUpdateInfo => new(new AppUpdateInfo(UpdateAvailable, UpdateAvailable ? AvailableVersionCode : 0));

            public bool StartUpdateFlowForResult(AppUpdateInfo info, int appUpdateType, global::Android.App.Activity activity, int requestCode)
            {
                if (info.UpdateAvailability() != Install.Model.UpdateAvailability.UpdateAvailable) return false;
                Host.Record($"in-app update flow: {(appUpdateType == AppUpdateType.Immediate ? "immediate" : "flexible")}, request code {requestCode}");
                return true;
            }
        }
    }
}
