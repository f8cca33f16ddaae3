// Stand-in for the Play Core in-app update binding (Xamarin.Google.Android.Play.Core.AppUpdate, .Install, .Install.Model,
// .Tasks): the store answers "no update available" unless a test sets AppUpdateManagerFactory.UpdateAvailable; a started
// update flow is recorded in Host.Records with its type and request code. Task listeners run on the main thread.
using StandIn;

namespace Xamarin.Google.Android.Play.Core.Tasks
{
    public interface IOnSuccessListener { void OnSuccess(Java.Lang.Object? result); }
    public interface IOnFailureListener { void OnFailure(Java.Lang.Exception exception); }
    public interface IOnCompleteListener { void OnComplete(Task task); }

    /// <summary>Play Core's task: already complete with its result; listeners are posted to the main thread.</summary>
    public class Task : Java.Lang.Object
    {
        private readonly Java.Lang.Object? _result;
        private readonly Java.Lang.Exception? _exception;
        internal Task(Java.Lang.Object? result, Java.Lang.Exception? exception = null) { _result = result; _exception = exception; }

        public bool IsComplete => true;
        public bool IsSuccessful => _exception == null;
        public Java.Lang.Object? Result => _exception == null ? _result : throw _exception;
        public Java.Lang.Exception? Exception => _exception;

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            if (_exception == null) Host.Post(() => listener.OnSuccess(_result));
            return this;
        }

        public Task AddOnSuccessListener(global::Android.App.Activity activity, IOnSuccessListener listener) => AddOnSuccessListener(listener);

        public Task AddOnFailureListener(IOnFailureListener listener)
        {
            if (_exception != null) Host.Post(() => listener.OnFailure(_exception));
            return this;
        }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            Host.Post(() => listener.OnComplete(this));
            return this;
        }
    }
}

namespace Xamarin.Google.Android.Play.Core.Install.Model
{
    public static class AppUpdateType { public const int Flexible = 0; public const int Immediate = 1; }

    public static class UpdateAvailability
    {
        public const int Unknown = 0, UpdateNotAvailable = 1, UpdateAvailable = 2, DeveloperTriggeredUpdateInProgress = 3;
    }

    public static class InstallStatus
    {
        public const int Unknown = 0, Pending = 1, Downloading = 2, Installing = 3, Installed = 4, Failed = 5, Canceled = 6, Downloaded = 11;
    }
}

namespace Xamarin.Google.Android.Play.Core.Install
{
    public class InstallState : Java.Lang.Object
    {
        public int InstallStatus() => Model.InstallStatus.Unknown;
        public int InstallErrorCode() => 0;
        public long BytesDownloaded() => 0;
        public long TotalBytesToDownload() => 0;
        public string PackageName() => global::StandIn.Manifest.Package;
    }

    public interface IInstallStateUpdatedListener { void OnStateUpdate(InstallState state); }
}

namespace Xamarin.Google.Android.Play.Core.AppUpdate
{
    using Xamarin.Google.Android.Play.Core.Install;
    using Xamarin.Google.Android.Play.Core.Install.Model;
    using PlayTask = Xamarin.Google.Android.Play.Core.Tasks.Task;

    public class AppUpdateInfo : Java.Lang.Object
    {
        private readonly bool _available;
        private readonly int _versionCode;
        internal AppUpdateInfo(bool available, int versionCode) { _available = available; _versionCode = versionCode; }

        public int UpdateAvailability() => _available ? Install.Model.UpdateAvailability.UpdateAvailable : Install.Model.UpdateAvailability.UpdateNotAvailable;
        public bool IsUpdateTypeAllowed(int appUpdateType) => _available;
        public bool IsUpdateTypeAllowed(AppUpdateOptions options) => _available;
        public int AvailableVersionCode() => _versionCode;
        public int InstallStatus() => Install.Model.InstallStatus.Unknown;
        public string PackageName() => global::StandIn.Manifest.Package;
        public int UpdatePriority() => 0;
        public Java.Lang.Integer? ClientVersionStalenessDays() => _available ? new Java.Lang.Integer(1) : null;
        public long BytesDownloaded() => 0;
        public long TotalBytesToDownload() => 0;
    }

    public class AppUpdateOptions : Java.Lang.Object
    {
        private AppUpdateOptions(int type) => AppUpdateType = type;
        public int AppUpdateType { get; }
        public static AppUpdateOptions DefaultOptions(int appUpdateType) => new(appUpdateType);
    }

    public interface IAppUpdateManager
    {
        /// <summary>Java's getAppUpdateInfo(), a property in the binding.</summary>
        PlayTask AppUpdateInfo { get; }
        PlayTask GetAppUpdateInfo();
        bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, global::Android.App.Activity activity, int requestCode);
        bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, global::Android.App.Activity activity, AppUpdateOptions options, int requestCode);
        PlayTask CompleteUpdate();
        void RegisterListener(IInstallStateUpdatedListener listener);
        void UnregisterListener(IInstallStateUpdatedListener listener);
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
            public PlayTask GetAppUpdateInfo() => AppUpdateInfo;

            public bool StartUpdateFlowForResult(AppUpdateInfo info, int appUpdateType, global::Android.App.Activity activity, int requestCode)
            {
                if (info.UpdateAvailability() != Install.Model.UpdateAvailability.UpdateAvailable) return false;
                Host.Record($"in-app update flow: {(appUpdateType == AppUpdateType.Immediate ? "immediate" : "flexible")}, request code {requestCode}");
                return true;
            }

            public bool StartUpdateFlowForResult(AppUpdateInfo info, global::Android.App.Activity activity, AppUpdateOptions options, int requestCode) =>
                StartUpdateFlowForResult(info, options.AppUpdateType, activity, requestCode);

            public PlayTask CompleteUpdate() => new(null);
            public void RegisterListener(IInstallStateUpdatedListener listener) { }
            public void UnregisterListener(IInstallStateUpdatedListener listener) { }
        }
    }
}
