/*
 * Tests the videos screen: its list styles and their persistence across restarts, that it stops
 * reacting to the network once left through the back stack, and how a played video pages its
 * comments and replies.
 */
using Wordpress.Helpers;

namespace Wordpress.Tests;

[Collection("app")]
public class VideosTests(App app)
{
    /// <summary>
    /// Title of the video used to recognise the videos list in the dumps.
    /// </summary>
    private const string Derby = "ملخص ديربي الدار البيضاء: الرجاء 2-1 الوداد";

    [Fact]
    public void VideosShowInEachStyleAndTheStyleIsKept()
    {
        app.Phone.Start();
        Assert.Contains(Derby, app.Drawer("menu nav_Videos"));
        // The trailing newline makes sure nothing follows the column count, so plain grid has no
        // spans; magazine then gives the first item both columns (2 1 1 1).
        Assert.Contains("recyclerView RadListView items 4, 2 columns\n", app.Phone.Do("menu grid_style"));
        Assert.Contains("recyclerView RadListView items 4, 2 columns, spans 2 1 1 1\n", app.Phone.Do("menu magazine_style"));
        // After a restart the magazine style is still applied and still marked as selected with
        // "*".
        app.Phone.Start();
        var screen = app.Drawer("menu nav_Videos");
        Assert.Contains("items 4, 2 columns, spans 2 1 1 1", screen);
        Assert.Contains("magazine_style \"مجلة\" *", screen);
        Assert.Contains("recyclerView RadListView items 4\n", app.Phone.Do("menu grid_list"));
    }

    [Fact]
    public void VideosLeftThroughTheBackStackNoLongerHearTheNetworkComeBack()
    {
        app.Phone.Start();
        app.Drawer("menu nav_Videos");
        app.Drawer("menu nav_Categories");
        Assert.Contains(Derby, app.Phone.Do("back"));
        // The second back leaves the videos screen entirely before the connection changes.
        app.Phone.Do("back");
        app.Phone.Do("offline");
        // The reconnection message must not appear, since no videos screen should still be
        // listening for the network.
        Assert.DoesNotContain("أنت متصل بالإنترنت", app.Phone.Do("online"));
    }

    [Fact]
    public void APlayedVideoPagesItsOwnCommentsAndReplies()
    {
        app.Phone.Start();
        // Removes the stored PostLimits value so the paging checked below does not depend on what
        // an earlier test saved.
        Function.Pref!.Edit()!.Remove("PostLimits")!.Apply();
        app.Drawer("menu nav_Videos");
        var screen = app.Phone.Do("tap videoTitle 4");
        Assert.Contains("webbview WebView url https://www.youtube.com/embed/q7Rz2LmKx01?autoplay=1", screen);
        Assert.Contains($"vidplayertitle TextView \"{Derby}\"", screen);
        Assert.Contains("\"@Reda_Ultra\"", screen);
        Assert.DoesNotContain("@Hassan_Casa", screen);
        Assert.Contains("https://www.youtube.com/watch?v=q7Rz2LmKx01", app.Phone.Do("tap txtshare"));
        // Two scrolls load further pages until the list holds twelve comments: a commenter from a
        // later page now shows, one from a still later page does not.
        app.Phone.Do("scroll recyler");
        screen = app.Phone.Do("scroll recyler");
        Assert.Contains("recyler RadListView items 12\n", screen);
        Assert.Contains("@Hassan_Casa", screen);
        Assert.DoesNotContain("@Fouad_M", screen);
        // Tapping the reply count of the third comment opens the replies sheet with only its first
        // page; scrolling its list brings it to seven.
        screen = app.Phone.Do("tap comment_count 3");
        Assert.Contains("-- sheet VidSubComments --", screen);
        Assert.Contains("@Yassir", screen);
        Assert.DoesNotContain("@Rim", screen);
        screen = app.Phone.Do("scroll recyclerView");
        Assert.Contains("recyclerView RadListView items 7\n", screen);
        Assert.Contains("@Rim", screen);
    }
}
