/*
 * Dialog that lets the user pick a text size on a SeekBar, saves it under "TextSize" in the shared
 * preferences and then notifies the opener through IDialogDismiss. SetListener should be called
 * before saving; without it the notify call throws and the dialog only dismisses, though the size
 * is already stored. OnCreateView finds the views and hooks the handlers, then OnViewCreated loads
 * the saved value. Values under 30 are raised to 30.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Wordpress.Helpers;
using Google.Android.Material.Button;
using Google.Android.Material.TextView;
using Wordpress.Activities;
using static Wordpress.Activities.RssDetails;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace Wordpress.Fragments;

public class FontSize : DialogFragment
{
    private IDialogDismiss _dismissListener;
    private MaterialButton _saveSize;
    private SeekBar _sizeBar;
    private MaterialTextView _sizeValue;

    public void SetListener(IDialogDismiss listener)
    {
        _dismissListener = listener;
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
        // Applies the night-mode preference before base.OnCreate, ahead of building the dialog's
        // views.
        AndroidX.AppCompat.App.AppCompatDelegate.DefaultNightMode = Function.Pref.GetBoolean("NightMode", false) ? AndroidX.AppCompat.App.AppCompatDelegate.ModeNightYes : AndroidX.AppCompat.App.AppCompatDelegate.ModeNightNo;
        base.OnCreate(savedInstanceState);

    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater?.Inflate(Resource.Layout.font_size, null);
        _sizeBar = view?.FindViewById<SeekBar>(Resource.Id.size_bar);
        _sizeValue = view?.FindViewById<MaterialTextView>(Resource.Id.size_value);
        _saveSize = view?.FindViewById<MaterialButton>(Resource.Id.save_size);
        if (_sizeBar != null) _sizeBar.ProgressChanged += SizeBar_ProgressChanged;
        if (_saveSize != null) _saveSize.Click += SaveSize_Click;
        return view;
    }

    /// <summary>
    /// Mirrors progress into the label and enforces a minimum. Dragging to 12 sets the bar back to
    /// 30 and shows "30"; setting Progress raises this event again with 30, which passes the check.
    /// </summary>
    private void SizeBar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
    {
        try
        {
            _sizeValue.Text = e.Progress.ToString();
            if (e.Progress < 30)
            {
                _sizeBar.Progress = 30;
                _sizeValue.Text = "30";
            }
        }
        catch (Exception exception)
        {
            // ignored
        }
    }

    private void SaveSize_Click(object sender, EventArgs e)
    {
        try
        {
            var editor = Function.Pref.Edit();
            // Saved as a string, the form GetPreferences reads back.
            editor?.PutString("TextSize", _sizeBar.Progress.ToString());
            editor?.Apply();
            // Called after the edit is applied so the listener sees the new size.
            _dismissListener.OnDismisClick();
            Dismiss();
        }
        catch (Exception exception)
        {
            // Dismisses even when saving or notifying fails.
            Dismiss();
        }
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        // Runs after OnCreateView hooked ProgressChanged, so loading a saved value that moves the
        // bar also updates the label.
        GetPreferences();
        try
        {
            base.OnViewCreated(view, savedInstanceState);
        }
        catch (Exception e)
        {
            // ignored
        }
    }

    private void GetPreferences()
    {
        try
        {
            // Defaults to 40 when nothing is saved. A non-numeric value throws here and leaves the
            // bar at its layout value.
            _sizeBar.Progress = Convert.ToInt32(Function.Pref.GetString("TextSize", "40"));
        }
        catch (Exception e)
        {
           // ignored
        }
    }
}
