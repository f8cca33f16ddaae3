/*
 * Shows a feedback form with subject and message fields and a send button, and mails the text
 * along with app and device details. OnCreateView inflates the layout, styles both fields and
 * wires the button. A click joins subject and message and hands them to SendMessage, which checks
 * connectivity and empty fields before sending on a worker thread. A shared
 * CancellationTokenSource is cancelled in OnDestroy, and the click handler returns early once that
 * has happened. UI changes from background work are posted to the main thread, and each on-screen
 * error is shown as a Snackbar with a Toast fallback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Wordpress.Fragments;

public class MailFragment : Fragment
{
    /// <summary>
    /// Cancelled and disposed in OnDestroy; its token also goes to the Task.Run that sends the
    /// mail.
    /// </summary>
    readonly CancellationTokenSource cancelManager = new();
    FragmentActivity _activity;
    FloatingActionButton _sendFab;
    EditText _subject;
    EditText _emailBody;

    public static MailFragment NewInstance()
    {
        return new MailFragment { Arguments = new Bundle() };
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
        // Night mode is set from the saved "NightMode" preference before base.OnCreate, so the
        // fragment starts in the theme that the Settings toggle chose.
        AppCompatDelegate.DefaultNightMode = Helpers.Function.Pref.GetBoolean("NightMode", false) ? AppCompatDelegate.ModeNightYes : AppCompatDelegate.ModeNightNo;
        base.OnCreate(savedInstanceState);

        try
        {
            HasOptionsMenu = true;
            // Kept for font loading, drawables and the mail helper. RequireActivity throws when
            // the fragment is not attached; the catch swallows that and leaves the field null.
            _activity = RequireActivity();

        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // Inflated with no parent, so layout parameters from a container are not applied to the
        // root.
        var view = inflater?.Inflate(Resource.Layout.mail_fragment, null);

        _subject = view?.FindViewById<EditText>(Resource.Id.subjectBox);
        _emailBody = view?.FindViewById<EditText>(Resource.Id.messageBox);

        try
        {
            // Both fields use the same font family but different asset paths from string
            // resources: the subject gets the light file and the message the regular one, and each
            // is drawn bold.
            _subject?.SetTypeface(Helpers.Function.GetFont(_activity, "Omar".AsMemory(), _activity?.GetString(Resource.String.path_omar_light)), TypefaceStyle.Bold);
            _emailBody?.SetTypeface(Helpers.Function.GetFont(_activity, "Omar".AsMemory(), _activity?.GetString(Resource.String.path_omar_regular)), TypefaceStyle.Bold);
        }
        catch (Exception)
        {
            // ignored
        }


        _sendFab = view?.FindViewById<FloatingActionButton>(Resource.Id.sendFab);

        // The button is null when the layout lacks it, and then nothing starts a send.
        if (_sendFab is not null)
            _sendFab.Click += SendFab_Click;

        return view;
    }

    private void SendFab_Click(object sender, EventArgs e)
    {
        LinearLayout hiddenView;
        try
        {
            // Once OnDestroy has cancelled the source, further clicks do nothing.
            if (cancelManager.Token.IsCancellationRequested)
                return;

            // The subject goes in front of the message with a newline. For subject "Hi" and body
            // "Test", the mail body begins "Hi\nTest" before the device footer.
            var message = _subject.Text + "\n" + _emailBody.Text;

            SendMessage(message);
        }
        catch (Exception exception)
        {
            // Looked up only on failure. Snackbar.Make needs a view to find a parent; if that
            // throws, the Toast in the inner catch shows the same message.
            hiddenView = View?.FindViewById<LinearLayout>(Resource.Id.hidden_view);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Snackbar.Make(hiddenView, exception.Message, Snackbar.LengthLong).Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(Activity, exception.Message, ToastLength.Long)?.Show();
                }
            });
        }
    }

    /// <summary>
    /// Each call has exactly one outcome: a no-connection notice, a field error on the first empty
    /// field (subject is checked before message), or a send. The first three cases finish without
    /// awaiting anything.
    /// </summary>
    private async Task SendMessage(string message)
    {
        if (Helpers.Function.IsNotConnected())
        {
            var rootView = View?.FindViewById<LinearLayout>(Resource.Id.hidden_view);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Snackbar.Make(rootView, Wordpress.Resource.String.InternetNot, Snackbar.LengthShort).Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(_activity, Wordpress.Resource.String.InternetNot, ToastLength.Long)?.Show();
                }
            });
        }
        else if (string.IsNullOrWhiteSpace(_subject.Text))
        {
            // SetError puts the resource text and the alert icon on the field. RequestFocus moves
            // the cursor there so the user can type straight away.
            _subject.SetError(GetString(Resource.String.enter_this), _activity?.GetDrawable(Resource.Drawable.alert_box_icon));

            _subject.RequestFocus();

        }
        else if (string.IsNullOrWhiteSpace(_emailBody.Text))
        {
            _emailBody.SetError(GetString(Resource.String.enter_this), _activity?.GetDrawable(Resource.Drawable.alert_box_icon));

            _emailBody.RequestFocus();
        }
        else
        {
            // The button is hidden during the send so a second tap cannot start another one.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _sendFab.Visibility = ViewStates.Invisible;
            });

            string deviceManf, deviceMod, deviceVersion, appVersion, appName;
            // If reading any app or device value fails, all five take placeholder values, so the
            // footer always has every line.
            try
            {
                appName = AppInfo.PackageName.AsMemory().ToString();
                appVersion = AppInfo.VersionString.AsMemory().ToString();
                deviceManf = DeviceInfo.Manufacturer.AsMemory().ToString();
                deviceVersion = $"{DeviceInfo.Version}".AsMemory().ToString();
                deviceMod = DeviceInfo.Model.AsMemory().ToString();
            }
            catch (Exception)
            {
                appName = "أسود الأطلس".AsMemory().ToString();
                appVersion = "Unknown".AsMemory().ToString();
                deviceManf = "Unknown".AsMemory().ToString();
                deviceVersion = "Unknown".AsMemory().ToString();
                deviceMod = "Unknown".AsMemory().ToString();
            }

            try
            {
                // Footer appended after the user's text: a dashed separator, a keep-this note, the
                // app name and version, then the manufacturer. Model and OS version follow on the
                // next lines.
                var strdata = $"{message} {"\n\n\n------------------------------\n\n" +
                                           "***" + "Please don't remove this" + "***\n" +
                                           "App Name" + $" :({appName})\n" +
                                           " AppVersion :" + $"{appVersion}\n" +
                                           " Phone" + " : " + $"\n --Manufacturer :  {deviceManf}"}";

                var messageBody = strdata + $" {$"\n--Model : {deviceMod}" + $" \n--Os Version : {deviceVersion}"}";
                // The helper runs on a pool thread with the fragment's token.
                // ConfigureAwait(false) lets the rest run off the UI thread, which is why the
                // follow-up UI work is posted to the main thread.
                await Task.Run(() => Helpers.Function.SendEmail(_activity, _subject.Text, messageBody.AsMemory().ToString()), cancelManager.Token)
                    .ConfigureAwait(false);


                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Clearing both fields after a send leaves the form ready for a new message,
                    // and the button is shown again.
                    ClearAll();
                    _sendFab.Visibility = ViewStates.Visible;
                });
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }

    /// <inheritdoc />
    public override void OnDestroy()
    {
        base.OnDestroy();

        try
        {
            // Cancel comes before Dispose, so a queued Task.Run that has not started yet sees the
            // cancelled token and does not run.
            cancelManager.Cancel();
            cancelManager.Dispose();
        }
        catch (Exception)
        {
            //catch
        }
    }

    private void ClearAll()
    {
        _subject.Text = string.Empty;

        _emailBody.Text = string.Empty;
    }

    /// <summary>
    /// Empties the activity's options menu so no toolbar items show on this screen.
    /// OnMenuItemSelected returns false, so it handles no item.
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

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        try
        {
            // The base call is wrapped so that a failure there does not stop the menu provider
            // from being added.
            base.OnViewCreated(view, savedInstanceState);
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
}
