/*
 * Drives the live-score screen through the shared App fixture, whose Phone.Do and Drawer calls
 * return a text dump of the resulting screen that the assertions search. Open restarts the app,
 * opens live scores from the drawer and selects the first league, so each test begins from the
 * same screen. The tests cover per-league match lists, the details sheet, rows with missing
 * optional data, leaving the league menu behind, and how going offline and online reloads the
 * lists.
 */
namespace Wordpress.Tests;

[Collection("app")]
public class LiveScoresTests(App app)
{
    /// <summary>
    /// Returns the dump taken after the first league is selected, which the first test reads as
    /// that league's match list.
    /// </summary>
    private string Open()
    {
        app.Phone.Start();
        app.Drawer("menu nav_LiveScore");
        return app.Phone.Do("menu botolaProMenu");
    }

    [Fact]
    public void TwoLeaguesShowTheirOwnMatches()
    {
        var botola = Open();
        Assert.Contains("team_one MaterialTextView \"الوداد الرياضي\"", botola);
        // Each outcome label is dumped with its ARGB colour, here opaque red and opaque yellow.
        Assert.Contains("live_score_outcome MaterialTextView \"انتهت\" colour #FFFF0000", botola);
        Assert.Contains("live_score_outcome MaterialTextView \"تأجلت\" colour #FFFFFF00", botola);

        var england = app.Phone.Do("menu englMenu");
        Assert.Contains("team_one MaterialTextView \"تشيلسي\"", england);
        Assert.DoesNotContain("الوداد الرياضي", england);
        // The selected league is marked by " *" after its quoted title, so the mark must move to
        // the new league and leave the first one.
        Assert.Matches(@"englMenu ""[^""]+"" \* \|", england);
        Assert.DoesNotMatch(@"botolaProMenu ""[^""]+"" \*", england);
    }

    [Fact]
    public void FinishedMatchOpensItsDetailsSheet()
    {
        Open();
        // The sheet dump is captured before "back" closes it, leaving the fixture on the list for
        // the next test.
        var sheet = app.Phone.Do("tap details 1");
        app.Phone.Do("back");

        Assert.Contains("-- sheet LiveScoresDetails --", sheet);
        Assert.Contains("txt_AttacksOne MaterialTextView \"84\"", sheet);
        Assert.Contains("txt_AttacksTwo MaterialTextView \"98\"", sheet);
        // Each team shows a percentage and a bar value out of 100, and the two shares add up to
        // 100 (55 + 45).
        Assert.Contains("bars الرجاء الرياضي : 55% [55/100] | الوداد الرياضي : 45% [45/100]", sheet);
        Assert.Contains("ScoreDetailRecycler RecyclerView items 5", sheet);
        // The newline and deeper indent place the event image inside its green card in the dump.
        Assert.Contains("sdCardView LinearLayout background #FF228B22\n        sdImage ImageView image https://timekora.com/images/events/goal.png", sheet);
        Assert.Contains("TimeCard MaterialTextView \"الدقيقة : 23\"", sheet);
    }

    [Fact]
    public void AMatchLackingALogoOrStadiumKeepsItsRowAndItsDetails()
    {
        Open();
        var spain = app.Phone.Do("menu spainMenu");
        var sheet = app.Phone.Do("tap details 1");
        app.Phone.Do("back");

        Assert.Contains("recyclerView RadListView items 2", spain);
        // The pattern forbids any "[" between the team name and the stadium, so both must appear
        // together even though this row has no stadium of its own.
        Assert.Matches("sevilla.png\\s+team_one MaterialTextView \"إشبيلية\"[^\\[]*match_stadium MaterialTextView \"ملعب ميتروبوليتانو\"", spain);
        Assert.Contains("bars ريال مدريد : 42% [42/100] | برشلونة : 58% [58/100]", sheet);
        Assert.Contains("ScoreDetailRecycler RecyclerView items 4", sheet);
        Assert.Contains("sdImage ImageView image https://timekora.com/images/events/yellow.png\n        PlayerName MaterialTextView \"بابلو غارسيا\"", sheet);
    }

    [Fact]
    public void TheLeagueMenuLeavesWithTheLiveScores()
    {
        Open();
        // Switching to articles must drop the league menu from the toolbar.
        Assert.DoesNotContain("botolaProMenu", app.Drawer("menu nav_articles"));
    }

    [Fact]
    public void AReconnectWithLiveScoresTwiceOnTheBackStackShowsEachMatchOnce()
    {
        Open();
        app.Drawer("menu nav_Categories");
        // Reopening live scores after categories leaves two live-score screens on the back stack;
        // six items after reconnecting means the matches are not added twice.
        app.Drawer("menu nav_LiveScore");
        app.Phone.Do("offline");
        Assert.Contains("recyclerView RadListView items 6", app.Phone.Do("online"));
    }

    [Fact]
    public void OfflineOnlyAChangedLeagueReloadsToTheCardAndOnlineReloadsIt()
    {
        Open();
        // The finally block always goes back online, so later tests sharing the fixture never
        // start offline.
        try
        {
            app.Phone.Do("offline");
            // Offline, reselecting the league already shown keeps its six rows, while switching to
            // another league shows the message card.
            Assert.Contains("recyclerView RadListView items 6", app.Phone.Do("menu botolaProMenu"));
            Assert.Contains("cardMessage LinearLayout", app.Phone.Do("menu englMenu"));
        }
        finally
        {
            var online = app.Phone.Do("online");
            // Coming back online reloads the league chosen while offline, with its four matches.
            Assert.Contains("recyclerView RadListView items 4", online);
            Assert.Contains("تشيلسي", online);
        }
    }
}
