/*
 * Walks the drawer's sections and actions and checks the dump for each: language switch, back
 * navigation, saved settings, contact form, about, rate, share, more apps and update check.
 * Actions that leave the app (e-mail drafts, intents, store review, update flow) show in the dump
 * as lines starting with ">>", so the tests assert on those lines. Tests that change preferences,
 * connectivity or the static update flag restore them in finally blocks, because the "app"
 * collection runs its classes against one shared App.
 */
using Wordpress.Helpers;
using Xamarin.Google.Android.Play.Core.AppUpdate;

namespace Wordpress.Tests;

[Collection("app")]
public class DrawerTests(App app)
{
    [Fact]
    public void LanguageSwitchRestartsInThatLanguageAndDirection()
    {
        // Ensures Arabic first: with no rtl marker in the header, the Arabic radio is picked, so
        // the switch to French is a real change.
        if (!app.Phone.Start().Contains(" rtl ==")) app.Drawer("tap radio_arabic");
        var french = app.Drawer("tap radio_french");
        Assert.StartsWith("== MainActivity \"Actualités\" ==", french);
        // Relative publish times must also follow the chosen language.
        Assert.Contains("postPublished MaterialTextView \"il y a", french);

        var arabic = app.Drawer("tap radio_arabic");
        Assert.StartsWith("== MainActivity \"الأخبار\" rtl ==", arabic);
        Assert.Contains("postPublished MaterialTextView \"منذ", arabic);
    }

    [Fact]
    public void BackStepsThroughTheSectionsThenLeavesTheApp()
    {
        app.Phone.Start();
        // Done twice, so a second visit to categories still returns to the feed at page 0.
        for (var i = 0; i < 2; i++)
        {
            Assert.Contains("recyler RadListView", app.Drawer("menu nav_Categories"));
            Assert.Contains("viewpager ViewPager2 page 0 of 2", app.Phone.Do("back"));
        }
        app.Phone.Do("menu action_search");
        Assert.Contains("viewpager ViewPager2 page 0 of 2", app.Phone.Do("back"));
        // From the feed, back closes the app.
        Assert.Contains("(home screen: the app is closed)", app.Phone.Do("back"));
    }

    [Fact]
    public void SettingsAreSavedReadBackAndUsedByTheFeed()
    {
        app.Phone.Start();
        app.Drawer("menu nav_schedule");
        // Typing 10 and tapping plusBtn stores 20, as read back below; bigCardsButton is tapped
        // only when shown off, since a tap toggles it.
        app.Phone.Do("type postLimits 10");
        var set = app.Phone.Do("tap plusBtn");
        if (set.Contains("bigCardsButton ToggleButton [ ]")) app.Phone.Do("tap bigCardsButton");
        try
        {
            app.Drawer("menu nav_home");
            var reopened = app.Drawer("menu nav_schedule");
            Assert.Contains("postLimits EditText \"20\"", reopened);
            Assert.Contains("bigCardsButton ToggleButton [x]", reopened);

            app.Drawer("menu nav_home");
            // The pulled feed uses both settings: 20 posts and large 768x512 thumbnails.
            var feed = app.Phone.Do("pull recycler");
            Assert.Contains("recycler RadListView items 20", feed);
            Assert.Contains("postThumb ImageView image https://news-portal.example/wp-content/uploads/2025/03/fus-rabat-classement-768x512.jpg", feed);
        }
        finally
        {
            // Writes the defaults straight into the preferences, then pulls so the feed reloads
            // with them.
            Function.Pref.Edit()!.PutInt("PostLimits", 10).PutBoolean("IBigCards", false).Apply();
            app.Phone.Do("pull recycler");
        }
    }

    [Fact]
    public void ContactFormChecksItsFieldsThenComposesTheEmail()
    {
        app.Phone.Start();
        app.Drawer("menu nav_gallary");
        // Sending with empty fields puts an error on the subject box.
        Assert.Matches("subjectBox EditText hint \"[^\"]+\" error", app.Phone.Do("tap sendFab"));
        app.Phone.Do("type subjectBox Bonjour");
        app.Phone.Do("type messageBox Merci");
        try
        {
            app.Phone.Do("offline");
            // Offline, sending shows a snackbar; going online sits in finally.
            Assert.Contains("-- snackbar:", app.Phone.Do("tap sendFab"));
        }
        finally
        {
            app.Phone.Do("online");
        }

        var sent = app.Phone.Do("tap sendFab");
        // Back online, the form composes a draft whose body begins with the subject and carries
        // app and device details, and the form stays shown.
        Assert.Contains(">> e-mail draft to braritor@gmail.com\n   subject: Bonjour\n   body: Bonjour", sent);
        Assert.Contains("App Name :(com.newsportal.wordpress)", sent);
        Assert.Contains("--Model : Device", sent);
        Assert.Contains("subjectBox EditText hint", sent);
    }

    [Fact]
    public void AboutShowsTheAppNameAndVersion()
    {
        app.Phone.Start();
        var about = app.Drawer("menu nav_articles");
        Assert.Matches("about_name MaterialTextView \"[^\"]+\"", about);
        Assert.Matches("about_version MaterialTextView \"[^\"]+ 1.0\"", about);
    }

    [Fact]
    public void RateRequestsTheStoreReview()
    {
        app.Phone.Start();
        Assert.Contains(">> store review requested", app.Drawer("menu nav_Rate"));
    }

    [Fact]
    public void ShareSendsTheStoreLink()
    {
        app.Phone.Start();
        var share = app.Drawer("menu nav_Share");
        Assert.Contains(">> intent: chooser \"Share\": android.intent.action.SEND type=text/plain", share);
        Assert.Contains("https://play.google.com/store/apps/details?id=com.newsportal.wordpress", share);
    }

    [Fact]
    public void MoreAppsFallsBackToTheWebStore()
    {
        app.Phone.Start();
        // With no store app to open, the link opens as a web search.
        Assert.Contains(">> intent: android.intent.action.VIEW https://play.google.com/store/search?q=pub:braritor", app.Drawer("menu nav_More"));
    }

    [Fact]
    public void UpdateCheckSaysNoneOrStartsTheFlow()
    {
        app.Phone.Start();
        var none = app.Drawer("menu nav_Check");
        // With no update, the check shows only a toast.
        Assert.Contains("-- toast:", none);
        Assert.DoesNotContain("in-app update flow", none);
        try
        {
            // UpdateAvailable is static, so it outlives the test and is reset in finally; set
            // true, the check starts the immediate flow.
            AppUpdateManagerFactory.UpdateAvailable = true;
            Assert.Contains(">> in-app update flow: immediate, request code 101", app.Drawer("menu nav_Check"));
        }
        finally
        {
            AppUpdateManagerFactory.UpdateAvailable = false;
        }
    }
}
