/*
 * Shows a list of videos in a RadListView, loading a YoutubeRoot feed from a cache and from the
 * network, and switches between a shimmer placeholder, the list and a message card. OnCreateView
 * wires up the pull-to-refresh and load-on-demand behaviors, the retry button and a connectivity
 * handler, and each of these leads into GetVideos, which touches views only through MainThread.
 * Views, behaviors and the adapter live in static fields, so the static layout helpers and the
 * nested menu provider reach the set made by the latest OnCreateView. The options menu stores a
 * grid preference, and GetLayoutManager turns it into a layout manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Gms.Ads;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Com.Telerik.Widget.List;
using Facebook.Shimmer;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextView;
using Java.IO;
using Java.Net;
using Wordpress.Activities;
using Wordpress.Adapters;
using Wordpress.Helpers;
using Wordpress.Models;
using static Android.Graphics.TypefaceStyle;
using static Android.Views.ViewStates;
using static Com.Telerik.Widget.List.LoadOnDemandBehavior;
using static Com.Telerik.Widget.List.SwipeRefreshBehavior;
using Microsoft.Maui.ApplicationModel;
using System.Text.Json;
using Microsoft.Maui.Networking;

namespace Wordpress.Fragments
{
    public class Videos : Fragment, ILoadOnDemandListener, ISwipeRefreshListener
    {
        /// <summary>
        /// Static fields are shared by every Videos instance, so a second instance's OnCreateView
        /// overwrites the views the first one was using.
        /// </summary>
        private static VideosAdapter _vAdapter;
        private static LinearLayout _cardMessage;
        private static LoadOnDemandBehavior _loadMore;
        private static AdView _mAdView;
        private static GridLayoutManager _mLayoutManager;
        private static RadListView _mRecyclerView;
        private static SwipeRefreshBehavior _mRefresher;
        private static ShimmerFrameLayout _mShimmerText;
        private static RelativeLayout _rootView;
        private static MaterialTextView _txtMessage;
        private static MaterialTextView _txtButton;
        /// <summary>
        /// Held per instance, unlike the static fields. OnDestroy cancels it, and because it is
        /// passed to Task.Run, queued loads that have not yet started are dropped.
        /// </summary>
        private readonly CancellationTokenSource _cancelManager = new();
        private static FragmentActivity _activity;
        /// <summary>
        /// OnLoadStarted compares its text with GetJson.NextPage, and a page request goes ahead
        /// only when the two match.
        /// </summary>
        private readonly ReadOnlyMemory<char>? _vPastPage;
        /// <summary>
        /// GetVideos reassigns this on each call, from the cache or the network, and adapters are
        /// built from its feed.entry list.
        /// </summary>
        private static YoutubeRoot VideoList { get; set; } = new();

        void ILoadOnDemandListener.OnLoadFinished()
        {
        }

        /// <summary>
        /// Called by the load-on-demand behavior as the list nears its end. Every path except a
        /// cancelled token ends the load, either here or through GetVideos(1).
        /// </summary>
        void ILoadOnDemandListener.OnLoadStarted()
        {
            try
            {
                if (_cancelManager.Token.IsCancellationRequested)
                    return;

                // When offline, the load indicator is ended at once instead of waiting on a
                // request that cannot succeed.
                if (Function.IsNotConnected())
                {
                    _loadMore?.EndLoad();
                    return;
                }

                if (GetJson.NextPage.HasValue && GetJson.NextPage.ToString().Equals(_vPastPage.ToString()))
                {
                    // GetVideos with a non-zero argument fetches nothing; it only posts EndLoad to
                    // the UI thread.
                    _ = Task.Run(async () => await GetVideos(1), _cancelManager.Token).ConfigureAwait(false);
                }
                else
                    _loadMore?.EndLoad();
            }
            catch (Exception ex)
            {
                _loadMore?.EndLoad();

                // The error is shown on the UI thread. Snackbar needs the root view, and if
                // building it throws, a Toast on the activity is used instead.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (_rootView != null)
                            Snackbar.Make(_rootView, ex.Message, Snackbar.LengthShort).Show();
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(_activity, ex.Message, ToastLength.Long)?.Show();
                    }
                });
            }
        }

        /// <summary>
        /// Pull-to-refresh handler: it clears the page cursor and runs a full reload, GetVideos(0),
        /// off the UI thread.
        /// </summary>
        void ISwipeRefreshListener.OnRefreshRequested()
        {
            if (Function.IsNotConnected())
            {
                _mRefresher?.EndRefresh(true);
                return;
            }

            try
            {
                if (_cancelManager.Token.IsCancellationRequested)
                    return;

                // With NextPage null, the HasValue test in OnLoadStarted fails, so load-more
                // requests end at once until NextPage is set again.
                GetJson.NextPage = null;

                // The continuation ends the refresh indicator on the UI thread after GetVideos
                // finishes, and it is skipped if the token is cancelled.
                _ = Task.Run(async () => await GetVideos(0), _cancelManager.Token).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => { _mRefresher?.EndRefresh(true); }), _cancelManager.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (_rootView != null)
                            Snackbar.Make(_rootView, ex.Message, Snackbar.LengthShort).Show();
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(_activity, ex.Message, ToastLength.Long)?.Show();
                    }
                });
            }
            finally
            {
                // Runs as soon as the load is queued, so EndRefresh is called here and again by
                // the continuation above.
                _mRefresher?.EndRefresh(true);
            }
        }

        /// <summary>
        /// Arguments gets an empty Bundle, and nothing is read from it in this class.
        /// </summary>
        public static Videos NewInstance() =>
            new() { Arguments = new Bundle() };

        /// <summary>
        /// _activity is set here, before OnCreateView, which needs it for fonts, strings and the
        /// layout manager. Exceptions are swallowed, so _activity can keep the value an earlier
        /// instance stored.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                HasOptionsMenu = true;
                _activity = RequireActivity();
            }
            catch (Exception)
            {
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated with a null parent and returned as the fragment's view. Every lookup uses
            // ?., so a failed inflate leaves the static view fields null.
            var rootView = inflater?.Inflate(Resource.Layout.recyclerview, null);
            _rootView = rootView?.FindViewById<RelativeLayout>(Resource.Id.rootView);
            _mRecyclerView = rootView?.FindViewById<RadListView>(Resource.Id.recyclerView);
            _cardMessage = rootView?.FindViewById<LinearLayout>(Resource.Id.cardMessage);
            _mShimmerText = rootView?.FindViewById<ShimmerFrameLayout>(Resource.Id.shimmer);

            _txtMessage = rootView?.FindViewById<MaterialTextView>(Resource.Id.textView);
            _txtButton = rootView?.FindViewById<MaterialTextView>(Resource.Id.textViewButton);
            try
            {
                // Font setup is wrapped on its own so that a failure keeps the default typeface
                // and the rest of the setup still runs.
                _txtMessage?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), _activity?.GetString(Resource.String.cant_load)), Bold);
                _txtButton?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), _activity?.GetString(Resource.String.cant_load)), Bold);
            }
            catch (Exception)
            {
            }

            _mAdView = rootView?.FindViewById<AdView>(Resource.Id.adView1);

            if (_mRecyclerView != null)
            {
                _mRecyclerView.Visibility = ViewStates.Visible;
                _mRecyclerView.HasFixedSize = true;
                // Reads the saved grid type, default 1. On screens at least 800 wide,
                // GetLayoutManager ignores it.
                GetLayoutManager(Function.Pref.GetInt(AppInfo.Name + "GridType", 1));

                _mRefresher = new SwipeRefreshBehavior();
                _mRefresher.AddListener(this);
                _mRecyclerView.AddBehavior(_mRefresher);

                // Automatic mode calls OnLoadStarted as the user scrolls near the end, with no tap
                // needed.
                _loadMore = new LoadOnDemandBehavior { Mode = LoadOnDemandMode.Automatic };
                FadeItemAnimator animator = new();
                _loadMore.AddListener(this);
                _mRecyclerView.AddBehavior(_loadMore);

                _mRecyclerView.SetItemAnimator(animator);

                // Each new view gets a new button, so every call of this method adds one handler
                // to a fresh control.
                _txtButton.Click += Retry;

                // The shimmer runs until GetVideos hides it through UIupdater.
                _mShimmerText?.StartShimmer();

                // Static event subscription; OnDestroy removes it, otherwise the fragment would
                // stay reachable and keep reloading. A view made again (back from the back stack)
                // keeps one subscription.
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

                //get the videos
                GetJson.RunTask(async () => await GetVideos(0), _mShimmerText, _mRecyclerView, _cardMessage);
            }

            //add banner ads
            Function.AddBannerAd(_mAdView);
            // The ad view is made visible on the UI thread after the banner request is set up.
            MainThread.BeginInvokeOnMainThread(() => { _mAdView.Visibility = ViewStates.Visible; });

            return rootView;
        }

        /// <summary>
        /// isNextPage 0 means a full reload, which may show the cache first and then the network;
        /// any other value takes the load-more path, which only ends the load.
        /// </summary>
        private async Task GetVideos(int isNextPage)
        {
            try
            {
                // The key is the ads string resource followed by "/Videos", so the cache-first
                // read and the network write below use the same entry.
                ReadOnlyMemory<char> cacheKey = (_activity?.GetString(Resource.String.ads) + "/Videos").AsMemory();
                var isCached = await CacheAdapter.Exists($"{cacheKey}");
                // An entry counts as cached when Exists returns true, or, failing that, when
                // IsExpired returns false.
                if (!isCached) isCached = !await CacheAdapter.IsExpired($"{cacheKey}");
                if (Function.IsNotConnected())
                {
                    if (isCached)
                    {
                        // After ConfigureAwait(false) the code runs off the UI thread, so the UI
                        // update is posted to the main thread.
                        VideoList = await CacheAdapter.Get<YoutubeRoot>($"{cacheKey}").ConfigureAwait(false);

                        MainThread.BeginInvokeOnMainThread(() =>
                            GetJson.UpdateUi(_activity ?? Activity, "V", VideoList?.feed?.entry, _mShimmerText, _mRecyclerView, _cardMessage, 8, null, 1));
                    }
                    else
                    {
                        // With no cache and no network, the message card shows the nointernet text
                        // together with the retry button.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            GetJson.UIupdater(_mShimmerText, Gone, _mRecyclerView, Gone, _cardMessage, Visible);
                            _txtMessage.Text = _activity?.GetString(Resource.String.nointernet);
                            _txtButton.Visibility = Visible;
                        });
                    }

                    // Returning here keeps the offline path from reaching the network fetch below.
                    return;
                }

                // Reset first, so an exception while reading the cache leaves an empty root rather
                // than the previous list.
                VideoList = new YoutubeRoot();
                // Cache first for full reloads: the cached feed is shown at once, and the network
                // block after it still runs and replaces the list.
                if (isNextPage == 0 && isCached)
                {
                    try
                    {
                        VideoList = await CacheAdapter.Get<YoutubeRoot>($"{cacheKey}").ConfigureAwait(false);
                        // A cached feed holding zero entries shows the cant_load message in place
                        // of an empty list.
                        if (VideoList != null && VideoList?.feed?.entry?.Count == 0)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                GetJson.UIupdater(_mShimmerText, Gone, _mRecyclerView, Gone, _cardMessage, Visible);
                                _txtMessage.Visibility = Visible;
                                _txtMessage.Text = _activity?.GetString(Resource.String.cant_load);
                            });
                        }
                        else
                        {
                            // Adapter is created off the UI thread here because of
                            // ConfigureAwait(false) above, and set on the UI thread.
                            _vAdapter = new VideosAdapter(_activity, VideoList?.feed.entry);

                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                _mRecyclerView?.SetAdapter(_vAdapter);
                                GetJson.UIupdater(_mShimmerText, Gone, _mRecyclerView, Visible, _cardMessage, Gone);
                            });

                            try
                            {
                                // The cached feed is written back through AddToCache with the
                                // value 15. Failures are ignored because the list is already on
                                // screen.
                                await Function.AddToCache($"{cacheKey}", VideoList, 15);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (isNextPage == 0)
                {
#pragma warning disable CA1416
                    // Fetched off the UI thread. Exceptions thrown here fall through to the typed
                    // catch blocks at the end of the method.
                    VideoList = await GetJson.GetVideos(_activity ?? Activity).ConfigureAwait(false);
                    // isValid is true when no entry exists or the entry has expired. Example: with
                    // an entry that exists and is not expired, Exists gives true, IsExpired gives
                    // false, isValid stays false, and the cache is left untouched.
                    var isValid = !await CacheAdapter.Exists($"{cacheKey}");
                    if (!isValid)
                        isValid = await CacheAdapter.IsExpired($"{cacheKey}");

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // A non-null list with zero entries shows cant_load and stops. Any other
                        // result goes on to build a new adapter.
                        if (VideoList != null)
                            if (VideoList?.feed?.entry?.Count == 0)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    GetJson.UIupdater(_mShimmerText, Gone, _mRecyclerView, Gone, _cardMessage, Visible);
                                    _txtMessage.Visibility = Visible;
                                    _txtMessage.Text = _activity?.GetString(Resource.String.cant_load);
                                });

                                return;
                            }

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // This time the adapter is built on the UI thread, inside the posted
                            // action, and replaces any adapter set from the cache.
                            _vAdapter = new VideosAdapter(_activity ?? Activity, VideoList?.feed.entry);
                            _mRecyclerView?.SetAdapter(_vAdapter);
                            GetJson.UIupdater(_mShimmerText, Gone, _mRecyclerView, Visible, _cardMessage, Gone);
                        });

                        try
                        {
                            // Writes the feed with a ten-day lifetime, then purges expired entries
                            // from the cache.
                            if (isValid)
                            {
                                CacheAdapter.Add($"{cacheKey}", VideoList, TimeSpan.FromDays(10));
                                CacheAdapter.EmptyExpired();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
#pragma warning restore CA1416
                }
                else
                    MainThread.BeginInvokeOnMainThread(() => { _loadMore?.EndLoad(); });
            }
            catch (EOFException)
            {
            }
            catch (Java.Lang.IndexOutOfBoundsException)
            {
            }
            catch (UnknownHostException)
            {
                // A host lookup failure shows cant_load with the retry button. The EOF and index
                // errors above end silently and leave the current view as it is.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    GetJson.UIupdater(_mShimmerText, Gone, _mRecyclerView, Gone, _cardMessage, Visible);
                    _txtMessage.Text = _activity?.GetString(Resource.String.cant_load);
                    _txtButton.Visibility = Visible;
                });
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        /// <summary>
        /// Click handler for the message card's button. When offline it only shows nointernet;
        /// otherwise it runs a full reload through GetJson.RunTask, as OnCreateView does.
        /// </summary>
        private void Retry(object sender, EventArgs e)
        {
            if (Function.IsNotConnected())
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (_rootView != null)
                            Snackbar.Make(_rootView, Resource.String.nointernet, Snackbar.LengthShort).Show();
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(_activity, Resource.String.nointernet, ToastLength.Long)?.Show();
                    }
                });

                return;
            }

            GetJson.RunTask(async () => await GetVideos(0), _mShimmerText, _mRecyclerView, _cardMessage);
        }

        /// <summary>
        /// Removing the static Connectivity handler stops the event from keeping this instance
        /// alive. Cancelling the token drops Task.Run work that has not started.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            try
            {
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
                _cancelManager?.Cancel();
                _cancelManager?.Dispose();
                // The ad view is destroyed together with the fragment; OnResume and OnPause resume
                // and pause it to match.
                _mAdView?.Destroy();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Picks the column count from the screen width first and uses gridType only on narrow
        /// screens. Example: a width of 1000 gives two spans with TabletSpanSize whatever gridType
        /// is, while a width of 600 with gridType 3 gives two spans with ASpanSizeLookup.
        /// </summary>
        private static void GetLayoutManager(int gridType)
        {
            if (Function.ScreenWidth(_activity) > 1200)
            {
                _mLayoutManager = new GridLayoutManager(_activity, 3);
                _mLayoutManager.SetSpanSizeLookup(new TabletSpanSize(_activity));
            }
            else if (Function.ScreenWidth(_activity) >= 800)
            {
                _mLayoutManager = new GridLayoutManager(_activity, 2);
                _mLayoutManager.SetSpanSizeLookup(new TabletSpanSize(_activity));
            }
            else
            {
                // A gridType other than 1, 2 or 3 matches no case and leaves _mLayoutManager as it
                // was before the call.
                switch (gridType)
                {
                    case 1:
                        _mLayoutManager = new GridLayoutManager(_activity, 1);
                        break;
                    case 2:
                        _mLayoutManager = new GridLayoutManager(_activity, 2);
                        break;
                    case 3:
                        _mLayoutManager = new GridLayoutManager(_activity, 2);
                        _mLayoutManager.SetSpanSizeLookup(new ASpanSizeLookup());
                        break;
                }
            }

            // The manager is applied to the current static list view, so a change from the menu
            // takes effect at once.
            _mRecyclerView?.SetLayoutManager(_mLayoutManager);
        }

        /// <summary>
        /// Ticks the menu item that matches the saved grid type, default 1. Unknown values tick
        /// nothing.
        /// </summary>
        private static void SetChecked(IMenu menu)
        {
            try
            {
                switch (Function.Pref.GetInt(AppInfo.Name + "GridType", 1))
                {
                    case 1:
                        menu?.FindItem(Resource.Id.grid_list)?.SetChecked(true);
                        break;
                    case 2:
                        menu?.FindItem(Resource.Id.grid_style)?.SetChecked(true);
                        break;
                    case 3:
                        menu?.FindItem(Resource.Id.magazine_style)?.SetChecked(true);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads the list when connectivity changes. The handler is attached in OnCreateView and
        /// removed in OnDestroy.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The event fires on any change. Only a state with full Internet access triggers a
            // reload, so losing the network does nothing here.
            if (Connectivity.NetworkAccess is not Microsoft.Maui.Networking.NetworkAccess.Internet)
                return;

            GetJson.RunTask(async () => await GetVideos(0), _mShimmerText, _mRecyclerView, _cardMessage);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (_rootView != null)
                        Snackbar.Make(_rootView, Resource.String.is_connected, Snackbar.LengthShort).Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(_activity, Resource.String.is_connected, ToastLength.Long)?.Show();
                }
            });
        }

        public override void OnResume()
        {
            base.OnResume();
            try
            {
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

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            try
            {
                // Because the provider is tied to ViewLifecycleOwner at the Resumed state, the
                // menu shows only while the view is resumed and is removed when the view is
                // destroyed.
                RequireActivity().AddMenuProvider(new ShowMenu(), ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Nested menu provider. It uses the static _activity and the static helpers, because it
        /// holds no reference to the fragment.
        /// </summary>
        private class ShowMenu : Java.Lang.Object, IMenuProvider
        {
            public void OnCreateMenu(IMenu menu, MenuInflater inflater)
            {
                try
                {
                    menu?.Clear();
                    // The grid menu appears only below a width of 800, the same range in which
                    // GetLayoutManager honours the preference.
                    if (Function.ScreenWidth(_activity) < 800)
                    {
                        inflater?.Inflate(Resource.Menu.video_types, menu);
                        SetChecked(menu);
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Each grid item applies its layout at once, ticks itself and saves its number under
            /// the GridType preference, which OnCreateView and SetChecked read later.
            /// </summary>
            public bool OnMenuItemSelected(IMenuItem item)
            {
                switch (item?.ItemId)
                {
                    case Resource.Id.grid_list:
                        GetLayoutManager(1);
                        item.SetChecked(true);
                        try
                        {
                            var editor = Function.Pref?.Edit();
                            editor?.PutInt(AppInfo.Name + "GridType", 1);
                            editor?.Apply();
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    case Resource.Id.grid_style:
                        GetLayoutManager(2);
                        item.SetChecked(true);
                        try
                        {
                            var editor = Function.Pref?.Edit();
                            editor?.PutInt(AppInfo.Name + "GridType", 2);
                            editor?.Apply();
                        }
                        catch (Exception)
                        {
                        }

                        break;
                    case Resource.Id.magazine_style:
                        GetLayoutManager(3);
                        item.SetChecked(true);
                        try
                        {
                            var editor = Function.Pref?.Edit();
                            editor?.PutInt(AppInfo.Name + "GridType", 3);
                            editor?.Apply();
                        }
                        catch (Exception)
                        {
                        }

                        break;
                }

                // Returns false in every case, so the selection is reported as not handled.
                return false;
            }
        }
    }
}
