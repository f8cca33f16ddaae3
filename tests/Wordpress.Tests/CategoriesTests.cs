/*
 * Checks the categories list, a category's posts screen, and the authors list reached through
 * MainActivity's non-public ListItemClicked, reading the screen dump after each command. Some
 * tests remove the PostLimits preference and empty the cache entry kept under the blog link, so
 * pages come from the site and not from a saved list; ForgetSaved waits until that entry is gone.
 * WithMoreAuthors rewrites site.json and posts.json to add authors with one post each, runs the
 * test, then restores both files and clears the saved authors. Failed pages are made by writing a
 * truncated JSON file before a scroll, and the next scroll must bring the missed page.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using StandIn;
using Wordpress.Adapters;
using Wordpress.Activities;
using Wordpress.Helpers;

namespace Wordpress.Tests;

[Collection("app")]
public class CategoriesTests(App app)
{
    [Fact]
    public void ACategoryPagesOnlyItsPostsUnderTheStripOfAllCategories()
    {
        app.Phone.Start();
        app.Drawer("menu nav_Categories");
        app.Phone.Start();
        // With PostLimits removed, the list shows 10 categories at first and all 13 after one
        // scroll.
        Function.Pref!.Edit()!.Remove("PostLimits")!.Apply();
        app.Drawer("menu nav_Categories");
        Assert.Contains("recyler RadListView items 13", app.Phone.Do("scroll recyler"));
        var screen = app.Phone.Do("tap NameCat 12");
        // The strip across the top lists all 13 categories, while the list below holds only this
        // category's posts.
        Assert.Contains("profilehorizontalList RecyclerView items 13", screen);
        Assert.Contains("profileRecyler RadListView items 10", screen);
        Assert.Contains("الفتح الرباطي يواصل صحوته في البطولة", screen);
        Assert.DoesNotContain("Les Lionnes prêtes pour la Coupe d'Afrique féminine", screen);
        // The site refuses a page size above 100: that page fails, and the next scroll asks for it again.
        app.WithRefusedPageSize("scroll profileRecyler");
        screen = app.Phone.Do("scroll profileRecyler");
        Assert.Contains("profileRecyler RadListView items 11", screen);
        Assert.Contains("حصيلة مرحلة الذهاب في البطولة الاحترافية", screen);
        // Back from another section makes the view again, from the first page.
        app.Drawer("menu nav_schedule");
        Assert.Contains("profileRecyler RadListView items 10", app.Phone.Do("back"));
        screen = app.Phone.Do("back");
        Assert.DoesNotContain("profileRecyler", screen);
        Assert.Contains("recyler RadListView items 13", screen);
    }

    /// <summary>
    /// Calls MainActivity's non-public ListItemClicked by reflection, on the host thread and with
    /// the current activity, then returns the dump; a rename or a changed signature makes GetMethod
    /// return null and the call throw.
    /// </summary>
    private string ListItemClicked(int position)
    {
        Host.Invoke(() => typeof(MainActivity).GetMethod("ListItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(Host.Current, [position]));
        return app.Phone.Do("screen");
    }

    [Fact]
    public void CategoriesAskAgainForAFailedPageAndStartAgainFromTheFirstWhenBackOnline()
    {
        app.Phone.Start();
        Function.Pref!.Edit()!.Remove("PostLimits")!.Apply();
        // The saved categories are emptied so the first page really comes from the site.
        ForgetSaved("Categories");
        var site = Path.Combine(app.Data, "site.json");
        var savedSite = File.ReadAllText(site);
        try
        {
            Assert.Contains("recyler RadListView items 10", app.Drawer("menu nav_Categories"));
            // A lone bracket makes site.json unreadable, so the page that scroll asks for fails.
            File.WriteAllText(site, "[");
            app.Phone.Do("scroll recyler");
        }
        finally
        {
            File.WriteAllText(site, savedSite);
        }
        // With the file restored, the next scroll asks again for the failed page and reaches all
        // 13.
        Assert.Contains("recyler RadListView items 13", app.Phone.Do("scroll recyler"));
        app.Phone.Do("offline");
        ForgetSaved("Categories");
        // Going online after the saved list was emptied while offline reloads from the first page
        // of 10.
        Assert.Contains("recyler RadListView items 10", app.Phone.Do("online"));
        Assert.Contains("recyler RadListView items 13", app.Phone.Do("scroll recyler"));
        app.Drawer("menu nav_schedule");
        ForgetSaved("Categories");
        // Leaving for another section and coming back with no saved list also starts from the
        // first page.
        Assert.Contains("recyler RadListView items 10", app.Phone.Do("back"));
    }

    [Fact]
    public void AuthorsOpenedAsListItemClicked4ShowTheirPosts()
    {
        app.Phone.Start();
        var screen = ListItemClicked(4);
        // The authors list holds four entries, each with an avatar image.
        Assert.Contains("mRecyclerView RadListView items 4", screen);
        Assert.Contains("authorAvatar CircleImageView image https://secure.gravatar.com/avatar/", screen);
        Assert.DoesNotContain("النشر الآلي", screen);
        // A pull keeps four and does not append the same authors again.
        Assert.Contains("mRecyclerView RadListView items 4", app.Phone.Do("pull mRecyclerView"));
        // Opening the fourth author shows a strip of 4 authors and only that author's 5 posts.
        screen = app.Phone.Do("tap authorName 4");
        Assert.Contains("profilehorizontalList RecyclerView items 4", screen);
        Assert.Contains("profileRecyler RadListView items 5", screen);
        Assert.Contains("Botola : le bilan de la mi-saison", screen);
        Assert.DoesNotContain("الفتح الرباطي يواصل صحوته في البطولة", screen);
    }

    private static void ForgetSaved(string what = "Users")
    {
        // The key is the blog_link string, a slash and the section name, e.g. "Users" for the
        // default.
        var key = Host.Invoke(() => Host.Application.GetString(Resource.String.blog_link)) + "/" + what;
        CacheAdapter.Empty(key);
        while (CacheAdapter.Exists(key).Result) Thread.Sleep(50);
    }

    /// <summary>Runs a test on a site with that many more authors, each with a post, and no saved authors.</summary>
    private void WithMoreAuthors(int count, Action<string> test)
    {
        ForgetSaved();
        string site = Path.Combine(app.Data, "site.json"), posts = Path.Combine(app.Data, "posts.json");
        string savedSite = File.ReadAllText(site), savedPosts = File.ReadAllText(posts);
        // Ids run from 20 to 20 + count - 1, e.g. 19 authors give ids 20 to 38.
        var ids = Enumerable.Range(20, count).ToList();
        try
        {
            // Each new author goes at the front of the users array with a trailing comma, so the
            // existing entries follow.
            File.WriteAllText(site, savedSite.Replace("\"users\": [", "\"users\": [" + string.Join("", ids.Select(i => $"{{\"id\": {i}, \"name\": \"Auteur {i}\", \"slug\": \"auteur-{i}\"}},"))));
            // Drops the saved file's opening bracket with TrimStart and [1..] and writes one post
            // per new author in front of the existing posts, each in category 1 and written by its
            // own author.
            File.WriteAllText(posts, "[" + string.Join("", ids.Select(i => $"{{\"id\": {i}, \"date\": \"2020-01-01T00:00:00\", \"slug\": \"p{i}\", \"title\": \"Article {i}\", \"content\": \"\", \"author\": {i}, \"categories\": [1]}},")) + savedPosts.TrimStart()[1..]);
            // Gets the site file path so that the test can break and restore it.
            test(site);
        }
        finally
        {
            File.WriteAllText(site, savedSite);
            File.WriteAllText(posts, savedPosts);
            // Saved authors are emptied again so the next test sees the restored site.
            ForgetSaved();
        }
    }

    [Fact]
    public void AuthorsPageWithoutDuplicatesAcrossRefreshesAndNewScreens() => WithMoreAuthors(19, _ =>
    {
        app.Phone.Start();
        ListItemClicked(4);
        // Alternating scrolls and pulls checks that a refresh after paging leaves no repeated
        // authors.
        foreach (var command in new[] { "scroll", "pull", "scroll", "pull" }) app.Phone.Do(command + " mRecyclerView");
        var names = Regex.Matches(app.Phone.Do("scroll mRecyclerView"), "authorName MaterialTextView \"(.*)\"").Select(m => m.Groups[1].Value).ToList();
        // 23 is the 4 first authors plus 19 added; the distinct count and the total must both
        // equal it.
        Assert.Equal(23, names.Distinct().Count());
        Assert.Equal(23, names.Count);
        Assert.Contains("profilehorizontalList RecyclerView items 23", app.Phone.Do("tap authorName 13"));

        // Going to section 5 and back to 4 makes the authors screen again; one scroll must reach
        // 23 and no more.
        ListItemClicked(5);
        ListItemClicked(4);
        Assert.Contains("mRecyclerView RadListView items 23", app.Phone.Do("scroll mRecyclerView"));
    });

    [Fact]
    public void AuthorsShownAgainThroughBackWithNoSavedListStartFromTheFirstPage() => WithMoreAuthors(19, _ =>
    {
        app.Phone.Start();
        ListItemClicked(4);
        app.Phone.Do("scroll mRecyclerView");
        Assert.Contains("mRecyclerView RadListView items 23", app.Phone.Do("scroll mRecyclerView"));
        app.Drawer("menu nav_Categories");
        ForgetSaved();
        // With the list forgotten while away, back reloads only the first page of 10.
        Assert.Contains("mRecyclerView RadListView items 10", app.Phone.Do("back"));
    });

    [Fact]
    public void AnAuthorsPageThatFailedToLoadComesWithTheNextScroll() => WithMoreAuthors(9, site =>
    {
        var withAuthors = File.ReadAllText(site);
        app.Phone.Start();
        ListItemClicked(4);
        // An invalid site file makes that page fail; the list stays at the first 10.
        File.WriteAllText(site, "{");
        Assert.Contains("mRecyclerView RadListView items 10", app.Phone.Do("scroll mRecyclerView"));
        File.WriteAllText(site, withAuthors);
        // Restored, the next scroll brings the missed page: 4 + 9 = 13.
        Assert.Contains("mRecyclerView RadListView items 13", app.Phone.Do("scroll mRecyclerView"));
    });
}
