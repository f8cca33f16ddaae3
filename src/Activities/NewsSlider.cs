/*
 * Shows a horizontally swiping pager of full post pages that starts on the post whose row was
 * tapped. OnCreate only inflates the layout and finds the pager and the dot tabs. OnPostCreate
 * takes the post list from the static Posts field or the cache, then sets the adapter, jumps to
 * the index in the ActiclePosition extra and links the dots to the pager. ZoomInTransformer
 * shrinks pages as they move away from the centre.
 */
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.Tabs;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Adapters;
using Wordpress.Fragments;
using Wordpress.Helpers;
using Object = Java.Lang.Object;

namespace Wordpress.Activities;

[Android.App.Activity(Label = "NewsSlider", Theme = "@style/Theme.MyTheme.NoActionBar")]
public class NewsSlider : AppCompatActivity
{
    /// <summary>
    /// Most recently created instance, passed to NewsSliderAdapter together with this activity.
    /// </summary>
    private static NewsSlider instance = null!;
    /// <summary>The list whose row opened the slider, handed over by RecycleAdapter.ShowDetails.</summary>
    internal static List<Models.RootObject>? Posts;
    private TabLayout? _dotsTab;
    private ViewPager2? _newsPager;

    protected override void AttachBaseContext(Android.Content.Context? @base)
    {
        base.AttachBaseContext(LocaleHelper.OnAttach(@base, Function.Pref?.GetString("ILanguage", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)));
    }

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            Function.ApplyLayoutDirection(this);
            Platform.Init(this, savedInstanceState);
            instance = this;
            SetContentView(Resource.Layout.activity_NewsSlider);

            _newsPager = FindViewById<ViewPager2>(Resource.Id.news_pager);
            _dotsTab = FindViewById<TabLayout>(Resource.Id.tab_layout);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    protected override async void OnPostCreate(Android.OS.Bundle? savedInstanceState)
    {
        try
        {
            base.OnPostCreate(savedInstanceState);
        }
        catch (Exception)
        {
            // ignored
        }

        // Nothing is set up if the pager wasn't found, or if OnCreate's try failed before
        // assigning it.
        if (_newsPager == null) return;

        _newsPager.Orientation = ViewPager2.OrientationHorizontal;

        // Arabic layouts run the pager right to left, so the first page sits on the right.
        if (Function.IsLayoutArabic())
        {
            _newsPager.LayoutDirection = Android.Views.LayoutDirection.Rtl;
        }

        _newsPager.SetPageTransformer(new ZoomInTransformer());


        var site = GetString(Resource.String.site).AsMemory();

        // The posts are the list the row was tapped in, else the cache stored under the site
        // string key; no network request is made here.
        var posts = Posts ?? await CacheAdapter.Get<List<Models.RootObject>>($"{site}");

        MainThread.BeginInvokeOnMainThread(() =>
        {
            _newsPager.Adapter = new NewsSliderAdapter(this, posts, instance);
            // The extra is parsed as an int index. Smooth scrolling is off, so the pager opens
            // directly on that page.
            _newsPager.SetCurrentItem(int.Parse(Intent?.GetStringExtra("ActiclePosition") ?? string.Empty), false);
            // Attach creates one tab per adapter item and keeps the selected tab in step with the
            // pager.
            new TabLayoutMediator(_dotsTab!, _newsPager, new TabConfigurationStrategy(this)).Attach();
        });
    }
}

public class ZoomInTransformer : Object, ViewPager2.IPageTransformer
{
    /// <summary>
    /// pos is the page's offset from the centre, in page widths. Traced: pos 0 gives scale 1; pos
    /// −0.5 gives −0.5 + 1 = 0.5; pos 0.5 gives |1 − 0.5| = 0.5; pos 1 gives 0. With the pivots at
    /// the page centre the page shrinks in place, and pages beyond ±1 get alpha 0.
    /// </summary>
    public void TransformPage(Android.Views.View? page, float pos)
    {
        var scale = pos < 0 ? pos + 1f : Math.Abs(1f - pos);
        page!.ScaleX = scale;
        page.ScaleY = scale;
        page.PivotX = page.Width * .5f;
        page.PivotY = page.Height * .5f;
        page.Alpha = (pos < -1f || pos > 1f) ? 0f : 1f - (scale - 1);
    }
}
