/*
 * Drives the app's article screens through app.Phone text commands and checks each returned screen
 * dump as plain text. Every test reaches an article through Open, which writes the swipe
 * preference, starts the app, picks Arabic in the drawer and taps a card, so the screen reached
 * depends on that order. Tests that change shared state (preferences, the site's comments file,
 * the newest posts) put it back in finally blocks, because the "app" collection gives every class
 * in it one shared App. Html reads the loaded WebView markup on the host thread when the dump does
 * not show embeds or attributes.
 */
using Android.Webkit;
using StandIn;
using Wordpress.Helpers;

namespace Wordpress.Tests;

[Collection("app")]
public class ArticleTests(App app)
{
    /// <summary>
    /// Title of the article behind the second card, quoted as a dump prints it, so the same post
    /// can be found in the article, the favourites tab and the slider.
    /// </summary>
    private const string Qualified = "\"المنتخب المغربي يفوز في التصفيات ويحجز بطاقة التأهل\"";

    /// <summary>
    /// Runs on the host thread through Host.Invoke and reads Data from the current activity's
    /// webView; with no current activity, or an activity without that view, it throws.
    /// </summary>
    private static string Html() => Host.Invoke(() => Host.Current!.FindViewById<WebView>(Resource.Id.webView)!.Data)!;

    /// <summary>
    /// Returns the dump after tapping the given card id, e.g. "click 2" for the second card; slider
    /// true makes that tap open the slider instead of the single article.
    /// </summary>
    private string Open(string card, bool slider = false)
    {
        // Written before Start so the started app already has the swipe setting.
        Function.Pref.Edit()!.PutBoolean("ISwipeRight", slider).Apply();
        app.Phone.Start();
        // Picking Arabic fixes the language, so the Arabic strings asserted by the tests match.
        app.Drawer("tap radio_arabic");
        return app.Phone.Do("tap " + card);
    }

    [Fact]
    public void CardOpensTheArticleAndItsFavouriteShowsInTheFavouritesTab()
    {
        var article = Open("click 2");
        Assert.StartsWith("== RssDetails", article);
        Assert.Contains("tvPostTitle MaterialTextView " + Qualified, article);
        Assert.Contains("tvAuthor MaterialTextView \"سارة بنعلي\"", article);
        Assert.Contains("image https://news-portal.example/wp-content/uploads/2025/03/lions-victoire-qualif-768x512.jpg", article);
        Assert.Contains("webView WebView page \"فاز المنتخب المغربي على النيجر", article);
        // The embed source is only in the WebView markup, so it is checked through Html rather
        // than the dump.
        Assert.Contains("src=\"https://www.youtube.com/embed/q7Rz2LmKx01\"", Html());
        Assert.Contains("tvComments MaterialTextView \"3\"", article);

        // The star may still be on from an earlier run; one tap first turns it off, so the next
        // tap is known to turn it on.
        if (article.Contains("ic_fab_star_on")) app.Phone.Do("tap fab_favorite");
        Assert.Contains("ic_fab_star_on", app.Phone.Do("tap fab_favorite"));
        app.Phone.Do("back");
        // Tab 1 of slidingTabs lists favourites; the post just starred must be there and open
        // again from its card.
        Assert.Contains("title MaterialTextView " + Qualified, app.Phone.Do("pick slidingTabs 1"));
        Assert.Contains("tvPostTitle MaterialTextView " + Qualified, app.Phone.Do("tap card 1"));
        // Tapping the star again takes the favourite off, so later tests start without it.
        app.Phone.Do("tap fab_favorite");
    }

    [Fact]
    public void ArticleToolsShowItsCommentsRelatedPostsFontSizeAndTranslation()
    {
        var article = Open("click 2");
        Assert.Contains("related_list RadListView items 5", article);
        // The related list must leave out the article being read.
        Assert.DoesNotContain("postTitle MaterialTextView " + Qualified, article);
        Assert.Contains("tvPostTitle MaterialTextView \"المنتخب المغربي يواجه البرازيل وديا في مراكش\"", app.Phone.Do("tap postTitle 1"));
        app.Phone.Do("back");

        var comments = app.Phone.Do("menu menu_comments");
        Assert.Contains("recyler RadListView items 3", comments);
        Assert.Contains("tv_content MaterialTextView \"مبروك التأهل للمونديال\"", comments);
        app.Phone.Do("back");
        // Offline, the comments sheet shows a retry button; going online sits in finally so a
        // failed assert cannot leave later tests offline.
        app.Phone.Do("offline");
        try
        {
            Assert.Contains("txtButton", app.Phone.Do("menu menu_comments"));
        }
        finally
        {
            app.Phone.Do("online");
        }
        // Back online, the retry button loads the three comments.
        Assert.Contains("recyler RadListView items 3", app.Phone.Do("tap txtButton"));
        app.Phone.Do("back");

        app.Phone.Do("menu menu_font");
        // Moves size_bar to 55 and saves; the dump then reports the text at that size.
        app.Phone.Do("seek size_bar 55");
        Assert.Contains("\" font size 55", app.Phone.Do("tap save_size"));

        app.Phone.Do("back");
        app.Phone.Do("tap postTitle 1");
        Assert.Contains("webView WebView page \"المنتخب féminine a terminé sa préparation في Saïdia", app.Phone.Do("menu menu_translate"));
    }

    [Fact]
    public void CommentsSheetSaysAPostHasNoneAndAsksAgainForAFailedPage()
    {
        Open("click 1");
        // The first card's post has no comments, so the sheet shows the empty message.
        Assert.Contains("SecSubTitle MaterialTextView \"لا توجد تعليقات\"", app.Phone.Do("menu menu_comments"));
        app.Phone.Do("back");
        var comments = Path.Combine(app.Data, "comments.json");
        var saved = File.ReadAllText(comments);
        try
        {
            // Moving the comments of post 1203 onto post 1225 gives the open post more than one
            // page: the first page shows 10.
            File.WriteAllText(comments, saved.Replace("\"post\": 1203", "\"post\": 1225"));
            Assert.Contains("recyler RadListView items 10", app.Phone.Do("menu menu_comments"));
            // A lone bracket makes the comments file unreadable, so the next page fails; with the
            // file written back, the following scroll asks for that page again and reaches 14.
            File.WriteAllText(comments, "[");
            app.Phone.Do("scroll recyler");
            File.WriteAllText(comments, saved.Replace("\"post\": 1203", "\"post\": 1225"));
            Assert.Contains("recyler RadListView items 14", app.Phone.Do("scroll recyler"));
        }
        finally
        {
            // Restores the comments file whatever the outcome.
            File.WriteAllText(comments, saved);
        }
    }

    [Fact]
    public void SwipeModeOpensTheSliderAtTheTappedPostAndPagesToTheNext()
    {
        try
        {
            // With SwipeAdsCount at 8, the next page shown in the slider is the one with the
            // full-screen ad, after which the count reads 1.
            Function.Pref.Edit()!.PutInt("SwipeAdsCount", 8).Apply();
            var slider = Open("click 2", slider: true);
            Assert.StartsWith("== NewsSlider", slider);
            // The slider opens at the tapped card's page, 2, not at the first.
            Assert.Contains("news_pager ViewPager2 page 2 of", slider);
            Assert.Contains("tvPostTitle MaterialTextView " + Qualified, slider);
            Assert.Contains("tvComments MaterialTextView \"3\"", slider);
            Assert.Contains("tvPostTitle MaterialTextView \"حوار مع رئيس الرجاء حول مشروع الأكاديمية\"", app.Phone.Do("pick news_pager 3"));
            // The page that showed the full-screen ad starts the count again.
            Assert.Equal(1, Function.Pref.GetInt("SwipeAdsCount", 0));

            // The favourite of a page keeps its own image after the next page is shown.
            app.Phone.Do("pick news_pager 2");
            // Going back to page 2 and starring it checks that the favourite belongs to that page.
            Assert.Contains("ic_fab_star_on", app.Phone.Do("tap fab_favorite"));
            app.Phone.Do("back");
            // The favourites tab shows that page's own 300x200 thumbnail.
            Assert.Contains("thumbnail ImageView image https://news-portal.example/wp-content/uploads/2025/03/lions-victoire-qualif-300x200.jpg", app.Phone.Do("pick slidingTabs 1"));
            // Swiping the favourite away leaves the tab empty for later tests.
            app.Phone.Do("swipe newsRecylerView 1 start");

            // Opening the third category's first card checks that the slider holds only that
            // category's posts: 2 pages, starting at page 1.
            app.Phone.Start();
            app.Drawer("menu nav_Categories");
            app.Phone.Do("tap NameCat 3");
            slider = app.Phone.Do("tap click 1");
            Assert.Contains("news_pager ViewPager2 page 1 of 2", slider);
            Assert.Contains("tvPostTitle MaterialTextView \"المدرب يعلن لائحة المنتخب لكأس إفريقيا\"", slider);
        }
        finally
        {
            // Turns swipe mode off whatever the outcome, so screens that do not go through Open
            // show the single article.
            Function.Pref.Edit()!.PutBoolean("ISwipeRight", false).Apply();
        }
    }

    [Fact]
    public void ArticleContentKeepsItsLinksImagesAndEmbeds()
    {
        // AddNewestPost returns the posts file as it was, written back in finally; the content
        // mixes an iframe, a link, a watch link and an image with srcset so that each can be
        // checked after rendering.
        var saved = app.AddNewestPost(1301, "Embed, link and image", "<p>Intro.</p><iframe src=\"https://www.dailymotion.com/embed/video/x8abcd\" width=\"640\" height=\"360\"></iframe>" +
            "<p>Read <a href=\"https://example.org/report\">the full report</a>.</p><p><a href=\"https://www.youtube.com/watch?v=q7Rz2LmKx01\">Goals</a></p>" +
            "<img src=\"https://news-portal.example/wp-content/uploads/2025/03/fus-supporters.jpg\" srcset=\"https://news-portal.example/wp-content/uploads/2025/03/fus-supporters.webp 1024w\" width=\"1024\" height=\"683\">");
        // A second new post repeats the same bare URL, checking that the text stays whole and each
        // URL appears once in place.
        app.AddNewestPost(1302, "Same link twice", "<p>Tickets at https://tickets.example.org/match and again https://tickets.example.org/match today.</p>");
        try
        {
            app.Phone.Start();
            // The pull brings in both added posts; the first title opens post 1302.
            app.Phone.Do("pull recycler");
            Assert.Contains("page \"Tickets at https://tickets.example.org/match and again https://tickets.example.org/match today.\"", app.Phone.Do("tap postTitle 1"));
            app.Phone.Do("back");
            Assert.Contains("page \"Intro. Read the full report.\"", app.Phone.Do("tap click 1"));
            var html = Html();
            // The renderer sets the iframe and the image to 960 by 700, drops the srcset, and
            // turns the watch link into an embed.
            Assert.Contains("<iframe src=\"https://www.dailymotion.com/embed/video/x8abcd\" width=\"960\" height=\"700\">", html);
            Assert.Contains("href='https://example.org/report'>the full report</a>", html);
            Assert.Contains("src=\"https://www.youtube.com/embed/q7Rz2LmKx01\"", html);
            Assert.Contains("<img height=\"700\" width=\"960\" src=\"https://news-portal.example/wp-content/uploads/2025/03/fus-supporters.jpg\" />", html);
        }
        finally
        {
            // Writes the posts file back, then restarts and pulls so the feed no longer shows the
            // added posts.
            File.WriteAllText(app.Posts, saved);
            app.Phone.Start();
            app.Phone.Do("pull recycler");
        }
    }
}
