using System.Reflection;
using StandIn;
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
        Function.Pref!.Edit()!.Remove("PostLimits")!.Apply();
        app.Drawer("menu nav_Categories");
        Assert.Contains("recyler RadListView items 13", app.Phone.Do("scroll recyler"));
        var screen = app.Phone.Do("tap NameCat 12");
        Assert.Contains("profilehorizontalList RecyclerView items 13", screen);
        Assert.Contains("profileRecyler RadListView items 10", screen);
        Assert.Contains("الفتح الرباطي يواصل صحوته في البطولة", screen);
        Assert.DoesNotContain("Les Lionnes prêtes pour la Coupe d'Afrique féminine", screen);
        screen = app.Phone.Do("scroll profileRecyler");
        Assert.Contains("profileRecyler RadListView items 11", screen);
        Assert.Contains("حصيلة مرحلة الذهاب في البطولة الاحترافية", screen);
        screen = app.Phone.Do("back");
        Assert.DoesNotContain("profileRecyler", screen);
        Assert.Contains("recyler RadListView items 13", screen);
    }

    [Fact]
    public void AuthorsOpenedAsListItemClicked4ShowTheirPosts()
    {
        app.Phone.Start();
        Host.Invoke(() => typeof(MainActivity).GetMethod("ListItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(Host.Current, [4]));
        var screen = app.Phone.Do("screen");
        Assert.Contains("mRecyclerView RadListView items 4", screen);
        Assert.Contains("authorAvatar CircleImageView image https://secure.gravatar.com/avatar/", screen);
        Assert.DoesNotContain("النشر الآلي", screen);
        Assert.Contains("mRecyclerView RadListView items 4", app.Phone.Do("pull mRecyclerView"));
        screen = app.Phone.Do("tap authorName 4");
        Assert.Contains("profilehorizontalList RecyclerView items 4", screen);
        Assert.Contains("profileRecyler RadListView items 5", screen);
        Assert.Contains("Botola : le bilan de la mi-saison", screen);
        Assert.DoesNotContain("الفتح الرباطي يواصل صحوته في البطولة", screen);
    }
}
