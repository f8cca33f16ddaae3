/*
 * Shows the comments of one post in a bottom sheet, taking the post id from the "PostID" argument.
 * OnCreateView binds the views, attaches an automatic load-on-demand behavior to the list and
 * starts the first page through GetJson.RunTask with GetComments(0). When the list asks for more,
 * OnLoadStarted raises the shared page number _coIndex and runs GetComments(1) in the background,
 * which appends up to ten new rows. Results reach the views only on the main thread, and a missing
 * connection or unknown host swaps the list for a message card with a retry button.
 * PostCommentsAdapter turns each Reply into a row, and OnDestroy cancels the shared token.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using DE.Hdodenhof.Circleimageview;
using Facebook.Shimmer;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.TextView;
using Wordpress.Helpers;
using Wordpress.Models;
using AndroidX.Core.Text;
using Java.Lang;
using Com.Telerik.Widget.List;
using Google.Android.Material.Snackbar;
using Microsoft.Maui.ApplicationModel;
using Exception = System.Exception;


namespace Wordpress.Fragments
{
    /// <summary>
    /// Serves as the listener of its own load-on-demand behavior, so the list calls back into
    /// OnLoadStarted and OnLoadFinished.
    /// </summary>
    public class Comments : BottomSheetDialogFragment, LoadOnDemandBehavior.ILoadOnDemandListener
    {
        /// <summary>
        /// Shared by every background task this sheet starts. OnDestroy cancels and then disposes
        /// it, and a Task.Run given its token that has not started by then is not run.
        /// </summary>
        private readonly CancellationTokenSource cancelManager = new CancellationTokenSource();
        /// <summary>
        /// Page number passed to the comments request. Starts at 1 for the first load, grows as more
        /// pages are requested and goes back by one when a page brings nothing.
        /// </summary>
        int _coIndex = 1;

        private LinearLayout _cardMessage;
        /// <summary>
        /// Replaced on each fetch, so it holds only the most recent page.
        /// </summary>
        private List<Reply> _commentsList;
        private Com.Telerik.Widget.List.LoadOnDemandBehavior _loadMore;
        private Com.Telerik.Widget.List.RadListView _mRecyclerView;
        private Com.Telerik.Widget.List.FadeItemAnimator _mfadeItemAnimator;
        private RelativeLayout _rootView;
        private ShimmerFrameLayout _shimmerText;
        private MaterialTextView _txtMessage, _txtButton;

        /// <summary>
        /// Nothing is done here when a load ends; the append path calls NotifyLoadingFinished
        /// itself.
        /// </summary>
        void LoadOnDemandBehavior.ILoadOnDemandListener.OnLoadFinished()
        {
        }

        void LoadOnDemandBehavior.ILoadOnDemandListener.OnLoadStarted()
        {
            try
            {
                // Offline, EndLoad stops the indicator and the page number stays as it is.
                // Otherwise the page is raised before the fetch starts, because GetComments reads
                // _coIndex for the request. The task is not awaited, so this returns at once.
                if (Function.IsNotConnected())
                {
                    _loadMore?.EndLoad();
                }
                else
                {
                    _coIndex++;
                    Task.Run(() => GetComments(1), cancelManager.Token).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {

                // Reports the failure on the main thread as a short snackbar over the root view,
                // and falls back to a toast if the snackbar cannot be made.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (_rootView != null)
                        {
                            Snackbar.Make(_rootView, e.Message, Snackbar.LengthShort).Show();
                        }
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(_context, e.Message, ToastLength.Long)?.Show();
                    }
                });
            }
        }

        private FragmentActivity _context;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {

            var view = inflater?.Inflate(Resource.Layout.Comments, null);
            _rootView = view?.FindViewById<RelativeLayout>(Resource.Id.rootLinear);
            _mRecyclerView = view?.FindViewById<RadListView>(Resource.Id.recyler);
            _shimmerText = view?.FindViewById<ShimmerFrameLayout>(Resource.Id.sh);
            _cardMessage = view?.FindViewById<LinearLayout>(Resource.Id.messageCard);
            _txtMessage = view?.FindViewById<MaterialTextView>(Resource.Id.tvMessage);
            _txtButton = view?.FindViewById<MaterialTextView>(Resource.Id.txtButton);
            try
            {
                // RequireActivity throws when the fragment is not attached. The catch then skips
                // the fonts and the load-more setup, but the first load below still runs.
                _context = RequireActivity();
                _txtMessage?.SetTypeface(Function.GetFont(_context, "Omar".AsMemory(), _context?.GetString(Resource.String.Lang)),
                    TypefaceStyle.Bold);
                _txtButton?.SetTypeface(Function.GetFont(_context, "Omar".AsMemory(), _context?.GetString(Resource.String.Lang)),
                    TypefaceStyle.Bold);

                _mfadeItemAnimator = new FadeItemAnimator();
                _mRecyclerView?.SetItemAnimator(_mfadeItemAnimator);
                // Automatic mode starts a load as the list is scrolled, without a load-more
                // button.
                _loadMore = new LoadOnDemandBehavior
                {
                    Mode = LoadOnDemandBehavior.LoadOnDemandMode.Automatic
                };
                _loadMore.AddListener(this);
                _mRecyclerView?.AddBehavior(_loadMore);
            }
            catch (Exception)
            {
                // ignored
            }

            if (_mRecyclerView != null)
            {
                _mRecyclerView.HasFixedSize = true;

                GetJson.RunTask(() => GetComments(0), _shimmerText, _mRecyclerView, _cardMessage);
                // The message card's retry button runs the first load again.
                if (_txtButton != null) _txtButton.Click += (_, _) => GetJson.RunTask(() => GetComments(0), _shimmerText, _mRecyclerView, _cardMessage);
            }

            return view;
        }

        /// <summary>
        /// isNextPage is 0 for the first page and any other value to append. The token check
        /// returns early once OnDestroy has cancelled.
        /// </summary>
        private async Task GetComments(int isNextPage)
        {
            try
            {
                if (cancelManager.Token.IsCancellationRequested)
                {
                    return;
                }

                // 0 marks the first load. It checks the connection, fetches, and hands the page to
                // GetJson.UpdateUi together with the shimmer, list and card.
                if (isNextPage == 0)
                {
                    // Offline on the first load: shimmer and list are hidden, and the card shows
                    // the error text and its retry button.
                    if (Function.IsNotConnected())
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            GetJson.UIupdater(_shimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Gone, _cardMessage, ViewStates.Visible);
                            _txtMessage.Text = _context?.GetString(Resource.String.lbl_error);
                            _txtButton.Visibility = ViewStates.Visible;
                        });

                        return;
                    }

                    // Asks for ten comments on page _coIndex for the post id in the arguments.
                    // When Arguments is null, a null id is passed.
                    _commentsList = await Task.Run(async () => await GetJson.GetComments(_context, Arguments?.GetString("PostID"), 10, _coIndex), cancelManager.Token).ConfigureAwait(false);

                    // With no comments, the empty-list text is set on the main thread before
                    // UpdateUi, so the card shows that text if it is shown.
                    if (_commentsList.Count == 0)
                    {
                        MainThread.BeginInvokeOnMainThread(() => _txtMessage.Text = _context?.GetString(Resource.String.lbl_EmpetyList));
                    }

                    GetJson.UpdateUi(_context, "Pc", _commentsList, _shimmerText, _mRecyclerView, _cardMessage);
                }
                else
                {
                    // Appended pages are also requested ten at a time, using the page number that
                    // OnLoadStarted has raised. A page that brings nothing (past the end, or a
                    // failed request) lowers it again, so the next scroll asks for it once more.
                    _commentsList = await Task.Run(async () => await GetJson.GetComments(_context, Arguments?.GetString("PostID"), 10, _coIndex), cancelManager.Token).ConfigureAwait(false);
                    if (_commentsList.Count == 0) _coIndex--;

                    // Appending changes the adapter, so it runs on the main thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        var cAdapter = _mRecyclerView?.GetAdapter() as PostCommentsAdapter;
                        // Comments the adapter already holds are skipped. A page fetched twice,
                        // for example after the page number was lowered and asked for again, then
                        // adds no repeated rows.
                        foreach (var item in _commentsList?.Where(p => !cAdapter.Items.Contains(p)))
                        {
                            cAdapter?.Add(item);
                        }
                        // Ends the load indicator that the load-on-demand behavior started.
                        cAdapter?.NotifyLoadingFinished();

                    });

                }
            }
            catch (IndexOutOfBoundsException)
            {

            }
            catch (Java.Net.UnknownHostException)
            {
                // An unknown host is handled like the offline case: the error card with its retry
                // button replaces shimmer and list.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    GetJson.UIupdater(_shimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Gone, _cardMessage, ViewStates.Visible);
                    _txtMessage.Text = _context?.GetString(Resource.String.lbl_error);
                    _txtButton.Visibility = ViewStates.Visible;
                });
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            try
            {
                // The catch keeps teardown going if either call throws.
                cancelManager?.Cancel();
                cancelManager?.Dispose();
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// List adapter over an untyped list whose items are cast to Reply when bound. The context is
    /// used only for Glide when no app context is set.
    /// </summary>
    public class PostCommentsAdapter : ListViewAdapter
    {
        private readonly FragmentActivity _context;

        public PostCommentsAdapter(FragmentActivity context, System.Collections.IList items) : base(items)
        {
            _context = context;
        }

        public override int ItemCount => Items?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Inflated with the parent for its layout params but not attached, as RecyclerView
            // requires.
            var view = LayoutInflater.From(parent?.Context)?.Inflate(Resource.Layout.Row_Comment, parent, false);

            return new CView(view);
        }

        public override void OnBindListViewHolder(Com.Telerik.Widget.List.ListViewHolder holder, int position)
        {
            try
            {
                var viewHolder = holder as CView;
                // The as casts give null for any other type, and the whitespace check below then
                // returns before any view is touched.
                var item = Items[position] as Reply;
                if (string.IsNullOrWhiteSpace(item?.Content?.Rendered))
                {
                    return;
                }

                // Name and text, date, and avatar each sit in their own try, so a failure in one
                // still lets the others show.
                try
                {
                    viewHolder!.MName.Text = WebUtility.HtmlDecode(item.AuthorName);

                    // Legacy mode parses the rendered HTML into styled text. ToString drops the
                    // styling, and HtmlDecode turns any entities left in the plain text into
                    // characters.
                    var content = HtmlCompat.FromHtml(item.Content.Rendered, HtmlCompat.FromHtmlModeLegacy);

                    viewHolder.MContent.Text = WebUtility.HtmlDecode(content.ToString());
                }
                catch (Exception)
                {
                    // ignored
                }

                try
                {
                    // Relative time is tried first. If that throws, the raw date is written with
                    // the invariant culture, so the text does not change with the device locale.
                    viewHolder.MDate.Text = Function.TimeAgo(item.Date).ToString();
                }
                catch (Exception)
                {
                    try
                    {
                        viewHolder.MDate.Text = item.Date.ToString(CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                try
                {
                    var image = item.AvatarUrls.Small.StartsWith("//")
                        ? item.AvatarUrls.Small.Replace("//", "https://").Replace(item.AvatarUrls.Small.Substring(item.AvatarUrls.Small.IndexOf("?") + "?".Length, item.AvatarUrls.Small.Length - (item.AvatarUrls.Small.IndexOf("?") + "?".Length)), "s=90")
                        : item.AvatarUrls.Small.Replace(item.AvatarUrls.Small.Substring(item.AvatarUrls.Small.IndexOf("?") + "?".Length, item.AvatarUrls.Small.Length - (item.AvatarUrls.Small.IndexOf("?") + "?".Length)), "s=90");
                    // The same drawable serves as the placeholder while loading and as the image
                    // on failure, and CenterCrop fills the round view.
                    var options = new RequestOptions().CenterCrop().Placeholder(Resource.Drawable.loading_shape).Error(Resource.Drawable.loading_shape);
                    // The application context is preferred, so the load is tied to the app's
                    // lifecycle rather than this activity's. The activity is used only when no app
                    // context is set.
                    Glide.With(Platform.AppContext ?? _context).Load(image).Apply(options).Into(viewHolder.MImage);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Holds the four row views, looked up once per inflated row, so binding does not search
        /// the layout again.
        /// </summary>
        private class CView : Com.Telerik.Widget.List.ListViewHolder
        {
            public CView(View view) : base(view)
            {
                MImage = view?.FindViewById<CircleImageView>(Resource.Id.imageView);
                MName = view?.FindViewById<MaterialTextView>(Resource.Id.tv_Name);
                MDate = view?.FindViewById<MaterialTextView>(Resource.Id.tv_date);
                MContent = view?.FindViewById<MaterialTextView>(Resource.Id.tv_content);
            }

            public DE.Hdodenhof.Circleimageview.CircleImageView MImage { get; }
            public MaterialTextView MName { get; }
            public MaterialTextView MDate { get; }
            public MaterialTextView MContent { get; }
        }
    }
}
