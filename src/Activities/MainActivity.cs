/*
 * Hosts the navigation drawer and swaps one content fragment at a time into content_frame, chosen
 * by a position from 0 to 7. OnNavigationItemSelected maps drawer ids to those positions, and
 * ListItemClicked creates the fragment, sets the title and commits the swap on the main thread.
 * OnPostCreate wires the drawer toggle, schedules the hourly background worker once, and runs an
 * update check off the UI thread. The header's two radio buttons store the chosen language under
 * ILanguage, the key AttachBaseContext reads, and then restart the app from SplashScreen so every
 * screen picks up the new language.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.Work;
using Google.Android.Material.Navigation;
using Microsoft.Maui.ApplicationModel;
using Plugin.StoreReview;
using Wordpress.Fragments;
using Wordpress.Helpers;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Wordpress.Activities;

/// <summary>
/// SingleInstance keeps a single instance of this activity in its own task. Orientation and
/// screen-size changes are handled without recreating the activity, so the shown fragment and the
/// drawer state survive rotation.
/// </summary>
[Activity(Label = "@string/app_name", LaunchMode = LaunchMode.SingleInstance, Icon = "@mipmap/ic_launcher", Theme = "@style/Theme.MyTheme.NoActionBar.TransparentStatus", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
public class MainActivity : AppCompatActivity, NavigationView.IOnNavigationItemSelectedListener
{
    /// <summary>
    /// Set to this in OnCreate and used as the context for fonts, work scheduling and the
    /// notification permission check.
    /// </summary>
    private Activity _activity;
    private DrawerLayout? _drawerLayout;
    private Toolbar? _toolbar;
    /// <summary>
    /// Header language buttons; both are wired to RadioGroup_CheckedChange.
    /// </summary>
    private RadioButton? rad_arabic, rad_french;

    protected override void AttachBaseContext(Android.Content.Context? @base)
    {
        // Applies the saved ILanguage locale to the context before the activity uses it, or the
        // device's two-letter UI language when none is saved; RadioGroup_CheckedChange writes this
        // key.
        base.AttachBaseContext(LocaleHelper.OnAttach(@base, Function.Pref?.GetString("ILanguage", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)));
    }

    protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
    {
        try
        {
            // Layout direction follows the saved language. A failure here is swallowed so that the
            // layout below is still inflated.
            base.OnCreate(savedInstanceState);
            Function.ApplyLayoutDirection(this);
        }
        catch (Exception)
        {
            // ignored
        }


        try
        {
            SetContentView(Resource.Layout.activity_main);
            _activity = this;


            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            if (_toolbar != null)
            {
                SetSupportActionBar(_toolbar);
                SupportActionBar?.SetHomeButtonEnabled(true);
                // The up arrow appears only when a drawer exists, because OnOptionsItemSelected
                // turns a tap on it into opening the drawer.
                if (_drawerLayout != null) SupportActionBar?.SetDisplayHomeAsUpEnabled(true);
            }

            var navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            navigationView?.SetNavigationItemSelectedListener(this);

            try
            {
                navigationView!.SetItemTextAppearance(Resource.Style.TextAppearance_AppCompat_Body2);
                navigationView.GetHeaderView(0)?.FindViewById<TextView>(Resource.Id.MasjidName)?.SetTypeface(Function.GetFont(_activity ?? this, "SecondFont".AsMemory(), GetString(Resource.String.nav_header_title)), TypefaceStyle.Bold);
                navigationView.GetHeaderView(0)?.FindViewById<TextView>(Resource.Id.MasjidAddress)?.SetTypeface(Function.GetFont(_activity ?? this, "AlMohanad".AsMemory(), GetString(Resource.String.nav_header_subtitle)), TypefaceStyle.Bold);
            }
            catch (Exception)
            {
                // ignored
            }

            // Checks Home and shows position 0 at once. Since content_frame is still empty, this
            // first swap is not put on the back stack.
            navigationView?.SetCheckedItem(Resource.Id.nav_home);
            ListItemClicked(0);


            try
            {
                // Menu entries at index 1 and 3 are hidden unless Function.ShowUsers is true, or
                // unless today is after Function.ShowVidsDate. OnNavigationItemSelected applies
                // the same two conditions to the users and videos ids.
                navigationView?.Menu.GetItem(1)?.SetVisible(Function.ShowUsers);
                navigationView?.Menu.GetItem(3)?.SetVisible(DateTime.Now.Date > Function.ShowVidsDate);

                rad_arabic = navigationView?.GetHeaderView(0)?.FindViewById<RadioButton>(Resource.Id.radio_arabic);
                rad_french = navigationView?.GetHeaderView(0)?.FindViewById<RadioButton>(Resource.Id.radio_french);

                rad_french?.SetTypeface(Function.GetFont(_activity ?? this, "AlMohanad".AsMemory(), "Français"), TypefaceStyle.Bold);
                rad_arabic?.SetTypeface(Function.GetFont(_activity ?? this, "Omar".AsMemory(), "عربي"), TypefaceStyle.Bold);

                // Checked states are set before the handlers are attached. Attaching first would
                // make this initial assignment run the language change and restart the app.
                rad_arabic!.Checked = Function.IsLayoutArabic();
                rad_french!.Checked = !Function.IsLayoutArabic();

                rad_arabic!.CheckedChange += RadioGroup_CheckedChange;
                rad_french!.CheckedChange += RadioGroup_CheckedChange;
            }
            catch (Exception)
            {
                // ignored
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// This is an async void lifecycle override, so every await sits inside the try and no
    /// exception escapes. Because of ConfigureAwait(false), code after the first await may run off
    /// the UI thread; that code touches no views.
    /// </summary>
    protected override async void OnPostCreate(Android.OS.Bundle? savedInstanceState)
    {
        base.OnPostCreate(savedInstanceState);
        try
        {
            if (_drawerLayout != null)
            {
                // The toggle ties the toolbar icon to the drawer. SyncState makes the icon match
                // the drawer's current open or closed state.
                var drawerToggle = new ActionBarDrawerToggle(this, _drawerLayout, _toolbar, Resource.String.navigation_drawer_open, Resource.String.navigation_drawer_close);
                _drawerLayout?.AddDrawerListener(drawerToggle);
                drawerToggle.SyncState();
            }
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            // INotifications defaults to true and OfflinePosts to false, so a fresh install
            // schedules the worker. OfflinePosts is then set to true, which stops later launches
            // from enqueueing another periodic request.
            if (Function.Pref!.GetBoolean("INotifications", true) && !Function.Pref.GetBoolean("OfflinePosts", false))
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // Periodic request that runs BackgroundWorker at a 60-minute interval.
                        var workRequest = PeriodicWorkRequest.Builder.From<BackgroundWorker>(TimeSpan.FromMinutes(60)).Build();
                        WorkManager.GetInstance(_activity ?? Platform.AppContext).Enqueue(workRequest);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    try
                    {
                        var edit = Function.Pref.Edit();
                        edit?.PutBoolean("OfflinePosts", true);
                        edit?.Apply();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                }).ConfigureAwait(false);
            }

            // The update check runs on a pool thread at every launch, whatever the notification
            // settings are.
            await Task.Run(() =>
            {
                var updateManager = new UpdateManager(this, 101);
                updateManager.CheckForUpdates();
            }).ConfigureAwait(false);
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
            // Back first closes an open drawer. Only with the drawer closed does the dispatcher
            // handle it, popping the fragment back stack or leaving the activity.
            if (_drawerLayout != null && _drawerLayout.IsDrawerOpen(GravityCompat.Start))
                _drawerLayout.CloseDrawer(GravityCompat.Start);
            else
                OnBackPressedDispatcher.OnBackPressed();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public bool OnNavigationItemSelected(IMenuItem item)
    {
        // Drawer ids map to ListItemClicked positions 0–7. Rate, Share, More and Check act in
        // place without changing the content, and unknown ids match no case. Whatever the id, the
        // drawer is closed and true is returned.
        switch (item?.ItemId)
        {
            case Resource.Id.nav_home:
                {
                    ListItemClicked(0);
                    break;
                }
            case Resource.Id.nav_gallary:
                {
                    ListItemClicked(1);
                    break;
                }
            case Resource.Id.nav_schedule:
                {
                    ListItemClicked(2);
                    break;
                }
            case Resource.Id.nav_articles:
                {
                    ListItemClicked(3);
                    break;
                }
            case Resource.Id.nav_Users:
                {
                    // Same condition that sets this entry's visibility in OnCreate.
                    if (Function.ShowUsers)
                        ListItemClicked(4);
                    break;
                }
            case Resource.Id.nav_Categories:
                {
                    ListItemClicked(5);
                    break;
                }
            case Resource.Id.nav_Videos:
                {
                    if (DateTime.Now.Date > Function.ShowVidsDate)
                        ListItemClicked(6);
                    break;
                }
            case Resource.Id.nav_LiveScore:
                {
                    ListItemClicked(7);
                    break;
                }

            case Resource.Id.nav_Rate:
                {
                    try
                    {
                        // The store review request runs on a pool thread and is not awaited, so
                        // the drawer closes without waiting for it.
                        _ = Task.Run(async () => { await CrossStoreReview.Current.RequestReview(false); }).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Toast.MakeText(this, ex.Message, ToastLength.Long)?.Show();
                        });
                    }

                    break;
                }
            case Resource.Id.nav_Share:
                {
                    Function.ShareAppFunction(this, 1);
                    break;
                }
            case Resource.Id.nav_More:
                {
                    Function.MoreAppFunction(this);
                    break;
                }
            case Resource.Id.nav_Check:
                {
                    try
                    {
                        // Unlike the launch-time check in OnPostCreate, this call passes a third
                        // argument, 1. If it throws, a toast reports that no update was found.
                        var updateManager = new UpdateManager(this, 101, 1);
                        updateManager.CheckForUpdates();
                    }
                    catch (Exception)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Toast.MakeText(this, "Sorry \n\n No Upadate Found", ToastLength.Long)?.Show();
                        });
                    }

                    break;
                }
        }

        try
        {
            _drawerLayout?.CloseDrawer(GravityCompat.Start);
        }
        catch (Exception)
        {
            // ignored
        }

        return true;
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        // The toolbar's home icon opens the drawer instead of navigating up. Other items go to the
        // base handler, and a null item returns false.
        if (item?.ItemId == Android.Resource.Id.Home)
        {
            try
            {
                _drawerLayout?.OpenDrawer(GravityCompat.Start);
            }
            catch (Exception)
            {
                // ignored
            }

            return true;
        }

        return item != null && base.OnOptionsItemSelected(item);
    }

    private void ListItemClicked(int position)
    {
        // Re-selecting the section on screen does nothing, avoiding a duplicate fragment and back
        // stack entry; sections are tagged with their position.
        var shown = SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);
        if (shown?.Tag == position.ToString()) return;

        Fragment? fragment = null!;
        switch (position)
        {
            case 0:
                {
                    // Each case sets the title at once and creates a new fragment instance; the
                    // swap itself is posted to the main thread below.
                    Title = GetString(Resource.String.menu_news);
                    fragment = NewsFragment.NewInstance();
                    break;
                }
            case 1:
                {
                    Title = GetString(Resource.String.menu_gallery);
                    fragment = MailFragment.NewInstance();
                    break;
                }
            case 2:
                {
                    Title = GetString(Resource.String.menu_settings);
                    fragment = Settings.NewInstance();
                    break;
                }
            case 3:
                {
                    Title = GetString(Resource.String.menu_about);
                    fragment = AboutUs.NewInstance();
                    break;
                }
            case 4:
                {
                    Title = GetString(Resource.String.menu_users);
                    fragment = Users.NewInstance();
                    break;
                }
            case 5:
                {
                    Title = GetString(Resource.String.menu_CatNews);
                    fragment = Categories.NewInstance();
                    break;
                }
            case 6:
                {
                    Title = GetString(Resource.String.menu_Videos);
                    fragment = Videos.NewInstance();
                    break;
                }
            case 7:
                {
                    Title = GetString(Resource.String.menu_LiveScore);
                    fragment = LiveScores.NewInstance();
                    break;
                }
        }

        try
        {
            // The transaction is posted rather than run inline. `shown` was read at call time, and
            // it still decides the back-stack entry even though the commit happens later.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Each switch but the first is added to the back stack under the fragment's class
                // name, so back steps through earlier sections and leaves the app on the first.
                var transaction = SupportFragmentManager.BeginTransaction().SetCustomAnimations(Resource.Animation.flipslide_in, Resource.Animation.flipslide_out).Replace(Resource.Id.content_frame, fragment!, position.ToString());
                if (shown != null) transaction.AddToBackStack(fragment?.Class.Name);
                transaction.Commit();
            });
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Forwards the result to MAUI's Platform helper first. It then asks again for Internet under
    /// the same request code if that is still missing, and on Android 13 (Tiramisu) or later asks
    /// for notification permission under code 1002.
    /// </summary>
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
        [GeneratedEnum] Permission[] grantResults)
    {
        Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Internet) != Permission.Granted)
        {
            ActivityCompat.RequestPermissions(this, new[] { Manifest.Permission.Internet }, requestCode);
        }
        try
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu && ContextCompat.CheckSelfPermission(_activity, Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this, new[] { Manifest.Permission.PostNotifications }, 1002);
            }
        }
        catch (Exception)
        {
            // ignored
        }
        try
        {
            // Base handling runs after the re-requests; any exception it throws is discarded.
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        catch (Exception)
        {
            // ignored
        }
    }
    /// <summary>
    /// Both buttons route here. The handler stores ar or fr under ILanguage, applies it through
    /// LocaleHelper, closes the drawer, then finishes and relaunches SplashScreen.
    /// </summary>
    private void RadioGroup_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
    {
        try
        {
            // The button being unchecked raises this too; only the checked one applies.
            if (!e.IsChecked) return;
            var radio = sender as RadioButton;
            var edit = Function.Pref?.Edit();
            switch (radio?.Id)
            {
                case Resource.Id.radio_arabic:
                    // Checks the sender's own state again; the e.IsChecked test above has already
                    // dropped the unchecking call.
                    if (rad_arabic!.Checked)
                    {
                        LocaleHelper.SetLocale(this, "ar");
                        edit?.PutString("ILanguage", "ar");
                    }
                    break;

                case Resource.Id.radio_french:
                    if (rad_french!.Checked)
                    {
                        LocaleHelper.SetLocale(this, "fr");
                        edit?.PutString("ILanguage", "fr");
                    }
                    break;
            }
            // Apply updates the in-memory preferences at once and writes to disk in the
            // background, so the relaunched screens read the new ILanguage.
            edit?.Apply();

            _drawerLayout?.Close();

            var intent = new Android.Content.Intent(Application.Context, typeof(SplashScreen));
            // NewTask with ClearTask starts SplashScreen in a fresh task, so every screen is
            // created again under the new locale; Finish removes this instance too.
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask | ActivityFlags.NewTask);
            Finish();
            StartActivity(intent);

        }
        catch (Exception)
        {
            // ignored
        }
    }
}
