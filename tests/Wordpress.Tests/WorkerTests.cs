/*
 * Tests the background work that notifies of new posts and the deep-link screen. Function.Pref and
 * NotificationManager.Instance are shared with every test in the fixture, so notifications are
 * cancelled before each check and every changed setting or file is restored in finally.
 */
using Android.App;
using Wordpress.Helpers;

namespace Wordpress.Tests;

[Collection("app")]
public class WorkerTests(App app)
{
    [Fact]
    public void BackgroundWorkNotifiesOnceOfANewerPostOnTheSite()
    {
        app.Phone.Start();
        // The feed kept the newest post (1226) as the last one seen; going back one makes 1226 new.
        Function.Pref.Edit()!.PutString("ArticleID", "1225").Apply();
        // Cancelling first keeps an older notification from satisfying the check; the second run
        // finds nothing new because the first one recorded the post as seen.
        NotificationManager.Instance.CancelAll();
        Assert.Contains("notification: ", app.Phone.Do("work"));
        NotificationManager.Instance.CancelAll();
        Assert.DoesNotContain("notification: ", app.Phone.Do("work"));
    }

    [Fact]
    public void TheHourlyCheckFollowsTheNotificationsSettingAndTheFeedsRule()
    {
        app.Phone.Start();
        app.Drawer("menu nav_schedule");
        app.Phone.Do("tap seundNotifButton");
        app.Drawer("menu nav_home");
        app.Drawer("menu nav_schedule");
        Assert.Contains("seundNotifButton ToggleButton [x]", app.Phone.Do("tap seundNotifButton"));

        // Published last, with a lower id than the newest post the feed has seen.
        var saved = app.AddNewestPost(1100, "Article publié en dernier");
        try
        {
            NotificationManager.Instance.CancelAll();
            // With notifications off, the work sends nothing; once they are on again, the post is
            // announced even though its id, 1100, is below the last seen 1226.
            app.Phone.Do("tap notifButton");
            Assert.DoesNotContain("notification: ", app.Phone.Do("work"));
            app.Phone.Do("tap notifButton");
            Assert.Contains("notification: ", app.Phone.Do("work"));
        }
        finally
        {
            // Restores the posts file, the last article id and the notifications setting, leaving
            // the state later tests expect.
            File.WriteAllText(app.Posts, saved);
            NotificationManager.Instance.CancelAll();
            GetJson.LastArticle("1226");
            Function.Pref.Edit()!.PutBoolean("INotifications", true).Apply();
        }
    }

    [Fact]
    public void DeepLinkLoadsThatPathOfTheSiteAndBackReturnsToTheMainScreen()
    {
        app.Phone.Start();
        var page = app.Phone.Do("open https://news-portal.example/2025/03/some-post");
        Assert.StartsWith("== DeepLink", page);
        // Appending the newline ensures the web view loads exactly the linked address, with
        // nothing added.
        Assert.Contains("webView WebView url https://news-portal.example/2025/03/some-post" + Environment.NewLine, page);
        Assert.StartsWith("== MainActivity", app.Phone.Do("back"));
        // Opening the bare site address goes straight to the main screen instead of the deep-link
        // screen.
        Assert.StartsWith("== MainActivity", app.Phone.Do("open https://news-portal.example"));
    }
}
