/*
 * Shows blog authors in a grid that can be pulled to refresh and that loads ten more authors each
 * time load-on-demand fires. OnCreateView builds the list with this fragment as the refresh and
 * load listener. It then starts the first load through GetUsers mode 0, which shows a fresh cached
 * list or fetches page 1. Refresh and Retry also reset _pageIndex to 1 and use mode 0.
 * OnLoadStarted advances the index and uses mode 1, which appends the page to the adapter and
 * caches every loaded author. The shared CancellationTokenSource is checked before work starts and
 * is cancelled in OnDestroy, where the banner ad is also destroyed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.Initialization;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Com.Telerik.Widget.List;
using static Com.Telerik.Widget.List.LoadOnDemandBehavior;
using Facebook.Shimmer;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextView;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Adapters;
using Wordpress.Helpers;
using Wordpress.Models;

namespace Wordpress.Fragments
{
    public class Users : Fragment, ILoadOnDemandListener, 
        SwipeRefreshBehavior.ISwipeRefreshListener, 
        IOnInitializationCompleteListener
    {
        /// <summary>
        /// The page position of this screen. The view's first load, Refresh and Retry reset it to 1,
        /// and a cached list moves it to the last page that list holds.
        /// </summary>
        private int _pageIndex = 1;
        /// <summary>
        /// Passed to Task.Run as well as checked by hand, so a task that is queued but not yet
        /// started when cancellation happens never runs.
        /// </summary>
        private readonly CancellationTokenSource cancelManager = new();
        private LinearLayout _cardMessage;
        /// <summary>
        /// Set from RequireActivity in OnCreate. If that call fails, this stays null for fonts,
        /// screen width, fetches and toasts.
        /// </summary>
        private FragmentActivity _context;

        private LoadOnDemandBehavior _loadMore;
        private AdView _mAdView;
        private GridLayoutManager _mLayoutManager;
        private RadListView _mRecyclerView;
        private SwipeRefreshBehavior _mRefresher;

        private SlideItemAnimator _mSlideItemAnimator;
        private RelativeLayout _rootView;
        private ShimmerFrameLayout _shimmerText;
        private MaterialTextView _txtMessage, _txtButton;
        private UsersAdapter _uAdapter;
        /// <summary>
        /// Written by GetUsers off the main thread. The posted lambdas read this field when they
        /// run, not when they are posted.
        /// </summary>
        private List<EmbeddedAuthor> _userResult;

        public Users()
        {
        }

        void ILoadOnDemandListener.OnLoadFinished()
        {
        }

        /// <summary>
        /// The page number is advanced before the fetch runs. If that fetch returns nothing, it
        /// steps back and EndLoad ends this load, so the next scroll asks for the same page again.
        /// </summary>
        void ILoadOnDemandListener.OnLoadStarted()
        {
            try
            {
                //  If token is cancelled
                if (cancelManager.Token.IsCancellationRequested) return;

                // Offline, EndLoad closes this load before _pageIndex moves, so the same next page
                // is asked for later.
                if (Function.IsNotConnected())
                {
                    _loadMore.EndLoad();
                    return;
                }

                _pageIndex += 1;

                // Mode 1 runs on a worker thread and is not awaited. GetUsers swallows its own
                // errors, so a failed fetch never reaches this catch.
                _ = Task.Run(() => GetUsers(1)
                        , cancelManager.Token)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The snackbar needs _rootView. If making it throws, a toast shows the same
                // message.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Snackbar.Make(_rootView, ex.Message,
                            Snackbar.LengthShort).Show();
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(_context, ex.Message, ToastLength.Long)?.Show();
                    }
                });
            }
        }

        public void OnInitializationComplete(IInitializationStatus p0)
        {
        }

        void SwipeRefreshBehavior.ISwipeRefreshListener.OnRefreshRequested()
        {
            try
            {
                //  If token is cancelled
                if (cancelManager.Token.IsCancellationRequested) return;

                _pageIndex = 1;

                // Mode 0 from page 1 may be served from a fresh cache with no request. The
                // continuation ends the spinner on the main thread whether GetUsers succeeded or
                // not, but it does not run if the token is cancelled first.
                _ = Task.Run(() => GetUsers(0), cancelManager.Token)
                    .ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => { _mRefresher?.EndRefresh(true); }),
                        cancelManager.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Snackbar.Make(_rootView, ex.Message,
                            Snackbar.LengthShort).Show();
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(_context, ex.Message, ToastLength.Long)?.Show();
                    }
                });

                // If starting the task threw, no continuation exists to end the spinner, so it is
                // ended here.
                _mRefresher?.EndRefresh(true);
            }
        }

        public static Users NewInstance()
        {
            // Arguments gets an empty Bundle, and nothing in this fragment reads it.
            return new Users { Arguments = new Bundle() };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                _context = RequireActivity();
                // The ads SDK is set up here, before OnCreateView loads the banner. Errors are
                // swallowed, so a failing RequireActivity leaves _context null.
                MobileAds.Initialize(_context);

                //  To add Menu on action bar - start
                HasOptionsMenu = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the activity menu while this view is resumed, so the screen shows no items.
        /// Selections are never handled here.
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
                }
            }

            public bool OnMenuItemSelected(IMenuItem item)
            {
                return false;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Use this to return your custom view for this Fragment
            var view = inflater?.Inflate(Resource.Layout.Users, null);

            _rootView = view?.FindViewById<RelativeLayout>(Resource.Id.rootView);
            _mRecyclerView = view?.FindViewById<RadListView>(Resource.Id.mRecyclerView);

            _shimmerText = view?.FindViewById<ShimmerFrameLayout>(Resource.Id.shimmerText);
            _cardMessage = view?.FindViewById<LinearLayout>(Resource.Id.cardMessage);
            _txtMessage = view?.FindViewById<MaterialTextView>(Resource.Id.txtMessage);
            _txtButton = view?.FindViewById<MaterialTextView>(Resource.Id.txtButton);

            try
            {
                // Both texts get the bold font from Function.GetFont. If it throws, the default
                // typeface stays.
                _txtMessage?.SetTypeface(Function.GetFont(_context, "Omar".AsMemory(), _context?.GetString(Resource.String.font_type)), TypefaceStyle.Bold);
                _txtButton?.SetTypeface(Function.GetFont(_context, "Omar".AsMemory(), _context?.GetString(Resource.String.font_type)), TypefaceStyle.Bold);
            }
            catch (Exception)
            {
            }

            _mAdView = view?.FindViewById<AdView>(Resource.Id.adView);

            // A Function.ScreenWidth above 800 gives 5 columns, otherwise 3. For example, 1080
            // gives 5, while 720 and exactly 800 give 3.
            _mLayoutManager = Function.ScreenWidth(_context) > 800 ? new GridLayoutManager(Context, 5) : new GridLayoutManager(Context, 3);

            _mRecyclerView?.SetLayoutManager(_mLayoutManager);

            _mSlideItemAnimator = new SlideItemAnimator();
            _mRecyclerView?.SetItemAnimator(_mSlideItemAnimator);

            if (_mRecyclerView != null)
            {
                _mRecyclerView.HasFixedSize = true;

                //  To Pull to Refresh
                _mRefresher = new SwipeRefreshBehavior();
                _mRefresher.AddListener(this);
                _mRecyclerView.AddBehavior(_mRefresher);

                //  Load More Setup
                _loadMore = new LoadOnDemandBehavior { Mode = LoadOnDemandBehavior.LoadOnDemandMode.Automatic, };

                var fadeAnimator = new FadeItemAnimator();

                _loadMore.AddListener(this);
                _mRecyclerView?.AddBehavior(_loadMore);
                // This fade animator replaces the SlideItemAnimator set above, since the list
                // keeps only the last animator set.
                _mRecyclerView?.SetItemAnimator(fadeAnimator);

                if (_txtButton != null) _txtButton.Click += Retry;

                // The first load goes through the mode 0 path from page 1, which can be served from
                // a fresh cache without a network request.
                _pageIndex = 1;
                // GetJson.RunTask receives the shimmer, the list and the message card along with
                // the load to run.
                GetJson.RunTask(() => GetUsers(0), _shimmerText, _mRecyclerView, _cardMessage);
            }

            Function.AddBannerAd(_mAdView, null);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                _mAdView.Visibility = ViewStates.Visible;
            });

            return view;
        }

        /// <summary>
        /// isNextPage 0 fills the list from the cache or page 1. 1 appends the next page. Any
        /// failure is swallowed, so the UI keeps its current state.
        /// </summary>
        private async Task GetUsers(int isNextPage)
        {
            try
            {
                //  If token is cancelled
                var token = cancelManager.Token;
                // The token is read once here and reused for the network fetch at the end.
                if (token.IsCancellationRequested) return;
                
                // The key is the blog link with /Users appended. Interpolating the memory gives
                // back that same string.
                var cacheKey = (GetString(Resource.String.blog_link) + "/Users").AsMemory();

                // Offline, any mode shows only a cache entry that exists and has not expired.
                // Otherwise the message card shows the connection error and the retry button.
                if (Function.IsNotConnected())    //  Not Connected
                {
                    var isFoundCache = await CacheAdapter.Exists($"{cacheKey}");
                    if (isFoundCache)
                        isFoundCache = !(await CacheAdapter.IsExpired($"{cacheKey}"));

                    if (isFoundCache) // Found and Active
                        try
                        {
                            _userResult = await CacheAdapter.Get<List<EmbeddedAuthor>>($"{cacheKey}");

                            GetJson.UpdateUi(_context, "U", _userResult, _shimmerText, _mRecyclerView,
                                _cardMessage, 8, null, 1);
                            return;
                        }
                        catch (Exception)
                        {
                            // A cache read that fails is treated like no cache, and the same
                            // connection error is shown.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                GetJson.UIupdater(_shimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Gone, _cardMessage, ViewStates.Visible);
                                _txtMessage.Text = _context?.GetString(Resource.String.error_connection_text);
                                _txtButton.Visibility = ViewStates.Visible;
                            });

                            return;
                        }

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        GetJson.UIupdater(_shimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Gone, _cardMessage, ViewStates.Visible);
                        _txtMessage.Text = _context?.GetString(Resource.String.error_connection_text);
                        _txtButton.Visibility = ViewStates.Visible;
                    });

                    return;
                }

                switch (isNextPage)
                {
                    case 0:
                        var isFound = await CacheAdapter.Exists($"{cacheKey}");
                        if (isFound)
                            isFound = !(await CacheAdapter.IsExpired($"{cacheKey}"));

                        if (isFound) // Found and Active
                            try
                            {
                                _userResult = await CacheAdapter.Get<List<EmbeddedAuthor>>($"{cacheKey}");

                                // An empty or null cached list breaks out to the network fetch.
                                // Otherwise the page index is the count divided by 10, rounded up.
                                // For example, 25 users give (25 + 9) / 10 = 3, so the next load
                                // asks for page 4, and 10 users give 1.
                                if (_userResult == null || _userResult.Count == 0)
                                    break;

                                // The cached list holds every page loaded so far, so paging goes on
                                // after the last of them.
                                _pageIndex = (_userResult.Count + 9) / 10;

                                GetJson.UpdateUi(_context, "U", _userResult, _shimmerText, _mRecyclerView,
                                    _cardMessage, 8, null, 1);

                                // Only a cache holding less than one full page ends loading: 7
                                // users end it, while 25 leave it on.
                                if (_userResult.Count < 10)
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        _loadMore?.EndLoad();
                                    });
                                return;
                            }
                            catch (Exception)
                            {
                                //  ignored
                            }

                        // A cache read that threw also reaches the network fetch below.
                        break;
                    // Mode 1 skips the cache and fetches page _pageIndex with 10 authors per page.
                    case 1:
                        // _pageIndex was already incremented by OnLoadStarted, so this fetches the
                        // next page.
                        _userResult = await Task.Run(()
                                => GetJson.GetUsers(_context, _pageIndex, 10, "id", null, "238"), cancelManager.Token)
                            .ConfigureAwait(false);

                        if (_userResult == null || _userResult.Count == 0)
                        {
                            // A failed fetch also comes back empty: the page is asked again on the
                            // next scroll instead of being skipped.
                            _pageIndex -= 1;
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                _loadMore?.EndLoad();
                            });
                            return;
                        }

                        // The adapter is read and updated on the main thread.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // The adapter is taken from the list each time, so this uses whichever
                            // adapter the list holds now. If there is none, the page is not added.
                            _uAdapter = _mRecyclerView?.GetAdapter() as UsersAdapter;
                            _uAdapter?.AddItems(_userResult);
                            _uAdapter?.NotifyLoadingFinished();
                        });

                        // UnionBy keeps the first author for each Id. Authors already in the
                        // adapter keep their entry, and repeats from this page are dropped. With
                        // no adapter, the value passed to the cache is null.
                        try
                        {
                            // The whole accumulated list is cached, not just this page, so offline
                            // mode restores every loaded page. The page is joined in here on the
                            // main thread, where AddItems adds it later. The value 15 is passed
                            // through to AddToCache unchanged.
                            await Function.AddToCache($"{cacheKey}", await MainThread.InvokeOnMainThreadAsync(() =>
                                _uAdapter?.Items?.Cast<EmbeddedAuthor>().UnionBy(_userResult, a => a.Id).ToList()), 15);

                            // A page under 10 authors is taken as the last. For example, page 3
                            // with 4 authors ends loading, while a full page of 10 does not.
                            if (_userResult?.Count < 10)
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    _loadMore?.EndLoad();
                                });

                            return;
                        }
                        catch (Exception)
                        {
                            // A failed cache write is swallowed, and the list already shows the
                            // new page.
                            return;
                        }

                }

                // Reached on the mode 0 path when no usable cache entry exists. Page _pageIndex,
                // reset to 1 by its callers, replaces the list.
                _userResult = await Task.Run<List<EmbeddedAuthor>>(()
                        => GetJson.GetUsers(_context, _pageIndex, 10, "id", null, "238"), token)
                    .ConfigureAwait(false);

                GetJson.UpdateUi(_context, "U", _userResult, _shimmerText, _mRecyclerView, _cardMessage,
                    8, null, 1);

                try
                {
                    // Only this page is passed to the cache, not any list loaded earlier.
                    await Function.AddToCache($"{cacheKey}", _userResult, 15);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // A null result leaves loading on, and fewer than 10 authors ends it.
                        if (_userResult != null)
                            if (_userResult?.Count < 10)
                                _loadMore?.EndLoad();
                    });

                    return;
                }
                catch (Exception)
                {
                    return;
                }
            }
            catch (Java.IO.EOFException)
            {
                //  eof
            }
            catch (Java.Lang.IndexOutOfBoundsException)
            {
            }
            catch (Java.Net.UnknownHostException)
            {
                //  UnknownHostException
            }
            catch (Exception)
            {
                //  Nothing
            }
        }

        public override void OnDestroy()
        {
            // Cancels and disposes the token source. A later read of cancelManager.Token throws
            // ObjectDisposedException, which lands in the callers' catch blocks.
            base.OnDestroy();

            try
            {
                cancelManager?.Cancel();
                cancelManager?.Dispose();

                _mAdView?.Destroy();
            }
            catch (Exception)
            {
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            try
            {
                // The banner is paused and resumed along with the fragment.
                _mAdView?.Resume();
            }
            catch (Exception)
            {
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            try
            {
                _mAdView?.Pause();
            }
            catch (Exception)
            {
            }
        }

        private void Retry(object sender, EventArgs e)
        {
            // Offline, Retry only shows the connection error, and the list and message stay as
            // they are.
            if (Function.IsNotConnected())
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Snackbar.Make(_rootView, Resource.String.error_connection_text,
                            Snackbar.LengthShort).Show();
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(_context, Resource.String.error_connection_text, ToastLength.Long)?.Show();
                    }
                });

                return;
            }

            // Online, the load restarts from page 1 through mode 0, which may still show a fresh
            // cache.
            _pageIndex = 1;
            GetJson.RunTask(() => GetUsers(0), _shimmerText, _mRecyclerView, _cardMessage);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            try
            {
                // Registered here because ViewLifecycleOwner exists only once the view does, and
                // the provider is removed along with the view.
                RequireActivity().AddMenuProvider(new ShowMenu(), ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);
            }
            catch (Exception)
            {
            }
        }
    }
}
