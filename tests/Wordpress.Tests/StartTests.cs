/*
 * Checks that starting the app opens the main activity and that the feed lists the newer of two
 * known posts before the older one, by comparing their positions in the dump.
 */
namespace Wordpress.Tests;

[Collection("app")]
public class StartTests(App app)
{
    [Fact]
    public void StartShowsTheFeedWithTheNewestPostFirst()
    {
        var screen = app.Phone.Start();

        Assert.Contains("== MainActivity", screen);
        var first = screen.IndexOf("Les Lionnes prêtes pour la Coupe d'Afrique féminine", StringComparison.Ordinal);
        var second = screen.IndexOf("الفتح الرباطي يواصل صحوته في البطولة", StringComparison.Ordinal);
        Assert.True(first > 0 && second > first, screen);
    }
}
