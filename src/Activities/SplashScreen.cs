/*
 * Shows a splash screen, then hands off to MainActivity. OnCreate styles and animates the title
 * and subtitle and builds a Counter; OnResume restarts that timer and OnStop cancels it, so the
 * hand-off fires only after the screen has stayed in the foreground for the timer's full run.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views.Animations;
using AndroidX.AppCompat.App;
using Google.Android.Material.TextView;
using Wordpress.Helpers;

namespace Wordpress.Activities;

[Activity(Theme = "@style/SplashTheme", MainLauncher = true, NoHistory = true, ConfigurationChanges = ConfigChanges.Locale)]
public class SplashScreen : AppCompatActivity
{
    private Counter? _countDownTimer;
    private Animation? _fadeIn, _slideBottom;

    private SplashScreen? _activity;
    /// <summary>
    /// Wraps the base context with LocaleHelper before resources load, using the saved "ILanguage"
    /// preference or, failing that, the device's two-letter UI language.
    /// </summary>
    protected override void AttachBaseContext(Context? @base) => base.AttachBaseContext(LocaleHelper.OnAttach(@base!, Function.Pref?.GetString("ILanguage", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)));

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
            // _activity is set only if base.OnCreate succeeds; the animation loads below fall back
            // to this when it stays null.
            _activity = this;
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            Function.ApplyLayoutDirection(this);
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            // Set our view from the "splashscreen" layout resource

            SetContentView(Resource.Layout.Splashscreen);
            var title = FindViewById<MaterialTextView>(Resource.Id.Title);
            title?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), GetString(Resource.String.arabic_font_1)), TypefaceStyle.Bold);
            var subTitle = FindViewById<MaterialTextView>(Resource.Id.SubTitle);
            subTitle?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), GetString(Resource.String.arabic_font_2)), TypefaceStyle.Bold);
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            // 500 ms total run with an 800 ms tick interval, longer than the run; OnTick is empty,
            // so only OnFinish matters.
            _countDownTimer = new Counter(this, 500, 800);

            _fadeIn = AnimationUtils.LoadAnimation(_activity ?? this, Resource.Animation.fade_in);
            _slideBottom = AnimationUtils.LoadAnimation(_activity ?? this, Resource.Animation.slide_bottom);

            FindViewById<MaterialTextView>(Resource.Id.Title)?.StartAnimation(_fadeIn);
            FindViewById<MaterialTextView>(Resource.Id.SubTitle)?.StartAnimation(_slideBottom);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    protected override void OnResume()
    {
        base.OnResume();
        try
        {
            // Cancelling first means each return to the foreground restarts the full 500 ms wait
            // rather than running a second timer.
            _countDownTimer?.Cancel();
            _countDownTimer?.Start();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    protected override void OnStop()
    {
        base.OnStop();
        try
        {
            // Stops the hand-off while the splash is hidden; OnResume starts it again.
            _countDownTimer?.Cancel();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override void OnBackPressed()
    {
        try
        {
            // The dispatcher's back handling runs only if Finish throws.
            Finish();
        }
        catch (Exception)
        {
            try
            {
                OnBackPressedDispatcher.OnBackPressed();
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }

}
internal class Counter : CountDownTimer
{
    private readonly Activity? _context;
    public Counter(Activity? ctx, long millisInFuture, long countDownInterval) : base(millisInFuture, countDownInterval)
    {
        _context = ctx;
    }

    public override void OnFinish()
    {
        try
        {
            // Starts MainActivity with the fade_out exit animation and finishes the splash. If any
            // step throws, the message and stack trace go to Function.SendEmail on a background
            // task instead of escaping the timer callback.
            _context?.StartActivity(new Intent(_context, typeof(MainActivity)));
            _context?.OverridePendingTransition(-1, Resource.Animation.abc_fade_out);
            _context?.Finish();
        }
        catch (Exception exception)
        {
            System.Threading.Tasks.Task.Run(() => Function.SendEmail(_context, "App Error", exception.Message + exception.StackTrace)).ConfigureAwait(false);
        }

    }

    public override void OnTick(long millisUntilFinished)
    {
    }
}
