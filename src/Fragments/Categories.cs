/*
 * Shows the site's categories in a grid, fetched ten at a time through GetJson.GetCategories and
 * cached under a folder_name/Categories key for offline use. The view's creation, Retry,
 * pull-to-refresh and a reconnect with an expired cache all start DownloadCategories in mode 0,
 * which rebuilds the list from page 1. The list's load-on-demand behavior calls OnLoadStarted,
 * which appends the next page in mode 1. DownloadCategories is static and reaches the activity,
 * adapter, load-more behavior and last fetched page through static fields, so every instance of
 * the fragment shares them. A static CancellationTokenSource, made anew in OnCreateView and
 * cancelled in OnDestroy, is checked before each download and listener starts work.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Com.Telerik.Widget.List;
using Facebook.Shimmer;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextView;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Wordpress.Adapters;
using Wordpress.Helpers;
using Wordpress.Models;
using Task = System.Threading.Tasks.Task;

namespace Wordpress.Fragments;

/// <summary>
/// Acts as its own load-more, pull-to-refresh and ad-initialization listener, so the list's
/// behaviors call back into this instance.
/// </summary>
public class Categories : Fragment, LoadOnDemandBehavior.ILoadOnDemandListener, SwipeRefreshBehavior.ISwipeRefreshListener, Android.Gms.Ads.Initialization.IOnInitializationCompleteListener
{
    /// <summary>
    /// Last page fetched, or the list read from cache. OnLoadStarted's continuation reads it to
    /// decide whether the page counter goes back down.
    /// </summary>
    private static List<EmbeddedWpTerm>? _categoryList;
    /// <summary>
    /// Adapter read off the list in mode 1, so a new page is appended to the rows already shown.
    /// </summary>
    private static CategoryAdapter? _cAdapter;
    /// <summary>
    /// Static so that DownloadCategories can call EndLoad, which stops further automatic load-more
    /// once a page is short or empty.
    /// </summary>
    private static LoadOnDemandBehavior? _loadMore;
    /// <summary>
    /// Activity stored in OnCreate. The static download code uses it for strings, fonts, the API
    /// call and toasts.
    /// </summary>
    private static FragmentActivity? _context;
    /// <summary>
    /// Replaced in OnCreateView, then cancelled and disposed in OnDestroy. Each entry point checks
    /// it before starting work.
    /// </summary>
    private static CancellationTokenSource CancelManager = new();
    private LinearLayout? _cardMessage;
    /// <summary>
    /// Page number sent to GetCategories. It starts at 1, load-more raises it by one (and lowers it
    /// again when that page brings nothing), and the view's first load, refresh, Retry and reconnect
    /// set it back to 1.
    /// </summary>
    private int _catIndex = 1;
    private Android.Gms.Ads.AdView? _mAdView;
    private GridLayoutManager? _mLayoutManager;
    private RadListView? _mRecyclerView;
    private SwipeRefreshBehavior? _mRefresher;
    private SlideItemAnimator? _mSlideItemAnimator;
    private RelativeLayout? _rootView;
    private ShimmerFrameLayout? _shimmerText;
    private MaterialTextView? _txtMessage, _txtButton;

    /// <summary>
    /// Nothing is done when a load ends, because EndLoad and NotifyLoadingFinished are driven from
    /// DownloadCategories.
    /// </summary>
    void LoadOnDemandBehavior.ILoadOnDemandListener.OnLoadFinished()
    {
    }

    /// <summary>
    /// Called in Automatic mode when the user scrolls near the end. A successful start raises
    /// _catIndex and appends that page (mode 1); a page that brings nothing lowers it again, so the
    /// next scroll asks for the same page.
    /// </summary>
    void LoadOnDemandBehavior.ILoadOnDemandListener.OnLoadStarted()
    {
        // The continuation runs once the download task has ended. For example, with _catIndex
        // raised from 2 to 3 and page 3 empty, it sets _catIndex back to 2.
        try
        {
            // A cancelled token means OnDestroy has run, so no page is requested for a destroyed
            // view.
            if (CancelManager.Token.IsCancellationRequested)
                return;

            // Offline, the load is ended at once so the behavior's indicator stops, and _catIndex
            // is left unchanged.
            if (Function.IsNotConnected())
            {
                _loadMore?.EndLoad();
                return;
            }

            //Offset
            _catIndex++;
            //Load Data Or Limit Data By 10
            Task.Run(() => DownloadCategories(1, _shimmerText!, _mRecyclerView!, _cardMessage!, _catIndex),
                    CancelManager.Token)
                .ContinueWith(_ => { if (_categoryList is not { Count: > 0 }) _catIndex--; }, CancelManager.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Errors thrown while starting the load are shown on the UI thread as a Snackbar over
            // the root view, with a long toast if the Snackbar cannot be made.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (_rootView is not null)
                        Snackbar.Make(_rootView, ex.Message, Snackbar.LengthShort)?.Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(Platform.AppContext ?? _context, ex.Message, ToastLength.Long)?.Show();
                }
            });
        }
    }

    /// <summary>
    /// The Mobile Ads initialization result is not used; the banner is requested in OnCreateView
    /// either way.
    /// </summary>
    public void OnInitializationComplete(Android.Gms.Ads.Initialization.IInitializationStatus? p0)
    {
    }

    /// <summary>
    /// Pull-to-refresh reloads from page 1 in mode 0, which replaces the list and may be served
    /// from a fresh cache. Offline, the spinner is closed at once.
    /// </summary>
    void SwipeRefreshBehavior.ISwipeRefreshListener.OnRefreshRequested()
    {
        if (Function.IsNotConnected())
        {
            _mRefresher?.EndRefresh(true);
            return;
        }

        // EndRefresh runs in the continuation on the main thread once the download task ends, so
        // the spinner stays up for the whole download.
        try
        {
            if (CancelManager.Token.IsCancellationRequested)
                return;

            //Offset
            _catIndex = 1;
            //Load Data Or Limit Data By 10
            Task.Run(() => DownloadCategories(0, _shimmerText!, _mRecyclerView!, _cardMessage!, _catIndex),
                    CancelManager.Token)
                .ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => { _mRefresher?.EndRefresh(true); }), CancelManager.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Exceptions from scheduling the reload show as a toast on the activity.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(Activity, ex.Message, ToastLength.Long)?.Show();
            });
        }
    }

    /// <summary>
    /// Creates the fragment with an empty arguments bundle.
    /// </summary>
    public static Categories NewInstance()
    {
        return new Categories { Arguments = new Bundle() };
    }

    /// <summary>
    /// Stores the host activity in the static _context before any view exists and starts Mobile
    /// Ads. Any failure here is swallowed.
    /// </summary>
    public override void OnCreate(Bundle? savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
            _context = RequireActivity();

            Android.Gms.Ads.MobileAds.Initialize(_context);
            HasOptionsMenu = true;
        }
        catch (Exception)
        {
            /* ignored */
        }
    }

    public override View OnCreateView(LayoutInflater? inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // A new token source is made each time the view is created, because OnDestroy cancels and
        // disposes the previous one; with a cancelled token every download would return at once.
        CancelManager = new CancellationTokenSource();
        // Inflated without a parent, so the layout's own root is returned.
        var view = inflater?.Inflate(Resource.Layout.Fragment_Categories, null);

        _rootView = view?.FindViewById<RelativeLayout>(Resource.Id.rootView);

        _mRecyclerView = view?.FindViewById<RadListView>(Resource.Id.recyler);

        //Find Shimmer And StubErrorMessage View  
        _shimmerText = view?.FindViewById<ShimmerFrameLayout>(Resource.Id.shimmer_text);

        _cardMessage = view?.FindViewById<LinearLayout>(Resource.Id.cardMessage);
        _txtMessage = view?.FindViewById<MaterialTextView>(Resource.Id.txtMessage);
        _txtButton = view?.FindViewById<MaterialTextView>(Resource.Id.txtButton);

        try
        {
            // The message and button text get their font from Function.GetFont. A failure leaves
            // the default typeface.
            _txtMessage?.SetTypeface(
                Function.GetFont(_context, "Evsanor".AsMemory(), _context?.GetString(Resource.String.font_name)),
                TypefaceStyle.Bold);
            _txtButton?.SetTypeface(
                Function.GetFont(_context, "Evsanor".AsMemory(), _context?.GetString(Resource.String.font_name)),
                TypefaceStyle.Bold);
        }
        catch (Exception)
        {
            // ignored
        }

        _mAdView = view?.FindViewById<Android.Gms.Ads.AdView>(Resource.Id.adView);

        // Wide screens (width above 800 by Function.ScreenWidth) get 5 columns, all others 3.
        _mLayoutManager = Function.ScreenWidth(_context) > 800
            ? new GridLayoutManager(Context, 5)
            : new GridLayoutManager(Context, 3);
        _mRecyclerView?.SetLayoutManager(_mLayoutManager);
        _mSlideItemAnimator = new SlideItemAnimator();
        _mRecyclerView?.SetItemAnimator(_mSlideItemAnimator);

        // Automatic mode makes the behavior call OnLoadStarted when the user scrolls near the end,
        // without a tap.
        _loadMore = new LoadOnDemandBehavior
        {
            Mode = LoadOnDemandBehavior.LoadOnDemandMode.Automatic
        };
        var animation = new FadeItemAnimator();
        _loadMore.AddListener(this);
        _mRecyclerView?.AddBehavior(_loadMore);
        _mRecyclerView?.SetItemAnimator(animation);

        //Set Pull To Refresh  Swipe Behavior
        //https://docs.telerik.com/devtools/xamarin/nativecontrols/android/listview/features/swipe-to-refresh-behavior
        if (_mRecyclerView is not null)
        {
            // HasFixedSize tells RecyclerView that adapter changes do not change the list's own
            // size, so it can skip measuring itself again.
            _mRecyclerView.HasFixedSize = true;
            _mRefresher = new SwipeRefreshBehavior();
            _mRefresher.AddListener(this);
            _mRecyclerView.AddBehavior(_mRefresher);

            // The error card's button reloads through Retry.
            if (_txtButton is not null)
                _txtButton.Click += Retry;

            //Run Code
            _catIndex = 1;
            // The first load runs in mode 0 from page 1 through GetJson.RunTask, which is handed
            // the shimmer, the list and the error card.
            GetJson.RunTask(() => DownloadCategories(0, _shimmerText!, _mRecyclerView, _cardMessage!, _catIndex),
                _shimmerText!, _mRecyclerView, _cardMessage!);
        }

        //Ads
        Function.AddBannerAd(_mAdView);

        //Show Ads
        _context?.RunOnUiThread(() =>
        {
            // The banner is made visible on the UI thread after it has been requested.
            _mAdView!.Visibility = ViewStates.Visible;
        });

        // Subscribed here and removed in OnDestroy, so a reconnect with an expired cache reloads
        // the list.
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

        return view!;
    }

    /// <summary>
    /// isNextPage 1 appends page catIndex to the adapter. 0 replaces the list, taking a fresh
    /// cache before the network.
    /// </summary>
    private static async Task DownloadCategories(int isNextPage, ShimmerFrameLayout shimmerFrameLayout,
        RadListView recycleview, LinearLayout errorMessage, int catIndex)
    {
        // Exceptions below land in the catch blocks at the end, which either ignore them, show the
        // connection card or fetch once more.
        try
        {
            // Returns when OnDestroy has cancelled the token, so no view of a destroyed fragment
            // is touched.
            if (CancelManager.Token.IsCancellationRequested)
                return;

            //Cache Directory
            var cacheKey = $"{_context?.GetString(Resource.String.folder_name)}/Categories".AsMemory();
            // There are three paths. Online with isNextPage 1 appends a page; offline in either
            // mode shows the cache or the connection card; online with isNextPage 0 (the default
            // branch) rebuilds the list.
            switch (Function.IsNotConnected())
            {
                case false when isNextPage == 1:
                {
                    try
                    {
                        // Page catIndex of 10 terms is fetched on the thread pool, and the result
                        // replaces _categoryList, which OnLoadStarted's continuation checks
                        // afterwards.
                        _categoryList = await Task.Run(() =>
                                GetJson.GetCategories(_context, catIndex, 10))
                            .ConfigureAwait(false);

                        // A null or empty page ends load-more so the behavior stops asking. The
                        // page counter is lowered by the caller's continuation.
                        if (_categoryList is null || _categoryList.Count == 0)
                        {
                            MainThread.BeginInvokeOnMainThread(() => { _loadMore?.EndLoad(); });
                            return;
                        }

                        // The adapter already on the list is reused, so the page is added to the
                        // rows shown instead of replacing them.
                        _cAdapter = recycleview?.GetAdapter() as CategoryAdapter;

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // AddItems skips terms whose Id is already listed.
                            // NotifyLoadingFinished then tells the list that the load-more cycle
                            // is over.
                            _cAdapter?.AddItems(_categoryList);
                            _cAdapter?.NotifyLoadingFinished();
                        });

                        // A short page, for example 7 of 10, is taken as the last one and ends
                        // load-more.
                        if (_categoryList is not null && _categoryList.Count < 10)
                        {
                            MainThread.BeginInvokeOnMainThread(() => { _loadMore?.EndLoad(); });
                        }

                        //close Load more when get to finish at result and save in offline 
                        try
                        {
                            // The whole adapter list is cached, not just this page, so going
                            // offline later shows every page loaded so far. The page is joined in
                            // here on the main thread, where AddItems adds it later.
                            await Function.AddToCache($"{cacheKey}", await MainThread.InvokeOnMainThreadAsync(() =>
                                _cAdapter?.Items?.Cast<EmbeddedWpTerm>().UnionBy(_categoryList, t => t.Id).ToList()));
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                    catch (Exception)
                    {
                        // A failed fetch ends the load and leaves the rows already shown as they
                        // were.
                        MainThread.BeginInvokeOnMainThread(() => { _loadMore?.EndLoad(); });
                    }

                    break;
                }
                // Offline, the shimmer runs while the cache is checked. This branch covers mode 1
                // too, so a load-more that gets here shows the cached list.
                case true:
                    MainThread.BeginInvokeOnMainThread(shimmerFrameLayout.StartShimmer);

                    // Only a cache that exists and has not expired is used; an expired one counts
                    // as none.
                    if (await CacheAdapter.Exists($"{cacheKey}") && !await CacheAdapter.IsExpired($"{cacheKey}"))
                    {
                        _categoryList =
                            await CacheAdapter
                                .Get<List<EmbeddedWpTerm>>($"{cacheKey}");

                        // Update UI and data
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // UpdateUi is given the cached list with the "C" tag and the three
                            // views it shows or hides.
                            GetJson.UpdateUi(_context, "C", _categoryList, shimmerFrameLayout,
                                recycleview, errorMessage);
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // With no usable cache, the shimmer and list are hidden and the error
                            // card shows the check-connection text with its retry button visible.
                            GetJson.UIupdater(shimmerFrameLayout, ViewStates.Gone, recycleview, ViewStates.Gone,
                                errorMessage, ViewStates.Visible);

                            errorMessage.FindViewById<MaterialTextView>(Resource.Id.txtMessage)!.Text =
                                _context?.GetString(Resource.String.Lbl_CheckYourInternetConnection);
                            errorMessage.FindViewById<MaterialTextView>(Resource.Id.txtButton)!.Visibility =
                                ViewStates.Visible;
                        });
                    }

                    break;
                // Reached online with isNextPage 0.
                default:
                    // A fresh cache is shown before any network call. If reading it throws,
                    // control falls through to the network fetch.
                    if (isNextPage == 0 && await CacheAdapter.Exists($"{cacheKey}") &&
                        !await CacheAdapter.IsExpired($"{cacheKey}"))
                    {
                        try
                        {
                            _categoryList =
                                await CacheAdapter
                                    .Get<List<EmbeddedWpTerm>>($"{cacheKey}")
                                    .ConfigureAwait(false);

                            // Update UI and data
                            GetJson.UpdateUi(_context, "C", _categoryList, shimmerFrameLayout,
                                recycleview, errorMessage);
                            // Leaves the switch, skipping the network fetch.
                            break;
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }

                    // The page is fetched by blocking on the task, on whatever thread runs this
                    // method.
                    var page = GetJson.GetCategories(_context, catIndex, 10).GetAwaiter().GetResult();
                    // Only terms with Count above zero are kept and shown; for example, a page of
                    // 10 with 3 empty categories shows 7. The filtered list is what gets cached.
                    GetJson.UpdateUi(_context, "C",
                        _categoryList = page?.FindAll(m => m is { Count: > 0 }),
                        shimmerFrameLayout, recycleview, errorMessage);

                    //Save to Offline
                    await Function.AddToCache($"{cacheKey}", _categoryList);

                    //close Load more when get to finish at result and save in offline 
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Fewer than 10 categories on the page, before the filter, means there is no
                        // next page.
                        if (_categoryList is not null)
                            if (page?.Count < 10)
                            {
                                _loadMore?.EndLoad();
                            }
                    });

                    break;
            }
        }
        catch (Java.IO.EOFException)
        {
            // ignored
        }
        catch (Java.Lang.IndexOutOfBoundsException)
        {
            // ignored
        }
        catch (Java.Net.UnknownHostException)
        {
            // An unknown host shows the same connection card as being offline with no cache.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                GetJson.UIupdater(shimmerFrameLayout, ViewStates.Gone, recycleview, ViewStates.Gone,
                    errorMessage, ViewStates.Visible);

                errorMessage.FindViewById<MaterialTextView>(Resource.Id.txtMessage)!.Text =
                    _context?.GetString(Resource.String.Lbl_CheckYourInternetConnection);
                errorMessage.FindViewById<MaterialTextView>(Resource.Id.txtButton)!.Visibility =
                    ViewStates.Visible;
            });
        }
        catch (Exception)
        {
            // Any other exception fetches page catIndex once more, then filters, shows and caches
            // it under the same key as the default path does. An exception here leaves the method.
            GetJson.UpdateUi(_context, "C",
                _categoryList = GetJson.GetCategories(_context, catIndex, 10).GetAwaiter().GetResult()
                    ?.FindAll(m => m.Count > 0), shimmerFrameLayout, recycleview, errorMessage);

            //Save to Offline
            await Function.AddToCache(
                $"{_context?.GetString(Resource.String.folder_name)}/Categories",
                _categoryList);
        }
    }

    /// <summary>
    /// Runs on each connectivity change. It shows the online message and reloads only when the
    /// network reaches the Internet and the cache has expired, so a fresh cache leaves the list
    /// alone.
    /// </summary>
    private async void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        // The same key as in DownloadCategories, read here through the fragment's GetString.
        var cacheKey = $"{GetString(Resource.String.folder_name)}/Categories".AsMemory();
        if (Connectivity.NetworkAccess == NetworkAccess.Internet && await CacheAdapter.IsExpired($"{cacheKey}"))
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (_rootView is not null)
                        Snackbar.Make(_rootView, Resource.String.Lbl_IsOnline, Snackbar.LengthShort)?.Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(_context, Resource.String.Lbl_IsOnline, ToastLength.Long)?.Show();
                }
            });

            // Like Retry and refresh, the list is loaded again from page 1.
            _catIndex = 1;
            GetJson.RunTask(() => DownloadCategories(0, _shimmerText!, _mRecyclerView!, _cardMessage!, _catIndex),
                _shimmerText!, _mRecyclerView!, _cardMessage!);
        }
    }

    /// <summary>
    /// Cancelling the shared token stops every later OnLoadStarted, refresh and download from
    /// running, until a view made again makes a new token.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        try
        {
            // The event is static, so unsubscribing stops it from reaching this fragment after it
            // is destroyed.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            CancelManager?.Cancel();
            CancelManager?.Dispose();

            // The ad view is destroyed with the fragment; OnResume and OnPause forward the other
            // lifecycle steps to it.
            _mAdView?.Destroy();
        }
        catch (Exception)
        {
            /* ignored */
        }
    }

    public override void OnResume()
    {
        base.OnResume();
        try
        {
            // The banner resumes with the fragment.
            _mAdView?.Resume();
        }
        catch (Exception)
        {
            /* ignored */
        }
    }

    public override void OnPause()
    {
        base.OnPause();
        try
        {
            // The banner pauses while the fragment is not in front.
            _mAdView?.Pause();
        }
        catch (Exception)
        {
            /* ignored */
        }
    }

    /// <summary>
    /// Handles the error card's button. Offline, it only tells the user to check the connection;
    /// online, it reloads from page 1 in mode 0.
    /// </summary>
    private void Retry(object? sender, EventArgs e)
    {
        if (Function.IsNotConnected())
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (_rootView is not null)
                        Snackbar.Make(_rootView, Resource.String.Lbl_CheckYourInternetConnection, Snackbar.LengthShort)
                            ?.Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(_context, Resource.String.Lbl_CheckYourInternetConnection, ToastLength.Long)
                        ?.Show();
                }
            });
        }
        else
        {
            _catIndex = 1;
            GetJson.RunTask(() => DownloadCategories(0, _shimmerText!, _mRecyclerView!, _cardMessage!, _catIndex),
                _shimmerText!, _mRecyclerView!, _cardMessage!);
        }
    }

    /// <summary>
    /// The base method is called only when a view is given.
    /// </summary>
    public override void OnViewCreated(View view, Bundle? savedInstanceState)
    {
        if (view is not null)
            base.OnViewCreated(view, savedInstanceState);

        // The menu provider is tied to the view's lifecycle and is active while Resumed, so it
        // goes away with the view.
        try
        {
            //Set ActionBar
            RequireActivity().AddMenuProvider(new ShowMenu(), ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);
        }
        catch (Exception)
        {
            /* ignored */
        }
    }

    /// <summary>
    /// Clears the menu it is given and handles no item selection.
    /// </summary>
    private class ShowMenu : Java.Lang.Object, IMenuProvider
    {
        public void OnCreateMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                menu?.Clear();
            }
            catch (Exception)
            {
                /* ignored */
            }
        }

        public bool OnMenuItemSelected(IMenuItem item)
        {
            // Returning false leaves the item to other handlers.
            return false;
        }
    }
}
