/*
 * Shows the app's settings screen and saves each control straight into shared preferences.
 * OnCreateView finds the toggles, the post-limit field and its plus and minus buttons.
 * OnViewCreated first loads the saved values into them with GetPreferences and only then attaches
 * the handlers; OnDestroy detaches them. Each toggle handler writes one boolean key, the plus and
 * minus buttons step the post limit by ten, and the night-mode toggle also restarts the app from
 * the splash screen. A nested menu provider empties the options menu while the screen is resumed.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using Google.Android.Material.FloatingActionButton;

namespace Wordpress.Fragments;

public class Settings : Fragment
{
    /// <summary>
    /// Each toggle maps to one preference key, read in GetPreferences and written by its
    /// CheckedChange handler.
    /// </summary>
    ToggleButton _notificationsBtn, _bigCardsBtn, _notifSoundBtn, _notifVibrateBtn, _dayNightBtn, _swipeRight, _wifiOnly;
    ImageButton _plusBtn, _minusBtn;
    /// <summary>
    /// Holds the post limit as text; the buttons and PostLimits parse it back to an int.
    /// </summary>
    EditText _postLimit;

    public static Settings NewInstance()
    {
        return new Settings { Arguments = new Bundle() };
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // Inflated with no parent; if inflation gives null, every lookup below stays null.
        var view = inflater?.Inflate(Resource.Layout.settings, null);

        try
        {
            _postLimit = view?.FindViewById<EditText>(Resource.Id.postLimits);
            _notificationsBtn = view?.FindViewById<ToggleButton>(Resource.Id.notifButton);
            _notifSoundBtn = view?.FindViewById<ToggleButton>(Resource.Id.seundNotifButton);
            _notifVibrateBtn = view?.FindViewById<ToggleButton>(Resource.Id.vibrateNotifButton);
            _dayNightBtn = view?.FindViewById<ToggleButton>(Resource.Id.dayNightButton);
            _wifiOnly = view?.FindViewById<ToggleButton>(Resource.Id.wifiOnlyButton);
            _bigCardsBtn = view?.FindViewById<ToggleButton>(Resource.Id.bigCardsButton);
            _swipeRight = view?.FindViewById<ToggleButton>(Resource.Id.swipeButton);
            _plusBtn = view?.FindViewById<ImageButton>(Resource.Id.plusBtn);
            _minusBtn = view?.FindViewById<ImageButton>(Resource.Id.minusBtn);
        }
        catch (Exception)
        {
            // ignored
        }

        return view;
    }

    /// <summary>
    /// Lowers the limit by 10 only while it is above 10, so 20 becomes 10 and 10 stays 10. Text
    /// that is not a number makes int.Parse throw, and nothing is saved.
    /// </summary>
    void MinusBtn_Click(object sender, EventArgs e)
    {
        try
        {
            if (int.Parse(_postLimit.Text) > 10)
                _postLimit.Text = (int.Parse(_postLimit.Text) - 10).ToString();

            PostLimits();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Raises the limit by 10 only while it is below 100, so 90 becomes 100 and 100 stays 100.
    /// PostLimits then saves the value either way.
    /// </summary>
    void PlusBtn_Click(object sender, EventArgs e)
    {
        try
        {
            if (int.Parse(_postLimit.Text) < 100)
                _postLimit.Text = (int.Parse(_postLimit.Text) + 10).ToString();

            PostLimits();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Saves the field's current number under "PostLimits"; Apply writes to disk in the background.
    /// Text that is not a number throws in int.Parse and leaves the saved value unchanged.
    /// </summary>
    private void PostLimits()
    {
        try
        {
            var editor = Helpers.Function.Pref?.Edit();
            editor?.PutInt("PostLimits", int.Parse(_postLimit?.Text));
            editor?.Apply();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void BigCardsBtn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
        try
        {
            var editor = Helpers.Function.Pref?.Edit();
            editor?.PutBoolean("IBigCards", _bigCardsBtn.Checked);
            editor?.Apply();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void SwipeRight_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
        try
        {
            var editor = Helpers.Function.Pref?.Edit();
            editor?.PutBoolean("ISwipeRight", _swipeRight.Checked);
            editor?.Apply();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void WifiOnly_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
        try
        {
            var editor = Helpers.Function.Pref?.Edit();
            editor?.PutBoolean("IWifiOnly", _wifiOnly.Checked);
            editor?.Apply();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Saves the choice, then restarts the app so the night-mode setting is applied when screens
    /// are created again. Context is cast to Activity, which is the hosting activity while the
    /// fragment is attached.
    /// </summary>
    private void DayNightBtn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
        try
        {
            var editor = Helpers.Function.Pref?.Edit();
            editor?.PutBoolean("NightMode", _dayNightBtn.Checked);
            editor?.Apply();

            // ClearTop together with NewTask starts the splash screen as the root of a fresh task;
            // the intent is built from the application context.
            var intent = new Intent(Android.App.Application.Context, typeof(Activities.SplashScreen));
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);

            var activity = (Android.App.Activity)Context;
            // FinishAffinity runs before StartActivity and closes this activity and the ones below
            // it in the task.
            activity?.FinishAffinity();

            activity?.StartActivity(intent);
        }
        catch
        {
            // ignored
        }
    }

    private void NotifVibrateBtn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
        try
        {
            var editor = Helpers.Function.Pref?.Edit();
            editor?.PutBoolean("INotifVibrate", _notifVibrateBtn.Checked);
            editor?.Apply();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void NotifSoundBtn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
        try
        {
            var editor = Helpers.Function.Pref?.Edit();
            editor?.PutBoolean("INotifSound", _notifSoundBtn.Checked);
            editor?.Apply();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Besides saving, it enables the sound and vibrate toggles only while notifications are on.
    /// Their own saved values stay as they were.
    /// </summary>
    private void NotificationsBtn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
        try
        {
            var editor = Helpers.Function.Pref?.Edit();
            editor?.PutBoolean("INotifications", _notificationsBtn.Checked);
            editor?.Apply();

            _notifSoundBtn.Enabled = _notificationsBtn.Checked;
            _notifVibrateBtn.Enabled = _notificationsBtn.Checked;
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Defaults apply when a key was never saved: limit 10, notifications, sound and vibrate on,
    /// everything else off.
    /// </summary>
    void GetPreferences()
    {
        try
        {
            _postLimit.Text = Helpers.Function.Pref?.GetInt("PostLimits", 10).ToString();
            _notificationsBtn.Checked = Helpers.Function.Pref.GetBoolean("INotifications", true);
            _notifSoundBtn.Checked = Helpers.Function.Pref.GetBoolean("INotifSound", true);
            _notifVibrateBtn.Checked = Helpers.Function.Pref.GetBoolean("INotifVibrate", true);
            // The sound and vibrate toggles are enabled whenever notifications are on.
            _notifSoundBtn.Enabled = _notificationsBtn.Checked;
            _notifVibrateBtn.Enabled = _notificationsBtn.Checked;
            _dayNightBtn.Checked = Helpers.Function.Pref.GetBoolean("NightMode", false);
            _wifiOnly.Checked = Helpers.Function.Pref.GetBoolean("IWifiOnly", false);
            _bigCardsBtn.Checked = Helpers.Function.Pref.GetBoolean("IBigCards", false);
            _swipeRight.Checked = Helpers.Function.Pref.GetBoolean("ISwipeRight", false);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override void OnDestroy()
    {
        try
        {
            base.OnDestroy();
            _notificationsBtn.CheckedChange -= NotificationsBtn_CheckedChange;
            _notifSoundBtn.CheckedChange -= NotifSoundBtn_CheckedChange;
            _notifVibrateBtn.CheckedChange -= NotifVibrateBtn_CheckedChange;
            _dayNightBtn.CheckedChange -= DayNightBtn_CheckedChange;
            _wifiOnly.CheckedChange -= WifiOnly_CheckedChange;
            _bigCardsBtn.CheckedChange -= BigCardsBtn_CheckedChange;
            _swipeRight.CheckedChange -= SwipeRight_CheckedChange;
            _plusBtn.Click -= PlusBtn_Click;
            _minusBtn.Click -= MinusBtn_Click;
        }
        catch (Exception)
        {
            // ignored
        }
    }
    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        try
        {
            base.OnViewCreated(view, savedInstanceState);
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            // Must run before the subscriptions below. With the handlers attached, loading values
            // would rewrite every key, and setting the night-mode toggle would restart the app.
            GetPreferences();
            _notificationsBtn.CheckedChange += NotificationsBtn_CheckedChange;
            _notifSoundBtn.CheckedChange += NotifSoundBtn_CheckedChange;
            _notifVibrateBtn.CheckedChange += NotifVibrateBtn_CheckedChange;
            _dayNightBtn.CheckedChange += DayNightBtn_CheckedChange;
            _wifiOnly.CheckedChange += WifiOnly_CheckedChange;
            _bigCardsBtn.CheckedChange += BigCardsBtn_CheckedChange;
            _swipeRight.CheckedChange += SwipeRight_CheckedChange;
            _plusBtn.Click += PlusBtn_Click;
            _minusBtn.Click += MinusBtn_Click;
            // Leaves the number field without focus when the screen opens.
            _postLimit.ClearFocus();
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            // Tied to the view lifecycle, the provider clears the menu only while this screen is the
            // resumed one.
            RequireActivity()?.AddMenuProvider(new ShowMenu(), ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// The same menu-clearing provider as the mail screen's: OnCreateMenu empties the menu, and
    /// returning false means no item is handled.
    /// </summary>
    class ShowMenu : Java.Lang.Object, IMenuProvider
    {
        public void OnCreateMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                menu?.Clear();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            return false;
        }
    }
}
