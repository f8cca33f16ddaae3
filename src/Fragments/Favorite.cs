/*
 * Lists the user's saved favorites in a pull-to-refresh RadListView, filters them from a toolbar
 * search box and shows a banner ad. The list view, adapter, search view, activity and fragment sit
 * in static fields so the static search handler and the nested menu provider can reach them.
 * OnCreate must run before OnCreateView, because view setup and loading use the stored activity.
 * Favorites flow from Database.GetAll into the shared _favList and then to GetJson.UpdateUi on the
 * UI thread. Loading runs on view creation, on every resume and on swipe refresh, and OnDestroy
 * cancels the shared token and releases the ad.
 */
using Android;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using Android.Text.Style;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using Com.Telerik.Widget.List;
using Wordpress.Activities;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextView;
using Java.Lang;
using Java.Util;
using Java.Util.Concurrent;
using Wordpress.Adapters;
using Wordpress.Helpers;
using Exception = System.Exception;
using System;
using Fragment = AndroidX.Fragment.App.Fragment;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace Wordpress.Fragments;

public class Favorite : Fragment, SwipeRefreshBehavior.ISwipeRefreshListener, Android.Gms.Ads.Initialization.IOnInitializationCompleteListener
{
    /// <summary>
    /// Cancelled and disposed in OnDestroy; GetFavorite checks it only once, before querying the
    /// database.
    /// </summary>
    private readonly CancellationTokenSource cancelManager = new();
    private static DbAdapter _mAdapter;
    /// <summary>
    /// Holds the full, unfiltered result of the last load, so each search filters from all
    /// favorites rather than from the previous search's result.
    /// </summary>
    private static List<Database.Favorites> _favList = [];
    private static RadListView _mRecyclerView;
    private static SearchView _mSearchView;
    private static FragmentActivity _activity;
    private static Fragment _fragment;
    private LinearLayout _cardMessage;
    private Android.Gms.Ads.AdView _mAdView;
    private SwipeRefreshBehavior _mFavRefres;
    private SlideItemAnimator _mSlideItemAnimator;
    private Facebook.Shimmer.ShimmerFrameLayout _shimmerText;   
    private MaterialTextView _txtMessage;
    private static LinearLayoutManager mLayoutManager;
    private static GridLayoutManager mGridLayoutManager;

    public void OnInitializationComplete(Android.Gms.Ads.Initialization.IInitializationStatus p0)
    {
    } 

    /// <summary>
    /// Swipe-refresh callback that reloads favorites. It ends the refresh animation on success and
    /// also when the database call throws, so the spinner is not left running after a failed load.
    /// </summary>
    public async void OnRefreshRequested()
    {
        try
        {
            _favList = await Database.GetAll();
            _activity.RunOnUiThread(() =>
            {
                GetJson.UpdateUi<Database.Favorites>(_activity, "F", _favList, _shimmerText, _mRecyclerView, _cardMessage, 8, this, 1);
                _mFavRefres.EndRefresh(true);
            });
        }
        catch (Exception)
        {
            _mFavRefres.EndRefresh(true);
        }
    }

    /// <summary>
    /// Supplies an empty argument bundle so Arguments is not null.
    /// </summary>
    public static Favorite NewInstance()
    {
        return new Favorite { Arguments = new Bundle() };
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
            // Stored statically because the static search handler and the nested menu provider
            // have no instance reference.
            _activity = RequireActivity();
            _fragment = this;
            Android.Gms.Ads.MobileAds.Initialize(_activity);
            HasOptionsMenu = true;
        }
        catch (Exception e)
        {
            // ignored
        }
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // Inflated with no parent. Any failure in the setup below is swallowed, and the partly
        // wired view is still returned.
        var view = inflater?.Inflate(Resource.Layout.favorite_resent_layout, null);
        try
        {
            _mRecyclerView = view?.FindViewById<RadListView>(Resource.Id.newsRecylerView);
            _shimmerText = view?.FindViewById<Facebook.Shimmer.ShimmerFrameLayout>(Resource.Id.shimmer_view_container);
            _cardMessage = view?.FindViewById<LinearLayout>(Resource.Id.card_view_message);
            _txtMessage = view?.FindViewById<MaterialTextView>(Resource.Id.txtView_Message);
            try
            {
                _txtMessage?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), _activity?.GetString(Resource.String.Text_Font)),
                    TypefaceStyle.Bold);
            }
            catch (Exception e)
            {
            }

            _mAdView = view?.FindViewById<Android.Gms.Ads.AdView>(Resource.Id.mAdView);
            // Swipe refresh, animators and swipe gestures are attached only when the list view is
            // found; the refresh behavior calls back into OnRefreshRequested.
            if (_mRecyclerView != null)
            {
                Function.SetLayoutManager(_activity, _activity, _mRecyclerView);
                _mRecyclerView.HasFixedSize = true;
                _mFavRefres = new SwipeRefreshBehavior();
                _mFavRefres.AddListener(this);
                _mRecyclerView.AddBehavior(_mFavRefres);
                _mSlideItemAnimator = new SlideItemAnimator();
                _mRecyclerView?.SetItemAnimator(_mSlideItemAnimator);
                // Set after the slide animator, so the fade animator is the one left on the list.
                var fadeItemAnimator = new FadeItemAnimator();
                _mRecyclerView?.SetItemAnimator(fadeItemAnimator);
                // Swipe and drag gestures on list items are handled by MyItemTouchHelper, which
                // receives this fragment and the activity.
                var touchHelper = new ItemTouchHelper(new MyItemTouchHelper(this, _activity));
                touchHelper.AttachToRecyclerView(_mRecyclerView);
            }

            // The load runs on a pool thread and is not awaited, so the view returns at once while
            // the shimmer placeholder shows.
            Task.Run(GetFavorite, cancelManager.Token).ConfigureAwait(false);
            Function.AddBannerAd(_mAdView);
            _activity.RunOnUiThread(() => _mAdView.Visibility = ViewStates.Visible);
        }
        catch (Exception e)
        {
            // ignored
        }

        return view;
    }

    /// <summary>
    /// Shows the shimmer, loads every favorite and then passes the list, shimmer, list view and
    /// message card to UpdateUi on the UI thread. Being async void, callers cannot await it, and
    /// its errors end in the catch below.
    /// </summary>
    private async void GetFavorite()
    {
        try
        {
            GetJson.UIupdater(_shimmerText, ViewStates.Visible, _mRecyclerView, ViewStates.Gone, _cardMessage,
                ViewStates.Gone);
            _shimmerText.StartShimmer();
            // After OnDestroy cancels the token, this returns before touching the database.
            if (cancelManager.Token.IsCancellationRequested)
                return;
            _favList = await Database.GetAll();

            _activity.RunOnUiThread(() =>
            {
                GetJson.UpdateUi<Database.Favorites>(_activity, "F", _favList, _shimmerText, _mRecyclerView, _cardMessage, 8, this, 1);
            });
        }
        catch (Exception e)
        {
            // ignored
        }
    }
    
    /// <summary>
    /// Keeps favorites whose Title contains the query, ignoring case: "WOR" lowers to "wor" and
    /// keeps "Hello World". An empty query keeps every item. A null query makes Contains throw, so
    /// the list stays as it was. A new adapter is built on every change.
    /// </summary>
    private static void MSearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
    {
        try
        {
            var items = _favList.Where(favorite
                => favorite.Title.ToLower().Contains(e?.NewText?.ToLower())).ToList();
            
            _mAdapter = new DbAdapter(_fragment, _activity, items);
            _mRecyclerView.SetAdapter(_mAdapter);
            _mAdapter.NotifyLoadingFinished();
            
        }
        catch (Exception exception)
        {
           // ignored
        }
    }

    /// <summary>
    /// Registered from OnViewCreated. It holds no state and reaches the fragment only through the
    /// static fields.
    /// </summary>
    private class ShowMenu : Java.Lang.Object, IMenuProvider
    {
        public void OnCreateMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                // Cleared first so only the search menu's items remain.
                menu?.Clear();
                inflater?.Inflate(Resource.Menu.search_menu, menu);
                _mSearchView = menu?.FindItem(Resource.Id.menu_search)?.ActionView as SearchView;
                if (_mSearchView != null) _mSearchView.QueryTextChange += MSearchView_QueryTextChange;
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        /// <summary>
        /// Returning false leaves item clicks to other handlers.
        /// </summary>
        public bool OnMenuItemSelected(IMenuItem item)
        {
            return false;
        }
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        try
        {
            base.OnViewCreated(view, savedInstanceState);
        }
        catch (Exception e)
        {
            // ignored
        }


        try
        {
            // Tied to the view lifecycle, the provider only builds the menu while this page is the
            // resumed one.
            RequireActivity().AddMenuProvider(new ShowMenu(), ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);
        }
        catch (Exception e)
        {
            // ignored
        }
    }

    public override void OnResume()
    {
        base.OnResume();
        try
        {
            // Reloads on every resume so favorites changed elsewhere appear. Here it starts on the
            // UI thread, unlike the Task.Run call in OnCreateView.
            GetFavorite();
            _mAdView?.Resume();
        }
        catch (Exception e)
        {
            // ignored
        }
    }

    public override void OnPause()
    {
        base.OnPause();
        _mAdView?.Pause();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        try
        {
            cancelManager?.Cancel();
            cancelManager?.Dispose();
            _mAdView?.Destroy();
            // When the menu was never built, _mSearchView is null and this throws into the catch;
            // as the last step, nothing after it is skipped.
            _mSearchView.QueryTextChange -= MSearchView_QueryTextChange;
           
        }
        catch (Exception e)
        {
           // ignored
        }
    }
}
