/*
 * Hosts a two-page swipe view with a tab strip: a card feed at position 0 and favourites at
 * position 1. OnCreateView builds the page list, hands it to ViewpagerAdapter, registers
 * OnPageSelect for page changes, and attaches a TabLayoutMediator that uses
 * TabConfigurationStrategy to give each tab its icon. The adapter, the tab icons and the title
 * array are all read by the same page index. On each page change, OnPageSelect sets the activity
 * title and moves the accent tint from the previous tab icon to the selected one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Adapter;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.Tabs;
using Microsoft.Maui.ApplicationModel;

namespace Wordpress.Fragments;

public class NewsFragment : Fragment
{
    /// <summary>
    /// Shared by reference with the adapter, so its contents are the pages the pager shows.
    /// </summary>
    List<Fragment> fragmentList = new();
    TabLayout _tabs;
    ViewPager2 _viewPager;
    private FragmentActivity _activity;
    public static NewsFragment NewInstance()
    {
        return new NewsFragment { Arguments = new Bundle() };
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
  
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        try
        { 
            // The base result is discarded; the view returned is the one inflated below.
            base.OnCreateView(inflater, container, savedInstanceState);
        }
        catch (Exception)
        {
            // ignored
        }

        // attachToRoot is false because the pager's container adds the view itself.
        var view = inflater?.Inflate(Resource.Layout.news_fragment, container, false);

        _tabs = view?.FindViewById<TabLayout>(Resource.Id.slidingTabs);
        _viewPager = view?.FindViewById<ViewPager2>(Resource.Id.viewpager);
        _activity = RequireActivity();
        if (_viewPager is not null)
        { 
            _viewPager.Orientation = ViewPager2.OrientationHorizontal;

            if (_tabs is not null)
            {
                try
                {
                    // List order fixes the tab positions. TabConfigurationStrategy icons and the
                    // titles array are matched to these indexes.
                    // A view made again after back starts a new list, not two more pages.
                    fragmentList.Clear();
                    fragmentList.Add(new CardFeed());
                    fragmentList.Add(new Favorite());

                    if (Helpers.Function.IsLayoutArabic())
                    {
                        // The pager and the tabs flip together, so swipe direction and tab order
                        // stay matched in Arabic layout.
                        _viewPager.LayoutDirection = LayoutDirection.Rtl;
                        _tabs.LayoutDirection = LayoutDirection.Rtl;
                    }

                    // With two pages, a limit of 2 keeps both built while the other one is on
                    // screen.
                    _viewPager.OffscreenPageLimit = 2;

                    _viewPager.Adapter = new ViewpagerAdapter(Activity ?? _activity, fragmentList);

                    // OnPageSelect gets this fragment so it can set the hosting activity's title
                    // on each page change.
                    _viewPager?.RegisterOnPageChangeCallback(new OnPageSelect(this, _tabs, Activity ?? _activity));

                    new TabLayoutMediator(_tabs, _viewPager, new TabConfigurationStrategy(Activity ?? _activity)).Attach();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }
        return view;
    }
}

/// <summary>
/// ViewPager2 calls this whenever a page becomes current. It remembers the last position in
/// _oldPosition so it can remove that tab's tint next time.
/// </summary>
public class OnPageSelect : ViewPager2.OnPageChangeCallback
{
    readonly int _othertab;
    readonly TabLayout _tabs;
    readonly Fragment _fragment;
    readonly string[] _titles;
    readonly Context _context;
    private int _oldPosition;

    public OnPageSelect(Fragment fragment, TabLayout tab, Context ctx)
    {
        try
        {   
            _fragment = fragment;
            _context = ctx;
            _tabs = tab;
            // One title per page position, read from the titles resource array.
            _titles = fragment?.Resources.GetTextArray(Resource.Array.titles);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    [Obsolete]
    public override void OnPageSelected(int position)
    {  
        try
        {
            base.OnPageSelected(position);
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            if (_fragment != null)
            {
                // The title is the array entry at the new position. If the array is shorter, this
                // throws and the catch also skips the bookmark check below.
                _fragment.Activity.Title = _titles?[position];
                // When the page at _othertab is selected while the shared BookmarkAdded flag is
                // set, the activity is recreated on the main thread so its pages are rebuilt. The
                // flag is reset right away, so this happens once per bookmark change.
                if (position == _othertab && Helpers.Function.BookmarkAdded)
                {
                    Task.Run(() =>
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            _fragment.Activity.Recreate();
                        });
                    });

                    Helpers.Function.BookmarkAdded = false;
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            // The old tab's filter is cleared first so only one icon stays tinted; on the first
            // call _oldPosition is 0.
            _tabs?.GetTabAt(_oldPosition)?.Icon?.SetColorFilter(null);

            // From Android 10 the BlendMode filter is used; older versions take the PorterDuff
            // overload. Both paint the accent colour over the icon.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                _tabs?.GetTabAt(position)?.Icon?.SetColorFilter(new BlendModeColorFilter(new Color(ContextCompat.GetColor(_context ?? Platform.AppContext, Resource.Color.accent)), BlendMode.SrcAtop));
            else
                _tabs?.GetTabAt(position)?.Icon?.SetColorFilter(new Color(ContextCompat.GetColor(_context ?? Platform.AppContext, Resource.Color.accent)), PorterDuff.Mode.SrcIn);
        }
        catch (Exception)
        {
            // ignored
        }

        // Stored last so the next call knows which tab to untint.
        _oldPosition = position;
    }
}

// Adapter class
public class ViewpagerAdapter : FragmentStateAdapter
{
    private List<Fragment> listFragment = new();

    public ViewpagerAdapter(FragmentActivity fragmentActivity, List<Fragment> list) : base(fragmentActivity)
    {
        listFragment = list;
    }

    public override Fragment CreateFragment(int position)
    {
        // Returns the stored instance for the position rather than creating a new fragment.
        return listFragment?[position];
    }

    /// <summary>
    /// The page count equals the list size, which is 2 after OnCreateView.
    /// </summary>
    public override int ItemCount => listFragment.Count;
}

public class TabConfigurationStrategy : Java.Lang.Object, TabLayoutMediator.ITabConfigurationStrategy
{
    readonly Context _context;
    public TabConfigurationStrategy(Context context)
    {
        _context = context;
    }
    /// <summary>
    /// The mediator calls this for each tab position. Tab 0 starts with the accent tint because it
    /// is the page shown first; tab 1 gets the heart icon without a tint.
    /// </summary>
    public void OnConfigureTab(TabLayout.Tab tab, int position)
    {
        try
        {
            switch (position)
            {
                case 0:
                    tab?.SetIcon(Resource.Drawable.ic_home_black_24dp);
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                    {
                        tab?.Icon?.SetColorFilter(new BlendModeColorFilter(new Color(ContextCompat.GetColor(_context ?? Platform.AppContext, Resource.Color.accent)), BlendMode.SrcAtop));
                    }
                    else
                    {
                        tab?.Icon?.SetColorFilter(new Color(ContextCompat.GetColor(_context ?? Platform.AppContext, Resource.Color.accent)), PorterDuff.Mode.SrcIn);
                    }
                    break;
                case 1:
                    tab?.SetIcon(Resource.Drawable.ic_heart);
                    break;
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
