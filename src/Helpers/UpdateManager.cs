/*
 * Checks for an app update in two steps. CheckForUpdates creates the Play update manager and asks
 * for update info, and the nested listener hands the result back to OnUpdateInfo with that same
 * manager. An update that is available and allows the immediate type starts the full-screen flow,
 * whose outcome returns to the activity under the stored request code.
 */
using Android.App;
using Android.Widget;
using Microsoft.Maui.ApplicationModel;
using Xamarin.Google.Android.Play.Core.AppUpdate;
using Xamarin.Google.Android.Play.Core.Install.Model;
using Xamarin.Google.Android.Play.Core.Tasks;

namespace Wordpress.Helpers;

/// <summary>
/// Asks the store's in-app update service for a newer version and starts the update flow with the
/// given request code. Asked by the user (a third argument of 1), it also says when there is none.
/// </summary>
public class UpdateManager
{
    private readonly Activity _activity;
    private readonly int _requestCode;
    private readonly bool _askedByUser;

    public UpdateManager(Activity activity, int requestCode, int askedByUser = 0)
    {
        _activity = activity;
        _requestCode = requestCode;
        // Any value but 1, including the default 0, makes the check silent when no update is
        // found.
        _askedByUser = askedByUser == 1;
    }

    public void CheckForUpdates()
    {
        var manager = AppUpdateManagerFactory.Create(_activity);
        // The info task completes later, so this method returns before any flow starts.
        manager.AppUpdateInfo.AddOnSuccessListener(new UpdateInfoListener(this, manager));
    }

    private void OnUpdateInfo(IAppUpdateManager manager, AppUpdateInfo? info)
    {
        try
        {
            // Both conditions must hold; an update that does not allow the immediate type takes
            // the branch below, as if none existed.
            if (info?.UpdateAvailability() == UpdateAvailability.UpdateAvailable && info.IsUpdateTypeAllowed(AppUpdateType.Immediate))
            {
                manager.StartUpdateFlowForResult(info, AppUpdateType.Immediate, _activity, _requestCode);
            }
            else if (_askedByUser)
            {
                MainThread.BeginInvokeOnMainThread(() => Toast.MakeText(_activity, Resource.String.no_update, ToastLength.Long)?.Show());
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private class UpdateInfoListener : Java.Lang.Object, IOnSuccessListener
    {
        private readonly UpdateManager _updateManager;
        private readonly IAppUpdateManager _manager;

        public UpdateInfoListener(UpdateManager updateManager, IAppUpdateManager manager)
        {
            _updateManager = updateManager;
            _manager = manager;
        }

        /// <summary>
        /// A result that is not AppUpdateInfo arrives as null and is treated as no update.
        /// </summary>
        public void OnSuccess(Java.Lang.Object? result) => _updateManager.OnUpdateInfo(_manager, result as AppUpdateInfo);
    }
}
