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
        NotificationManager.Instance.CancelAll();
        Assert.Contains("notification: ", app.Phone.Do("work"));
        NotificationManager.Instance.CancelAll();
        Assert.DoesNotContain("notification: ", app.Phone.Do("work"));
    }

    [Fact]
    public void DeepLinkLoadsThatPathOfTheSiteAndBackReturnsToTheMainScreen()
    {
        app.Phone.Start();
        var page = app.Phone.Do("open https://news-portal.example/2025/03/some-post");
        Assert.StartsWith("== DeepLink", page);
        Assert.Contains("webView WebView url https://news-portal.example/2025/03/some-post" + Environment.NewLine, page);
        Assert.StartsWith("== MainActivity", app.Phone.Do("back"));
        Assert.StartsWith("== MainActivity", app.Phone.Do("open https://news-portal.example"));
    }
}
