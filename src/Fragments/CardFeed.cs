using System;
using System.Threading;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Facebook.Shimmer;
using Google.Android.Material.Button;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextView;
using Com.Telerik.Widget.List;
using Wordpress.Adapters;
using Wordpress.Helpers;
using Microsoft.Maui.Networking;
using Task = System.Threading.Tasks.Task;
using Wordpress.Activities;
using AndroidX.Core.OS;
using AndroidX.Lifecycle;
using Microsoft.Maui.ApplicationModel;


namespace Wordpress.Fragments;

public class CardFeed : Fragment, LoadOnDemandBehavior.ILoadOnDemandListener, SwipeRefreshBehavior.ISwipeRefreshListener
{
    /// <summary>
    /// These fields are static, so they are shared by every CardFeed instance. The static search
    /// handler and the menu provider reach the activity and views through them, and the most
    /// recently created fragment overwrites them.
    /// </summary>
    static SearchView _mSearchView;
    static FragmentActivity _activity;
    public int PageIndex = 1;
    public LoadOnDemandBehavior LoadMore;
    static RadListView _mRecyclerView;
    SwipeRefreshBehavior _mRefresher;
    readonly CancellationTokenSource _cancelManager = new();


    private MaterialButton _reload;
    private RelativeLayout _rootView;
    private ShimmerFrameLayout _shimmerText;
    private LinearLayout _cardMessage;
    private MaterialTextView _txtMassege, _txtButton;

    // This method is called when the loading is finished.
    public void OnLoadFinished()
    {
    }

    // This method is called when the loading starts.
    public void OnLoadStarted()
    {
        try
        {
            if (Function.IsNotConnected())
            {
                // Ends the load-on-demand indicator right away when offline. Otherwise the list
                // keeps waiting for data that will never arrive.
                LoadMore?.EndLoad();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Checked inside the posted action because OnDestroy may cancel and dispose
                    // the source between posting and running. Returning here keeps PageIndex from
                    // advancing after teardown. The source's own flag is read, as its Token throws
                    // once it is disposed.
                    if (_cancelManager.IsCancellationRequested) return;

                    // The page number is incremented before the download starts, but only when the
                    // list holds posts past the earlier pages. A page that brought none (a failed
                    // download) is asked for again, not skipped.
                    if (_mRecyclerView?.GetAdapter()?.ItemCount > (PageIndex - 1) * Function.Pref.GetInt("PostLimits", 10))
                        PageIndex += 1;

                    // Runs the download off the UI thread. The token only stops a task that has
                    // not started yet. Nothing awaits the result, so failures inside DownloadFeed
                    // never reach the catch below.
                    Task.Run(() => GetJson.DownloadFeed(context: _activity, isNextPage: 1, shimmerFrameLayout: _shimmerText, recycleview: _mRecyclerView, cardMessage: _cardMessage, pageIndex: PageIndex, saveData: true), _cancelManager.Token).ConfigureAwait(false);
                });

            }
        }
        catch (Exception exception)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (_rootView != null)
                        Snackbar.Make(_rootView, exception.Message, Snackbar.LengthShort).Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(_activity, exception.Message, ToastLength.Long)?.Show();
                }
            });
        }
    }

    // This method is called when a refresh of the list view is requested.
    public void OnRefreshRequested()
    {
        if (!Function.IsNotConnected())
        {
            try
            {
                // A refresh restarts paging, so a later load-on-demand continues from page 2.
                PageIndex = 1;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (_cancelManager.IsCancellationRequested) return;

                    // EndRefresh runs in the continuation whether the download succeeded, faulted
                    // or was cancelled, so the pull indicator is always dismissed.
                    Task.Run(() => GetJson.DownloadFeed(Activity, 0, _shimmerText, _mRecyclerView, _cardMessage, PageIndex, true, true), _cancelManager.Token).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => _mRefresher?.EndRefresh(true))).ConfigureAwait(false);
                });

            }
            catch (Exception exception)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (_rootView != null)
                            Snackbar.Make(_rootView, exception.Message, Snackbar.LengthShort).Show();
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(Activity, exception.Message, ToastLength.Long)?.Show();
                    }
                });
            }
        }
        else
        {
            // Even when offline, the refresh must still be ended, or the spinner stays visible.
            _mRefresher?.EndRefresh(true);
        }
    }

    public static CardFeed NewInstance()
    {
        return new CardFeed { Arguments = new Bundle() };
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
            // Cached for the static members and for background work. It is set only here, so it
            // can still point to the activity of an earlier fragment if this step throws.
            _activity = RequireActivity();
        }
        catch (Exception e)
        {
            // ignored
        }
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // Inflated with a null parent, so layout parameters from the container are not applied to
        // the root.
        View view = inflater?.Inflate(Resource.Layout.fragmenycardlist, null);

        try
        {
            _rootView = view?.FindViewById<RelativeLayout>(Resource.Id.rootView);
            _mRecyclerView = view?.FindViewById<RadListView>(Resource.Id.recycler);
            _cardMessage = view?.FindViewById<LinearLayout>(Resource.Id.cardMessage);
            _txtMassege = view?.FindViewById<MaterialTextView>(Resource.Id.txtMessage);
            _txtButton = view?.FindViewById<MaterialTextView>(Resource.Id.txtBtn);
            _shimmerText = view?.FindViewById<ShimmerFrameLayout>(Resource.Id.shimmerText);
            try
            {
                _txtMassege?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), _activity?.GetString(Resource.String.lang)), TypefaceStyle.Bold);
                _txtButton?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), _activity?.GetString(Resource.String.lang)), TypefaceStyle.Bold);
            }
            catch (Exception e)
            {
                // ignored
            }

            // In Automatic mode, OnLoadStarted fires on its own when the list nears the end, with
            // no button press needed.
            LoadMore = new LoadOnDemandBehavior { Mode = LoadOnDemandBehavior.LoadOnDemandMode.Automatic };

            // Set the layout manager for the RecyclerView.
            Function.SetLayoutManager(_activity, _activity, _mRecyclerView);

            // Create a new instance of FadeItemAnimator.
            FadeItemAnimator animation = new FadeItemAnimator();

            // Add a listener to the LoadMore object.
            LoadMore.AddListener(this);

            // Add the LoadMore behavior to the RecyclerView.
            _mRecyclerView?.AddBehavior(LoadMore);

            // Set the item animator for the RecyclerView.
            _mRecyclerView?.SetItemAnimator(animation);

            // Create a new SwipeRefreshBehavior object.
            _mRefresher = new SwipeRefreshBehavior();

            // Add a listener to the SwipeRefreshBehavior.
            _mRefresher.AddListener(this);

            // Add a listener to the RecyclerView.
            _mRecyclerView?.AddOnItemTouchListener(new MovementListener());

            // Add the SwipeRefreshBehavior to the RecyclerView.
            _mRecyclerView?.AddBehavior(_mRefresher);

            if (_mRecyclerView != null)
            {
                // Tells the list that item changes do not alter its own size, so it can skip
                // re-measuring itself.
                _mRecyclerView.HasFixedSize = true;

                // Download the feed.
                GetJson.RunTask(() => GetJson.DownloadFeed(_activity, 0, _shimmerText, _mRecyclerView, _cardMessage, PageIndex, true, true, "date", null, null, null, null, true), _shimmerText, _mRecyclerView, _cardMessage);
            }

            // Unsubscribed in OnDestroy, not OnDestroyView. This event is static, so the fragment
            // stays referenced until then; a view made again first drops the earlier handler.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            _reload = view?.FindViewById<MaterialButton>(Resource.Id.btnReload);

            if (_reload != null)
            {
                _reload.Click += Reload_Click;

                try
                {
                    if (_txtButton != null) _txtButton.Click += Retry;

                    // Checked once per created view. The result only shows the reload button and
                    // never reloads by itself.
                    Task.Run(() => CheckForNewPosts(), _cancelManager.Token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    //ignore
                }
            }
        }
        catch (Exception)
        {
            //ignore
        }

        return view;
    }

    // Check if there are new posts
    private async void CheckForNewPosts()
    {
        // If there is no connection, return
        if (Function.IsNotConnected()) return;

        try
        {
            // Get the ID of the latest article
            string lastArticleId = await GetJson.CheckNewPost(_activity).ConfigureAwait(false);
            var pref = Function.Pref;
            // "0" is the fallback when no article ID has been stored yet.
            var articleId = pref?.GetString("ArticleID", "0").AsMemory();

            // If the ID of the latest article is different from the ID of the last article, show the reload button
            if (!articleId.ToString().Equals("0") && !articleId.ToString().Equals(lastArticleId))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Show the reload button
                    _reload.Visibility = ViewStates.Visible;
                });
            }
        }
        catch (Exception)
        {
            //ignore
        }
    }

    // Handle clicks on the reload button.
    private void Reload_Click(object sender, EventArgs e)
    {
        if (Function.IsNotConnected()) return;

        PageIndex = 1;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (_cancelManager.IsCancellationRequested) return;

            // Hiding the button before the download means a second tap cannot start a parallel
            // reload.
            _reload.Visibility = ViewStates.Gone;
            Task.Run(() => GetJson.DownloadFeed(Activity, 0, _shimmerText, _mRecyclerView, _cardMessage, PageIndex, true, true), _cancelManager.Token).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => _mRefresher?.EndRefresh(true))).ConfigureAwait(false);
        });
    }

    // Handle the event of Connectivity change
    private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        var apiUrl = GetString(Resource.String.api_url).AsMemory();

        // The snackbar and reload are skipped when there is no internet access, or when the cache
        // entry keyed by the api_url string has not expired.
        bool shouldReload = Connectivity.NetworkAccess == NetworkAccess.Internet;

        if (shouldReload)
        {
            shouldReload = await CacheAdapter.IsExpired(apiUrl.ToString());
        }

        if (shouldReload)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (_rootView != null)
                        Snackbar.Make(_rootView, Resource.String.no_connection, Snackbar.LengthShort).Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(Activity, Resource.String.no_connection, ToastLength.Long)?.Show();
                }
            });
            // Reloads from page 1, as a pull does, since the download replaces the list.
            PageIndex = 1;
            GetJson.RunTask(() => GetJson.DownloadFeed(Activity, 0, _shimmerText, _mRecyclerView, _cardMessage, PageIndex, true), _shimmerText, _mRecyclerView, _cardMessage);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        try
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            // Cancelling before Dispose stops queued tasks from starting. Any later access to the
            // token of the disposed source throws.
            _cancelManager?.Cancel();
            _cancelManager?.Dispose();

            // Removes the static handler so a later search does not run against a stale activity.
            if (_mSearchView != null) _mSearchView.QueryTextSubmit -= MSearchView_QueryTextSubmit;
        }
        catch (Exception)
        {
            //ignore
        }
    }

    // Handle clicks on the retry button.
    private void Retry(object sender, EventArgs e)
    {
        if (Function.IsNotConnected())
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (_rootView != null)
                        Snackbar.Make(_rootView, Resource.String.no_data_connection, Snackbar.LengthShort).Show();
                }
                catch (Exception exception)
                {
                    Toast.MakeText(Activity, Resource.String.no_data_connection, ToastLength.Long)?.Show();
                }
            });
        }
        else
        {
            GetJson.RunTask(() => GetJson.DownloadFeed(Activity, 0, _shimmerText, _mRecyclerView, _cardMessage, PageIndex, true), _shimmerText, _mRecyclerView, _cardMessage);
        }
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        if (view != null)
            base.OnViewCreated(view, savedInstanceState);

        try
        {
            // Tied to the view lifecycle, the provider only builds the menu while this page is the
            // resumed one, so the favourites page's provider does not replace it.
            RequireActivity().AddMenuProvider(new ShowMenu(), ViewLifecycleOwner, Lifecycle.State.Resumed);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private class ShowMenu : Java.Lang.Object, IMenuProvider
    {
        public void OnCreateMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                // Clearing first keeps the search item from appearing twice when several providers
                // inflate into the same menu.
                menu?.Clear();

                inflater?.Inflate(Resource.Menu.searchmenu, menu);

            }
            catch (Exception exception)
            {
                //ignore
            }

        }


        public bool OnMenuItemSelected(IMenuItem item)
        {
            try
            {
                if (item?.ItemId == Resource.Id.action_search)
                {
                    // Subscribes on every selection of the search item, dropping the earlier
                    // handler first, so a submit opens one profile.
                    _mSearchView = item.ActionView as SearchView;

                    if (_mSearchView != null) _mSearchView.QueryTextSubmit -= MSearchView_QueryTextSubmit;
                    if (_mSearchView != null) _mSearchView.QueryTextSubmit += MSearchView_QueryTextSubmit;

                    item.SetOnActionExpandListener(new SearchViewListener(_activity));
                }
            }
            catch (Exception e)
            {
                //ignore
            }


            // Returning false leaves the item unconsumed, so the activity and other providers
            // still see the selection.
            return false;
        }
    }

    private static void MSearchView_QueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
    {
        _mSearchView?.ClearFocus();

        try
        {
            DetailProfile fr = new DetailProfile();
            var bundle = new Bundle();

            var transaction = _activity?.SupportFragmentManager.BeginTransaction();

            // The query text is used as both the profile ID and the profile name. "Search" is
            // passed as the adapter hint.
            bundle.PutString("ProfileID", e.Query);
            bundle.PutString("ProfileName", e.Query);
            bundle.PutString("ProfileAdapter", "Search");

            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    fr.Arguments = bundle;
                    // Uses Add, not Replace, so the feed stays alive underneath. The back-stack
                    // entry lets the collapse listener below pop it.
                    transaction?.Add(Resource.Id.root, fr, "DetailProfileTag");
                    transaction?.AddToBackStack(null);
                    transaction?.Commit();
                });
            }
            catch (Exception exception) { }
        }
        catch (Exception exception)
        {
            MainThread.BeginInvokeOnMainThread(() => Toast.MakeText(_activity, exception.Message, ToastLength.Long)?.Show());
        }
    }
}

public class MovementListener : Java.Lang.Object, RecyclerView.IOnItemTouchListener
{
    /// <summary>
    /// No event is intercepted, so taps still reach the items and the list's own scrolling handles
    /// a drag. On a Move the parent is asked not to intercept it while the list can scroll sideways.
    /// </summary>
    public bool OnInterceptTouchEvent(RecyclerView recyclerView, MotionEvent @event)
    {
        // Check if the recyclerView can scroll in any direction
        if (recyclerView.CanScrollHorizontally(-1) || recyclerView.CanScrollHorizontally(1))
        {
            // Check if the event is a move event
            if (@event.Action == MotionEventActions.Move)
            {
                // Request that the parent not intercept the touch event
                recyclerView.Parent?.RequestDisallowInterceptTouchEvent(true);

                // Return false so the list itself still handles the move
                return false;
            }
        }

        // Check if the event is a move event
        if (@event.Action == MotionEventActions.Move)
        {
            // Allow the parent to intercept the touch event
            recyclerView.Parent?.RequestDisallowInterceptTouchEvent(false);
        }

        // Return false to indicate that the touch event was not consumed
        return false;
    }

    public void OnRequestDisallowInterceptTouchEvent(bool disallow) { }

    public void OnTouchEvent(RecyclerView recyclerView, MotionEvent @event) { }
}
public class SearchViewListener : Java.Lang.Object, IMenuItemOnActionExpandListener
{
    private readonly FragmentActivity _context;

    public SearchViewListener(FragmentActivity pContext)
    {
        _context = pContext;
    }

    public bool OnMenuItemActionCollapse(IMenuItem item)
    {
        // Collapsing the search pops the top back-stack entry, which closes the profile opened by
        // a submit; with no profile open, nothing is popped.
        if (_context?.SupportFragmentManager.FindFragmentByTag("DetailProfileTag")?.IsAdded == true)
            _context.SupportFragmentManager.PopBackStack();
        // Returning true allows the collapse to happen.
        return true;
    }

    public bool OnMenuItemActionExpand(IMenuItem item)
    {
        // Returning true allows the expand to happen.
        return true;
    }
}
