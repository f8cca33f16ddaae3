/*
 * Covers the main feed: paging, search, post options, favourites, the reload button, offline
 * caching and read-aloud. Titles pulls the quoted titles from a dump by view id, so assertions
 * compare ordered lists. ClearFavourites swipes favourites away so a test starts from an empty
 * tab. Tests that add posts with AddNewestPost keep the returned file text, write it back in
 * finally, then restart and pull so the feed drops the added post.
 */
using System.Text.RegularExpressions;
using StandIn;
using Wordpress.Adapters;
using Wordpress.Helpers;

namespace Wordpress.Tests;

[Collection("app")]
public class FeedTests(App app)
{
    /// <summary>
    /// The greedy capture takes everything between the first and last quote on a line; since .
    /// stops at a newline, each dump line yields one title, e.g. postTitle MaterialTextView "A"
    /// gives A.
    /// </summary>
    private static List<string> Titles(string screen, string id = "postTitle") =>
        Regex.Matches(screen, id + " MaterialTextView \"(.*)\"").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// Reads a string resource on the host thread, so expected text follows the current language.
    /// </summary>
    private static string Text(int id) => Host.Invoke(() => Host.Application.GetString(id))!;

    private void ClearFavourites()
    {
        var screen = app.Phone.Do("pick slidingTabs 1");
        // Swipes away the first favourite while any row still shows item_overflow, at most 30
        // times, then returns to tab 0.
        for (var i = 0; i < 30 && screen.Contains("item_overflow"); i++) screen = app.Phone.Do("swipe newsRecylerView 1 start");
        app.Phone.Do("pick slidingTabs 0");
    }

    [Fact]
    public void ScrollingToTheEndAppendsTheNextPage()
    {
        app.Phone.Start();
        var first = Titles(app.Phone.Do("pull recycler"));
        var all = Titles(app.Phone.Do("scroll recycler"));
        // The scroll must add titles, keep the first page unchanged at the front and repeat none
        // of it; the message lists every title on failure.
        Assert.True(all.Count > first.Count, string.Join("\n", all));
        Assert.Equal(first, all.Take(first.Count));
        Assert.DoesNotContain(all.Skip(first.Count), first.Contains);
        // The site refuses a page size above 100: that page fails, and the next scroll asks for it again.
        app.Phone.Do("pull recycler");
        app.WithRefusedPageSize("scroll recycler");
        // After the refused page, the next scroll asks for it again and gives the same list as
        // before.
        Assert.Equal(all, Titles(app.Phone.Do("scroll recycler")));
        app.Phone.Do("offline");
        try
        {
            // Offline, a fresh start shows the whole paged list from the cache.
            Assert.Equal(all, Titles(app.Phone.Start()));
        }
        finally
        {
            app.Phone.Do("online");
        }
        var again = Titles(app.Phone.Do("scroll recycler"));
        // Paging again once back online must not repeat titles.
        Assert.Equal(again.Distinct(), again);
        // One tap opens exactly one popup.
        Assert.Single(Regex.Matches(app.Phone.Do("tap bookmarkO 2"), "popup menu"));
    }

    [Fact]
    public void SearchShowsOnlyThePostsWithTheWordOrSaysThereAreNone()
    {
        app.Phone.Start();
        app.Phone.Do("menu action_search");
        app.Phone.Do("back");
        app.Phone.Do("menu action_search");
        var screen = app.Phone.Do("search action_search Zerouali");
        Assert.Contains("profileRecyler RadListView items 1", screen);
        // Opening search twice must not stack result lists: one list with the single match.
        Assert.Single(Regex.Matches(screen, "profileRecyler"));
        Assert.Contains("Brahim Zerouali nommé pour le Ballon d'or africain", screen);
        Assert.Contains("action_search", app.Phone.Do("back"));
        app.Phone.Do("menu action_search");
        screen = app.Phone.Do("search action_search xyzzy");
        Assert.Contains($"SecSubTitle MaterialTextView \"{Text(Resource.String.Lbl_NoDataFound)}\"", screen);
        // A search with no match must not start an e-mail draft.
        Assert.DoesNotContain("e-mail draft", screen);
    }

    [Fact]
    public void PostOptionsShareTheLinkAndToggleTheBookmarkSeenInTheFavouritesTab()
    {
        // Takes the second feed title, then empties the favourites so the tab holds only what this
        // test adds.
        var title = Titles(app.Phone.Start())[1];
        ClearFavourites();
        app.Phone.Do("tap bookmarkO 2");
        // The shared text is the title, a newline and the post link.
        Assert.Contains($"TEXT={title}\nhttps://news-portal.example/?p=", app.Phone.Do("menu share"));
        app.Phone.Do("tap bookmarkO 2");
        app.Phone.Do("menu unmark");
        Assert.Equal([title], Titles(app.Phone.Do("pick slidingTabs 1"), "title"));
        app.Phone.Do("pick slidingTabs 0");
        app.Phone.Do("tap bookmarkO 2");
        app.Phone.Do("menu unmark");
        Assert.Contains("card_view_message", app.Phone.Do("pick slidingTabs 1"));
    }

    [Fact]
    public void FavouritesFilterAsYouTypeAndDeleteByDialogAndBySwipe()
    {
        app.Phone.Start();
        ClearFavourites();
        foreach (var n in new[] { 2, 3 })
        {
            Assert.Contains("popup menu", app.Phone.Do($"tap bookmarkO {n}"));
            app.Phone.Do("menu unmark");
        }
        var titles = Titles(app.Phone.Do("pick slidingTabs 1"), "title");
        Assert.Equal(2, titles.Count);
        app.Phone.Do("menu menu_search");
        // Types the first word of the first title that the second title lacks, so the filter keeps
        // only the first.
        var screen = app.Phone.Do("type menu_search " + titles[0].Split(' ').First(w => !titles[1].Contains(w)));
        Assert.Equal(titles[..1], Titles(screen, "title"));
        // Clearing the text brings both back.
        Assert.Equal(titles, Titles(app.Phone.Do("type menu_search "), "title"));
        Assert.Single(Regex.Matches(app.Phone.Do("tap item_overflow 1"), "-- dialog"));
        // The overflow dialog's positive button deletes the first favourite, leaving the second.
        Assert.Equal(titles[1..], Titles(app.Phone.Do("dialog positive"), "title"));
        screen = app.Phone.Do("swipe newsRecylerView 1 start");
        Assert.Empty(Titles(screen, "title"));
        Assert.Contains($"SecSubTitle MaterialTextView \"{Text(Resource.String.Lbl_NoFav)}\"", screen);

        // Two bookmarks sharing a title: the swiped one goes, the other stays.
        var saved = app.AddNewestPost(1302, "Résumé de la journée", "<p>Premier résumé.</p>");
        // Both new posts share a title; after the second row is swiped, the one left must open
        // with the second post's text.
        app.AddNewestPost(1303, "Résumé de la journée", "<p>Second résumé.</p>");
        try
        {
            app.Phone.Do("pick slidingTabs 0");
            app.Phone.Do("pull recycler");
            foreach (var n in new[] { 1, 2 })
            {
                app.Phone.Do($"tap bookmarkO {n}");
                app.Phone.Do("menu unmark");
            }
            app.Phone.Do("pick slidingTabs 1");
            Assert.Single(Titles(app.Phone.Do("swipe newsRecylerView 2 start"), "title"));
            Assert.Contains("Second résumé.", app.Phone.Do("tap card 1"));
        }
        finally
        {
            // Restores the posts file, then clears favourites and pulls so no added post stays
            // saved.
            File.WriteAllText(app.Posts, saved);
            app.Phone.Start();
            ClearFavourites();
            app.Phone.Do("pull recycler");
        }
    }

    [Fact]
    public void ANewerPostThanTheLastSeenShowsTheReloadButton()
    {
        app.Phone.Start();
        // Stores 1201 as the last seen article, so the site's newer posts make the reload button
        // appear on the next start.
        Host.Invoke(() => GetJson.LastArticle("1201"));
        Assert.Contains("btnReload", app.Phone.Start());
        var screen = app.Phone.Do("tap btnReload");
        Assert.DoesNotContain("btnReload", screen);
        // The reload stores a newer article id in place of 1201.
        Assert.NotEqual("1201", Host.Invoke(() => Function.Pref.GetString("ArticleID", null)));
    }

    [Fact]
    public void AReloadAndAPullAreWhatTheNextStartShows()
    {
        app.Phone.Start();
        // Post 1300 is added as newest; after a reload it must be first on the next start, with no
        // reload button.
        var saved = app.AddNewestPost(1300, "Nouvel article");
        try
        {
            Assert.Contains("btnReload", app.Phone.Start());
            app.Phone.Do("tap btnReload");
            var screen = app.Phone.Start();
            Assert.Equal("Nouvel article", Titles(screen)[0]);
            Assert.DoesNotContain("btnReload", screen);
        }
        finally
        {
            File.WriteAllText(app.Posts, saved);
        }
        // With the file restored, a pull drops the added post from what the next start shows.
        app.Phone.Do("pull recycler");
        var titles = Titles(app.Phone.Start());
        Assert.DoesNotContain("Nouvel article", titles);
        // The site refuses a page size above 100: that pull brings no posts and keeps the saved feed.
        Assert.Contains("txtBtn", app.WithRefusedPageSize("pull recycler"));
        // The failed pull leaves the saved feed as it was.
        Assert.Equal(titles, Titles(app.Phone.Start()));
    }

    [Fact]
    public void AnAmpersandStaysInTheSharedFilteredSwipedAndTranslatedPost()
    {
        const string title = "Derby : Raja & Wydad fixé au 20 décembre";
        var saved = app.AddNewestPost(1301, title, "<p>Le derby Raja & Wydad aura lieu le 20 décembre.</p>");
        try
        {
            app.Phone.Start();
            app.Phone.Do("pull recycler");
            ClearFavourites();
            app.Phone.Do("tap bookmarkO 1");
            // The share text must keep the title's ampersand as it is.
            Assert.Contains($"TEXT={title}\n", app.Phone.Do("menu share"));
            foreach (var n in new[] { 1, 2, 3 })
            {
                app.Phone.Do($"tap bookmarkO {n}");
                app.Phone.Do("menu unmark");
            }
            var titles = Titles(app.Phone.Do("pick slidingTabs 1"), "title");
            app.Phone.Do("menu menu_search");
            // Filtering with the ampersand text finds only that post.
            Assert.Equal([title], Titles(app.Phone.Do("type menu_search Raja & Wydad"), "title"));
            app.Phone.Do("type menu_search ");
            // Swipes the row at the title's 1-based position; the others must stay in order.
            Assert.Equal(titles.Where(t => t != title), Titles(app.Phone.Do($"swipe newsRecylerView {titles.IndexOf(title) + 1} start"), "title"));
            ClearFavourites();

            app.Phone.Do("tap postTitle 1");
            // The translated page must keep the sentence that follows the ampersand.
            Assert.Contains("الوداد aura lieu le 20 décembre.\"", app.Phone.Do("menu menu_translate"));
        }
        finally
        {
            File.WriteAllText(app.Posts, saved);
            app.Phone.Start();
            app.Phone.Do("pull recycler");
        }
    }

    [Fact]
    public void BackOnlineWithTheSavedFeedExpiredTheFeedReloadsFromTheFirstPage()
    {
        var first = Titles(app.Phone.Do("pull recycler"));
        app.Phone.Start();
        app.Phone.Do("scroll recycler");
        // The feed's cache key is the api_url string; once it is gone, coming back online reloads
        // only the first page, matching the first pull.
        var key = Text(Resource.String.api_url);
        CacheAdapter.Empty(key);
        while (CacheAdapter.Exists(key).Result) Thread.Sleep(50);
        app.Phone.Do("offline");
        Assert.Equal(first, Titles(app.Phone.Do("online")));
    }

    [Fact]
    public void ReadAloudStartsAgainAfterTheAppComesBack()
    {
        app.Phone.Start();
        app.Phone.Do("tap bookmarkO 2");
        app.Phone.Do("menu read");
        // Read-aloud starts from the post options, then the app leaves for a web page and comes
        // back.
        app.Phone.Do("open https://news-portal.example/2025/03/some-post");
        app.Phone.Do("back");
        app.Phone.Do("tap pauseBtn");
        var screen = app.Phone.Do("tap startBtn");
        // After pause and start, speech resumes with no error toast.
        Assert.Contains(">> speak: ", screen);
        Assert.DoesNotContain("-- toast", screen);
    }

    [Fact]
    public void OfflineTheFeedComesFromTheCache()
    {
        var online = Titles(app.Phone.Start());
        app.Phone.Do("offline");
        try
        {
            // Offline, a new start shows the same titles, served from the cache.
            Assert.Equal(online, Titles(app.Phone.Start()));
        }
        finally
        {
            app.Phone.Do("online");
        }
    }
}
