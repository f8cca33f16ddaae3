/*
 * Bottom sheet that lists the replies to one comment, whose id arrives in Arguments as "ParentID".
 * OnCreateView finds the views, attaches an automatic load-on-demand behaviour and starts the
 * first page through GetJson.RunTask. GetSubComments fetches a page with
 * GetJson.GetVideoSubComments. The first page builds a new adapter or shows an empty or offline
 * message; later pages append replies the adapter lacks. OnLoadStarted requests the next page only
 * when GetJson.SNextPage holds a token that differs from the last one requested.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Facebook.Shimmer;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextView;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Adapters;
using Wordpress.Helpers;
using Wordpress.Models;
using System;
using Com.Telerik.Widget.List;


namespace Wordpress.Fragments;

public class VidSubComments : BottomSheetDialogFragment, LoadOnDemandBehavior.ILoadOnDemandListener
{
    /// <summary>
    /// Its token is passed to Task.Run for next-page fetches; cancelling it before such a task
    /// starts keeps that fetch from running.
    /// </summary>
    private readonly CancellationTokenSource cancelManager = new();

    /// <summary>
    /// Static, so it is shared by all instances of this sheet; it is reassigned on every first page
    /// and every appended page.
    /// </summary>
    private static VidSubCommentsAdapter _sAdapter;
    private LinearLayout _errorMessage;

    private LoadOnDemandBehavior _loadMore;
    private List<TopLevelComment> _sList { get; set; } = new();
    private FadeItemAnimator _mfadeItemAnimator;
    private RadListView _mRecyclerView;
    private ShimmerFrameLayout _mShimmerText;
    private RelativeLayout _rootView;
    /// <summary>
    /// Last page token requested; it starts null, so the first non-empty token always counts as
    /// new.
    /// </summary>
    private ReadOnlyMemory<char>? _sPastPage;
    
    private MaterialTextView _txtMessage, _txtButton;

    public void OnLoadStarted()
    {
        try
        {
            // Offline, the load ends at once so the list leaves its loading state without a
            // request.
            if (Function.IsNotConnected())
            {
                _loadMore.EndLoad();
            }
            else
            {
                // For example, if SNextPage still equals the token already requested, the else
                // branch ends the load instead of asking for the same page twice.
                if (!string.IsNullOrEmpty(GetJson.SNextPage.ToString()) &&
                    !GetJson.SNextPage.ToString().Equals(_sPastPage.ToString()))
                {
                    _sPastPage = GetJson.SNextPage;

                    // The page is fetched off the UI thread with isNextPage set to 1, so the
                    // results are appended to the current adapter rather than replacing it.
                    // A fetch that fails ends the load, so the list does not stay in the loading state.
                    Task.Run(async () => await GetSubComments(1, _sPastPage.ToString()), cancelManager.Token)
                        .ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => _loadMore.EndLoad()),
                            TaskContinuationOptions.OnlyOnFaulted)
                        .ConfigureAwait(false);

                    // Clearing the shared token means that, until SNextPage is set again, later
                    // load requests end at once.
                    GetJson.SNextPage = null;
                }
                else
                {
                    _loadMore.EndLoad();
                }
            }
        }
        catch (Exception e)
        {
             // The load ends before the message is shown, so the list does not stay in the loading
             // state.
             _loadMore.EndLoad();
            
            MainThread.BeginInvokeOnMainThread(() =>
            {
                
                try
                {
                    // If the Snackbar cannot be made on the root view, the same message falls back
                    // to a toast.
                    Snackbar.Make(_rootView, e.Message, Snackbar.LengthShort)?.Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(Activity, e.Message, ToastLength.Long)?.Show();
                }
                    
            });
                        
                        
        }
    }

    public void OnLoadFinished()
    {
    }


    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // With a null root, no parent layout parameters are applied to the inflated view.
        View view = inflater?.Inflate(Resource.Layout.VidCommentsSheetContent, null);
        _rootView = view?.FindViewById<RelativeLayout>(Resource.Id.rootView);
        _mRecyclerView = view?.FindViewById<RadListView>(Resource.Id.recyclerView);
        _errorMessage = view?.FindViewById<LinearLayout>(Resource.Id.error_section);
        _mShimmerText = view?.FindViewById<ShimmerFrameLayout>(Resource.Id.shimmer_title);
        _txtMessage = _rootView?.FindViewById<MaterialTextView>(Resource.Id.txt_message);
        _txtButton = _rootView?.FindViewById<MaterialTextView>(Resource.Id.txt_try_again);

        try
        {
            _txtMessage?.SetTypeface(Function.GetFont(Activity, "Omar".AsMemory(), Activity?.GetString(Resource.String.lang)), TypefaceStyle.Bold);
            _txtButton?.SetTypeface(Function.GetFont(Activity, "Omar".AsMemory(), Activity?.GetString(Resource.String.lang)), TypefaceStyle.Bold);
            _rootView?.SetBackgroundResource(Resource.Color.card_background_light);

            // Automatic mode raises OnLoadStarted by itself as the list scrolls near its end.
            _loadMore = new LoadOnDemandBehavior
                { Mode = LoadOnDemandBehavior.LoadOnDemandMode.Automatic };
            _loadMore.AddListener(this);
            _mRecyclerView?.AddBehavior(_loadMore);
            _mfadeItemAnimator = new FadeItemAnimator();
            _mRecyclerView?.SetItemAnimator(_mfadeItemAnimator);
        }
        catch (Exception)
        {
        }


        if (_mRecyclerView != null)
        {
            // Tells the RecyclerView that item changes do not change its own size.
            _mRecyclerView.HasFixedSize = true;

            // The first page is fetched with isNextPage 0, which builds a new adapter; RunTask
            // also receives the shimmer, list and error views.
            GetJson.RunTask(async () => await GetSubComments(0), _mShimmerText, _mRecyclerView, _errorMessage);
        }

        return view;
    }

    // The message card's retry button loads the first page again.
    private void Retry(object? sender, EventArgs e) =>
        GetJson.RunTask(async () => await GetSubComments(0), _mShimmerText, _mRecyclerView, _errorMessage);

    private async Task GetSubComments(int isNextPage, string pageToken = null)
    {
        // Offline is handled here only when a ParentID is present; without one the fetch goes
        // ahead.
        if (Function.IsNotConnected() && !string.IsNullOrEmpty(Arguments.GetString("ParentID")))
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                GetJson.UIupdater(_mShimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Gone, _errorMessage,
                    ViewStates.Visible);
                _txtMessage.Text = Activity?.GetString(Resource.String.no_internet);
                _txtButton.Visibility = ViewStates.Visible;


                // Each offline pass drops the handler of the one before, so a tap starts one retry.
                _txtButton.Click -= Retry;
                _txtButton.Click += Retry;
            });
            return;
        }

        _sList = null;

        if (isNextPage == 0)
        {
            // For the first page pageToken is null, so the fetch starts from the beginning.
            _sList = await GetJson.GetVideoSubComments(Activity, Arguments.GetString("ParentID"), pageToken);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // An empty first page shows the empty_result message and hides the retry button,
                // since retrying would return the same result.
                if (_sList.Count == 0)
                {
                    GetJson.UIupdater(_mShimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Gone, _errorMessage,
                        ViewStates.Visible);
                    _txtMessage.Text = Activity?.GetString(Resource.String.empty_result);
                    _txtButton.Visibility = ViewStates.Gone;
                }
                else
                {
                    // A new adapter on each first-page load replaces any rows shown before.
                    _sAdapter = new VidSubCommentsAdapter(Activity, _sList);
                    _mRecyclerView.SetAdapter(_sAdapter);
                    GetJson.UIupdater(_mShimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Visible,
                        _errorMessage, ViewStates.Gone);
                }
            });
        }
        else
        {
            _sList = await GetJson.GetVideoSubComments(Activity, Arguments.GetString("ParentID"), pageToken);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _sAdapter = (VidSubCommentsAdapter)_mRecyclerView.GetAdapter();
                // Replies already in the adapter, by the items' Equals, are skipped, so a page
                // that repeats rows does not show them twice.
                foreach (var reply in _sList.Where(v => !_sAdapter.Items.Contains(v)))
                {
                    _sAdapter.Add(reply);
                }

                // Tells the list the on-demand load is done, which clears its loading state.
                _sAdapter.NotifyLoadingFinished();
            });
        }
    }
}
