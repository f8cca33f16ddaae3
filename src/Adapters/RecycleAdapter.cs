/*
 * Binds posts held in Items to RecyclerView cards, and turns some slots into banner ads or
 * horizontal strips of categories, authors or videos. OnCreateViewHolder picks a layout and wires
 * the taps once per holder. OnBindListViewHolder goes through a background task back to the main
 * thread, where FillCards writes text and images and FillHorizontalCrads chooses, by position, an
 * ad or a strip that HrCards fills through the cached Fetch methods. Taps lead to ShowDetails,
 * ShowMore or the ShowOptions popup. The _authorImg, _authorName, _feedImg, _bigImg and _category
 * fields are shared by every row, and each bind or tap overwrites them before reading them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Ads;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Cysharp.Text;
using DE.Hdodenhof.Circleimageview;
using Facebook.Shimmer;
using Google.Android.Material.Button;
using Google.Android.Material.Card;
using Google.Android.Material.TextView;
using Java.Interop;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Activities;
using Wordpress.Fragments;
using Wordpress.Helpers;
using Wordpress.Models;
using Org.Json;
using Com.Telerik.Widget.List;
using Platform = Microsoft.Maui.ApplicationModel.Platform;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;
using Android.Webkit;
using Android.Text.Util;

namespace Wordpress.Adapters
{
    /// <summary>
    /// The adapter is built over an untyped IList, but most methods cast its entries to RootObject.
    /// A different item type makes those casts yield null or throw, and the surrounding catches
    /// absorb the result.
    /// </summary>
    public class RecycleAdapter : ListViewAdapter
    {
        /// <summary>
        /// Holds the joined category text of the row bound most recently. When a post has no terms
        /// it is left unchanged, so the row shows the previous value.
        /// </summary>
        private ReadOnlyMemory<char>? _category;

        /// <summary>
        /// Its token is passed to every background task the adapter starts, and
        /// OnBindListViewHolder returns early once cancellation is requested. Cancelling it
        /// therefore stops new binds and new strip fetches.
        /// </summary>
        private readonly CancellationTokenSource _cancelManager = new();
        /// <summary>
        /// These are nullable memory views over strings. Calling ToString on one that holds no
        /// value gives an empty string, not "null", and the image loaders and intent extras then
        /// receive that empty string.
        /// </summary>
        private ReadOnlyMemory<char>? _authorImg, _authorName, _bigImg, _feedImg;
        private readonly FragmentActivity _context;
        /// <summary>
        /// When false, FillHorizontalCrads never builds a strip, and the slots that would hold
        /// strips fall through to the default case.
        /// </summary>
        private readonly bool _showHorizontal;
        /// <summary>
        /// A second ad position, compared with the bound position after the every-eighth-slot rule
        /// has been checked.
        /// </summary>
        private readonly int _spaceBetweenAds;

        public RecycleAdapter(
            FragmentActivity context,
            IList items,
            int spaceBetweenAds,
            bool showHorizontal = true)
            : base(items)
        {
            _context = context;
            _spaceBetweenAds = spaceBetweenAds;
            _showHorizontal = showHorizontal;
        }

        /// <summary>
        /// Reports zero rows while Items is null, so the RecyclerView draws nothing instead of
        /// throwing.
        /// </summary>
        public override int ItemCount => Items?.Count ?? 0;

        /// <summary>
        /// View type 1 always uses post_card. Every other type uses post_card_big when the screen
        /// is at least 800 wide or the IBigCards preference is set, and post_card_small otherwise.
        /// Both conditions are evaluated, because they are joined with a non-short-circuit
        /// operator.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var v = viewType switch
            {
                1 => LayoutInflater.From(parent?.Context)?.Inflate(Resource.Layout.post_card, parent, false),
                _ => LayoutInflater.From(parent?.Context)?
                    .Inflate(
                        Function.ScreenWidth(_context) >= 800 | Function.Pref.GetBoolean("IBigCards", false)
                            ? Resource.Layout.post_card_big
                            : Resource.Layout.post_card_small, parent, false)
            };

            // MyPost looks up every child view once here, so later binds only read its properties.
            var vh = new MyPost(v);

            // Subscribed once per holder, so a rebind does not add a second popup per tap.
            vh.MOptions.Click += (_, _) => ShowOptions(vh.MOptions, Items[vh.AbsoluteAdapterPosition] as RootObject);

            // Only non-type-1 layouts carry the card, the more button and the strip title. Type 1
            // rows instead take the tap on the whole inflated view.
            if (viewType != 1)
            {
                var vClick = v?.FindViewById<MaterialCardView>(Resource.Id.click);
                var vTitle = v?.FindViewById<MaterialTextView>(Resource.Id.horizontalTitle);
                var m = v?.FindViewById(Resource.Id.more);

                // The more button passes the strip title's current text to ShowMore, which picks
                // the fragment by that text. The title must therefore hold one of the localized
                // labels ShowMore matches.
                if (m != null)
                    m.Click += (_, _) =>
                    {
                        if (vTitle != null)
                            ShowMore(vTitle.Text);
                    };

                // AbsoluteAdapterPosition is read when the tap happens, not when the holder is
                // created, so a recycled holder opens the post it shows now. The thumbnail is
                // passed along as the shared element of the transition.
                if (vClick != null)
                    vClick.Click += (_, _) =>
                    {
                        ShowDetails(
                            vh.AbsoluteAdapterPosition,
                            vClick.FindViewById(Resource.Id.postThumb));
                    };
            }
            else if (v != null)
            {
                // Same behaviour as the card tap above. The listener sits on the root view because
                // the type 1 layout is clicked as a whole.
                v.Click += (_, _) =>
                {
                    ShowDetails(vh.AbsoluteAdapterPosition, v.FindViewById(Resource.Id.postThumb));
                };
            }

            return vh;
        }

        /// <summary>
        /// Binding never fills the views on the calling pass. It queues work, so a row appears
        /// empty until the posted actions run. The position argument is used only for the strip and
        /// ad choice, while FillCards reads the holder's live AbsoluteAdapterPosition.
        /// </summary>
        public override void OnBindListViewHolder(ListViewHolder holder, int position)
        {
            // Type 1 rows are filled as first cards (isFirst 1), so FillCards picks the larger
            // image. They also get an author avatar.
            Action onHolderType1 = () =>
            {
                FillCards(holder, 1);
                try
                {
                    // The avatar URL keeps everything up to and including the first '?', and the
                    // query after it is replaced by "s=90". For example, "avatar?s=24&d=mm"
                    // becomes "avatar?s=90".
                    if (Items[holder.AbsoluteAdapterPosition] is RootObject p)
                        _authorImg = p.Embedded?.Author?[0].AvatarUrls?.Small?
                            .Replace(
                                p.Embedded.Author[0].AvatarUrls?.Small?.Substring(
                                    p.Embedded.Author[0].AvatarUrls.Small.IndexOf("?",
                                        StringComparison.Ordinal) + "?".Length),
                                "s=90").AsMemory();
                }
                catch (Exception)
                {
                    _authorImg = _context?.GetString(Resource.Mipmap.profile_icon).AsMemory();
                }
                finally
                {
                    try
                    {
                        // Only MyPost holders carry MAvatar. The placeholder shows while Glide
                        // loads, and the error image shows if the load fails.
                        if (holder is MyPost vh)
                        {
                            var options = new RequestOptions()
                                .CenterCrop().Placeholder(Resource.Mipmap.profile_icon)
                                .Error(Resource.Mipmap.profile_icon);
                            Glide.With(_context ?? Platform.AppContext)
                                .Load(_authorImg.ToString()).Apply(options).Into(vh.MAvatar);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            };
            // Other rows get the regular card fields and may also become an ad slot or a
            // horizontal strip, depending on their position.
            Action onHolderTypeOthers = () =>
            {
                FillCards(holder);
                FillHorizontalCrads(holder, position);
            };

            // Once the adapter's token has been cancelled, binds do nothing, and the holder keeps
            // whatever it showed before.
            if (_cancelManager.Token.IsCancellationRequested)
                return;
            // The task only chooses which action to post. Both actions run on the main thread,
            // because they touch views. The task is not awaited.
            _ = Task.Run(() =>
            {
                switch (holder?.ItemViewType)
                {
                    case 1:
                        MainThread.BeginInvokeOnMainThread(onHolderType1);
                        break;
                    default:
                        MainThread.BeginInvokeOnMainThread(onHolderTypeOthers);
                        break;
                }
            }, _cancelManager.Token).ConfigureAwait(false);
        }

        /// <summary>
        /// Computes and writes one card's title, date, author, category and thumbnail. Text and
        /// fonts go in one posted main-thread action. The thumbnail URL is computed on the calling
        /// thread, and a second posted action loads it.
        /// </summary>
        private void FillCards(RecyclerView.ViewHolder h, int isFirst = 0)
        {
            var vh = h as MyPost;
            try
            {
                // The post comes from the holder's live adapter position. If that index is
                // invalid, the exception lands in the empty outer catch and nothing is written.
                var p = Items[h.AbsoluteAdapterPosition] as RootObject;

                // Every view write in this block runs inside its own try, so a failure in one
                // field still lets the later fields be filled.
                if (vh != null)
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // Each label's typeface comes from Function.GetFont, called with a
                            // font name and a string. Title, date and author are bold, while the
                            // category uses another font at normal weight.
                            vh.MTitle?.SetTypeface(
                                Function.GetFont(_context, "AlMohanad".AsMemory(), p?.Title?.Rendered),
                                TypefaceStyle.Bold);
                            vh.MPubDate?.SetTypeface(
                                Function.GetFont(_context, "AlMohanad".AsMemory(), _context?.GetString(Resource.String.n2)),
                                TypefaceStyle.Bold);
                            vh.MAuthor?.SetTypeface(
                                Function.GetFont(_context, "AlMohanad".AsMemory(),
                                    p?.Embedded?.Author?[0].Name ?? "fr"), TypefaceStyle.Bold);
                            vh.MCategory?.SetTypeface(
                                Function.GetFont(_context, "Omar".AsMemory(), p?.Embedded?.WpTerm?[0][0].Name ?? "الحمد لله"),
                                TypefaceStyle.Normal);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
#pragma warning disable CS0618
                        // Compound drawable tints exist from API level 23 (M). Below that, the
                        // date icon keeps its default colour. The author icon is tinted only when
                        // IBigCards is set.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                        {
                            vh.MPubDate.CompoundDrawableTintList =
                                ColorStateList.ValueOf(Color.ParseColor(_context?.GetString(Resource.Color.colorAccent)));
                            if (Function.Pref.GetBoolean("IBigCards", false))
                            {
                                vh.MAuthor.CompoundDrawableTintList =
                                    ColorStateList.ValueOf(Color.ParseColor(_context?.GetString(Resource.Color.colorAccent)));
                            }
                        }

                        try
                        {
                            // The title is HTML-decoded and then stripped of tags. For example,
                            // "Tom &amp; <b>Jerry</b>" becomes "Tom & Jerry". The 30 ms regex
                            // timeout throws when it runs out, and the catch then shows "-".
                            vh.MTitle.Text = string.IsNullOrEmpty(p?.Title?.Rendered)
                                ? "-"
                                : Regex.Replace(WebUtility.HtmlDecode(p.Title?.Rendered), "<.*?>",
                                    string.Empty,
                                    RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled |
                                    RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
                        }
                        catch (Exception)
                        {
                            vh.MTitle.Text = "-";
                        }

                        try
                        {
                            // Function.TimeAgo gives a relative time. If it throws, the date falls
                            // back to the short date format of the current culture.
                            if (vh.MPubDate != null)
                                vh.MPubDate.Text = Function.TimeAgo(p.Date).ToString();
                        }
                        catch (Exception)
                        {
                            if (vh.MPubDate != null)
                                vh.MPubDate.Text = p?.Date.ToShortDateString();
                        }

                        try
                        {
                            // The author name is HTML-decoded after a fixed word in it is replaced
                            // by an Arabic label. An empty or missing name, or any failure, shows
                            // the Anonymous string instead.
                            _authorName = !string.IsNullOrEmpty(p?.Embedded?.Author?[0].Name)
                                ? WebUtility
                                    .HtmlDecode(p.Embedded?.Author?[0].Name?.Replace("Test", "المحرر "))
                                    .AsMemory()
                                : _context?.GetString(Resource.String.Anonymous)
                                    .AsMemory();
                        }
                        catch (Exception)
                        {
                            _authorName = _context?.GetString(Resource.String.Anonymous)
                                .AsMemory();
                        }
                        finally
                        {
                            // A second fixed replacement is applied to the final text. It also
                            // runs on the Anonymous fallback.
                            vh.MAuthor.Text =
                                _authorName.ToString()?.Replace("Sami", "سامي");
                        }

                        try
                        {
                            if (p?.Embedded?.WpTerm != null)
                            {
                                // Only the first term group, WpTerm[0], is used.
                                var categories = p.Embedded.WpTerm[0].Select(Category => Category.Name);

                                // Materialises the names once, so the three ZString.Join calls
                                // below do not enumerate the LINQ query again each time.
                                var enumerable = categories as string[] ?? categories.ToArray();
                                // The names are joined with "-". If the joined raw text is longer
                                // than 30 characters, the decoded text is cut to 30 and "..." is
                                // added. For example, "Sport-World" (11 characters) is shown in
                                // full, while a 40-character join shows 30 characters followed by
                                // "...".
                                _category = ZString.Join("-", enumerable).Length > 30
                                    ? (WebUtility.HtmlDecode(ZString.Join("-", enumerable)).Substring(0, 30) + "...")
                                    .AsMemory()
                                    : WebUtility.HtmlDecode(ZString.Join("-", enumerable)).AsMemory();
                            }
                        }
                        catch (Exception)
                        {
                            _category = "-".AsMemory();
                        }
                        finally
                        {
                            vh.MCategory.Text = _category.ToString();
                        }
                    });

                try
                {
                    try
                    {
                        // Small cards, meaning non-first rows without IBigCards, take Thumbnail
                        // and otherwise PhotoThumb. First cards and big cards take MediumLarge and
                        // otherwise Full. A null URL makes the lifted "?.Length > 0" test false,
                        // which selects the second option.
                        _feedImg = isFirst != 1 && !Function.Pref.GetBoolean("IBigCards", false)
                            ? p?.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.Thumbnail?.SourceUrl?.Length > 0
                                ? p.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.Thumbnail?.SourceUrl
                                    .AsMemory()
                                : p?.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.PhotoThumb?.SourceUrl
                                    .AsMemory()
                            : p?.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.MediumLarge?.SourceUrl?.Length > 0
                                ? p.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.MediumLarge?.SourceUrl
                                    .AsMemory()
                                : p?.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.Full?.SourceUrl
                                    .AsMemory();
                    }
                    catch (Exception)
                    {
                        // If the size chain throws, the first fallback is the Full size. The
                        // second is the media item's own SourceUrl when it is not empty, and
                        // otherwise the string returned by GetString for ic_launcher.
                        try
                        {
                            _feedImg = p.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.Full?.SourceUrl
                                .AsMemory();
                        }
                        catch (Exception)
                        {
                            _feedImg = p?.Embedded?.WpFeaturedmedia?[0].SourceUrl?.Length > 0
                                ? p.Embedded.WpFeaturedmedia[0].SourceUrl.AsMemory()
                                : _context?.GetString(Resource.Drawable.ic_launcher)
                                    .AsMemory();
                        }
                    }
                }
                finally
                {
                    try
                    {
                        // The load is posted after the text action, so it runs after that action
                        // on the main thread. It reads _feedImg only when it runs, so it uses
                        // whatever value the field holds then.
                        if (vh != null)
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                var options = new RequestOptions()
                                    .CenterCrop().Placeholder(Resource.Mipmap.ic_launcher_round)
                                    .Error(Resource.Mipmap.ic_launcher);

                                Glide.With(_context ?? Platform.AppContext)
                                    .Load(_feedImg.ToString()).Apply(options)
                                    .Into(vh.MThumbnail);
                            });
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills one horizontal strip from a list task. The shimmer shows while the list loads, and
        /// the adapter, layout and title are installed on success. The whole strip section
        /// (HLinear) is hidden when the device is offline, the list is empty or anything throws. It
        /// is async void, so callers cannot await it, and every error ends in the catch below.
        /// </summary>
        private async void HrCards<T>(
            IDisposable holder,
            Task<List<T>> hrList,
            string adapterType,
            string title,
            ViewStates button)
        {
            try
            {
                var hrHolder = holder as MyPost;

                if (hrHolder == null)
                    return;

                // The shimmer starts only while the inner list is not yet visible, so a strip that
                // has already loaded does not flash on rebind.
                if (hrHolder.HRecycle.Visibility != ViewStates.Visible)
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        hrHolder.ShimmerTwo.Visibility = ViewStates.Visible;
                        hrHolder.ShimmerTwo.StartShimmer();
                    });
                // The list task is awaited only when the device is connected. When offline, the
                // strip is hidden without waiting, although the fetch task may already be running.
                if (!Function.IsNotConnected())
                {
                    // Task.Run with a function that returns a Task unwraps it, so this line awaits
                    // the fetch itself and gets the List<T>.
                    var mylist = await Task.Run(() => hrList).ConfigureAwait(false);
                    // A null list, such as FetchVideos returns on failure, is treated the same way
                    // as an empty one.
                    if (mylist != null && mylist.Count != 0)
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            hrHolder.ShimmerTwo?.StopShimmer();

                            hrHolder.ShimmerTwo.Visibility = ViewStates.Gone;

                            // The type codes are "C" for categories, "U" for authors and "V" for
                            // videos. Any other code falls back to a category adapter.
                            ListViewAdapter adapter = adapterType switch
                            {
                                "C" => new CategoryAdapter(_context, mylist, -1),
                                "U" => new UsersAdapter(_context, mylist, -1),
                                "V" => new VideosAdapter(_context, mylist),
                                _ => new CategoryAdapter(_context, mylist, -1)
                            };

                            // Videos use a two-column vertically laid-out grid. The other lists
                            // use a single-row horizontal grid, so they scroll sideways.
                            var sLm = adapterType == "V"
                                ? new GridLayoutManager(_context ?? Platform.AppContext, 2)
                                    : new GridLayoutManager(_context ?? Platform.AppContext, 1, LinearLayoutManager.Horizontal, false);

                            // Videos get a custom span lookup sized by the item count. Sideways
                            // strips get InterceptTouch so horizontal drags stay inside the inner
                            // list.
                            if (adapterType == "V")
                                sLm.SetSpanSizeLookup(new XSpanSizeLookup(mylist.Count));
                            else
                                hrHolder.HRecycle.AddOnItemTouchListener(new InterceptTouch());

                            hrHolder.HRecycle.SetAdapter(adapter);

                            try
                            {
                                // Typeface failures are ignored, and the strip still shows with
                                // the default font.
                                hrHolder.HTitle?.SetTypeface(
                                    Function.GetFont(
                                        _context,
                                        "Omar".AsMemory(),
                                        _context?.GetString(Resource.String.n4)),
                                    TypefaceStyle.Bold);
                                hrHolder.HButton?.SetTypeface(
                                    Function.GetFont(
                                        _context,
                                        "Omar".AsMemory(),
                                        _context?.GetString(Resource.String.n0)),
                                    TypefaceStyle.Bold);
                            }
                            catch (Exception)
                            {
                                //ignore
                            }

                            hrHolder.HTitle.Text = title;
                            // The caller chooses whether the "more" button shows. Every call in
                            // this file passes Visible.
                            hrHolder.HButton.Visibility = button;
                            hrHolder.HTitle.Visibility = ViewStates.Visible;
                            hrHolder.HRecycle.Visibility = ViewStates.Visible;

                            hrHolder.HRecycle.SetLayoutManager(sLm);
                            // HasFixedSize tells the inner RecyclerView that adapter changes do
                            // not alter its own size, so it can skip a relayout.
                            hrHolder.HRecycle.HasFixedSize = true;
                        });
                    else
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // An empty or null result hides the whole strip section, not just the
                            // shimmer, so the row keeps only its post card.
                            hrHolder.ShimmerTwo?.StopShimmer();

                            hrHolder.HLinear.Visibility = ViewStates.Gone;
                        });
                }
                else
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // When offline, the strip section is hidden at once.
                        hrHolder.ShimmerTwo?.StopShimmer();

                        hrHolder.HLinear.Visibility = ViewStates.Gone;
                    });
            }
            catch (Exception)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // The holder is cast again here, because the variable from the try block is
                    // not in scope inside the catch.
                    if (holder is not MyPost hrHolder) return;

                    hrHolder.ShimmerTwo?.StopShimmer();

                    hrHolder.HLinear.Visibility = ViewStates.Gone;
                });
            }
        }

        /// <summary>
        /// Chooses what a non-type-1 row shows below its post: a banner ad, a horizontal strip, or
        /// neither. Cases are tested top to bottom, so the every-eighth rule wins over the others.
        /// Position 8 always shows an ad, even if _spaceBetweenAds is also 8.
        /// </summary>
        private async void FillHorizontalCrads(IDisposable holder, int position)
        {
            var hholder = holder as MyPost;
            switch (position)
            {
                // Matches 0, 8, 16 and so on. Position 0 is always view type 1, so this method
                // never runs for it. In practice the ads appear at 8, 16 and later multiples of 8.
                case var n when n % 8 == 0:
                    Function.AddBannerAd(hholder?.MAdView);
                    if (hholder != null)
                    {
                        hholder.MAdCard.Visibility = ViewStates.Visible;
                        hholder.HLinear.Visibility = ViewStates.Gone;
                    }

                    break;
                // The extra ad position from the constructor. It never matches a multiple of 8,
                // because the case above catches those first.
                case var _ when position == _spaceBetweenAds:
                    if (hholder != null)
                    {
                        Function.AddBannerAd(hholder.MAdView);
                        hholder.MAdCard.Visibility = ViewStates.Visible;
                        hholder.HLinear.Visibility = ViewStates.Gone;
                    }

                    break;
                // Categories strip on narrow screens. At 800 or wider, position 1 is view type 1
                // (see GetItemViewType), so this path is not reached and the else branch is there
                // only for consistency.
                case 1:
                    if (Function.ScreenWidth(_context) < 800 && _showHorizontal)
                    {
                        if (hholder != null)
                        {
                            hholder.HLinear.Visibility = ViewStates.Visible;
                            hholder.MAdCard.Visibility = ViewStates.Gone;
                        }

                        try
                        {
                            // The fetch task starts as soon as this argument is built, and HrCards
                            // awaits it later. Both are launched from a posted action through
                            // Task.Run, so no part of it blocks the bind.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                _ = Task.Run(() =>
                                {
                                    HrCards(holder,
                                        Task.Run(FetchCategories, _cancelManager.Token),
                                        "C",
                                        _context?.GetString(Resource.String.n4),
                                        ViewStates.Visible);
                                }, _cancelManager.Token).ConfigureAwait(false);
                            });
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                    else
                        goto default;

                    break;
                // Videos strip, shown only after the date in Function.ShowVidsDate. Its title and
                // button are hidden and the shimmer starts until HrCards reveals them. Unlike the
                // other cases, the ad card is hidden only inside the posted action.
                case 11:
                    if (_showHorizontal)
                    {
                        if (DateTime.Now.Date > Function.ShowVidsDate)
                        {
                            if (hholder != null)
                            {
                                if (hholder.HRecycle.Visibility != ViewStates.Visible)
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        hholder.HButton.Visibility = ViewStates.Gone;
                                        hholder.HTitle.Visibility = ViewStates.Gone;
                                        hholder.HLinear.Visibility = ViewStates.Visible;
                                        hholder.MAdCard.Visibility = ViewStates.Gone;


                                        hholder.ShimmerTwo.Visibility = ViewStates.Visible;
                                        hholder.ShimmerTwo.StartShimmer();
                                    });
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    _ = Task.Run(() =>
                                    {
                                        HrCards(holder,
                                            Task.Run(FetchVideos, _cancelManager.Token),
                                            "V",
                                            _context?.GetString(Resource.String.n7),
                                            ViewStates.Visible);
                                    }, _cancelManager.Token).ConfigureAwait(false);
                                });
                            }
                        }
                        else
                            goto default;
                    }
                    else
                        goto default;

                    break;
                case 21:
                    // Authors strip, shown only on narrow screens when Function.ShowUsers is set.
                    if (Function.ScreenWidth(_context) < 800 && _showHorizontal && Function.ShowUsers)
                    {
                        if (hholder != null)
                        {
                            hholder.HLinear.Visibility = ViewStates.Visible;

                            hholder.MAdCard.Visibility = ViewStates.Gone;

                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                _ = Task.Run(() =>
                                {
                                    HrCards(holder,
                                        Task.Run(FetchUsers, _cancelManager.Token),
                                        "U",
                                        _context?.GetString(Resource.String.n6),
                                        ViewStates.Visible);
                                }, _cancelManager.Token).ConfigureAwait(false);
                            });
                        }
                    }
                    else
                        goto default;

                    break;
                case 2:
                    // Categories strip for screens 800 wide and up, where position 1 is taken by a
                    // first-card row. At widths above 1200, position 2 is view type 1 as well, so
                    // this runs only for widths from 800 to 1200.
                    if (Function.ScreenWidth(_context) >= 800 && _showHorizontal)
                    {
                        if (hholder != null)
                        {
                            hholder.HLinear.Visibility = ViewStates.Visible;

                            hholder.MAdCard.Visibility = ViewStates.Gone;
                        }

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            _ = Task.Run(() =>
                            {
                                HrCards(holder,
                                    Task.Run(FetchCategories, _cancelManager.Token),
                                    "C",
                                    _context?.GetString(Resource.String.n4),
                                    ViewStates.Visible);
                            }, _cancelManager.Token).ConfigureAwait(false);
                        });
                    }
                    else
                        goto default;

                    break;
                case 3:
                    // The categories strip moves to position 3 on screens wider than 1200, where
                    // positions 0 to 2 are all first cards.
                    if (Function.ScreenWidth(_context) > 1200 && _showHorizontal)
                    {
                        if (hholder != null)
                        {
                            hholder.HLinear.Visibility = ViewStates.Visible;

                            hholder.MAdCard.Visibility = ViewStates.Gone;
                        }

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            _ = Task.Run(() =>
                            {
                                HrCards(holder,
                                    Task.Run(FetchCategories, _cancelManager.Token),
                                    "C",
                                    _context?.GetString(Resource.String.n4),
                                    ViewStates.Visible);
                            }, _cancelManager.Token).ConfigureAwait(false);
                        });
                    }
                    else
                        goto default;

                    break;
                // Hides both the ad and the strip, because a recycled holder could still show one
                // from a previous position.
                default:
                    if (hholder != null)
                    {
                        hholder.HLinear.Visibility = ViewStates.Gone;
                        hholder.MAdCard.Visibility = ViewStates.Gone;
                    }

                    break;
            }
        }

        /// <summary>
        /// Position 0 is always a first card (type 1). Position 1 is one at widths of 800 or more,
        /// and position 2 only above 1200; everything else is type 2. For example, at width 1000
        /// positions 0 and 1 are type 1, and at width 1300 positions 0, 1 and 2 are.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return position switch
            {
                0 => 1,
                1 when Function.ScreenWidth(_context) > 1200 => 1,
                1 when Function.ScreenWidth(_context) >= 800 => 1,
                2 when Function.ScreenWidth(_context) > 1200 => 1,

                _ => 2,
            };
        }

        /// <summary>
        /// Opens the tapped post. With ISwipeRight set, it opens the swipeable slider over the
        /// whole list. Otherwise, or if the slider fails to start, it opens the single-post
        /// RssDetails page with every field passed as a string extra.
        /// </summary>
        private void ShowDetails(int position, View transImage)
        {
            if (Function.Pref.GetBoolean("ISwipeRight", false))
            {
                try
                {
                    var i = new Intent(_context ?? Platform.AppContext, typeof(NewsSlider));
                    // The position is sent as a string under the key "ActiclePosition". Whatever
                    // reads it must use the same key and parse it back. It is a position in this
                    // row's list, which the slider pages over.
                    i.PutExtra("ActiclePosition", position.ToString());
                    // The slider reads the posts from this static property, so the list must be
                    // assigned before StartActivity. The Cast throws if Items holds anything other
                    // than RootObject, and the catch then falls through to the details page.
                    NewsSlider.Posts = Items.Cast<RootObject>().ToList();
                    _context?.StartActivity(i);
                    return;
                }
                catch (Exception)
                {
                    // falls back to the details page
                }
            }

            try
            {
                // The details page also uses the position passed in. A holder that is no longer
                // attached passes -1, and the resulting exception ends in the toast at the bottom.
                var p = Items[position] as RootObject;

                var intent = new Intent(_context, typeof(RssDetails));

                try
                {
                    // The title gets the same decode and tag-stripping as the card. If the regex
                    // times out, the raw rendered HTML is sent instead.
                    intent.PutExtra("Title",
                        Regex.Replace(WebUtility.HtmlDecode(p?.Title?.Rendered), "<.*?>", string.Empty,
                            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled |
                            RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30)));
                }
                catch (Exception)
                {
                    try
                    {
                        intent.PutExtra("Title", p?.Title?.Rendered);
                    }
                    catch (Exception)
                    {
                        intent.PutExtra("Title", _context?.GetString(Resource.String.NoInternetException));
                    }
                }

                try
                {
                    intent.PutExtra("Description", p?.Content?.Rendered);
                }
                catch (Exception)
                {
                    intent.PutExtra("Description", _context?.GetString(Resource.String.NoInternetException));
                }

                try
                {
                    // The first choice uses the "dd MMM yyyy" pattern with the current culture's
                    // month names. The next two fallbacks use the culture's short date and then
                    // the invariant culture.
                    intent.PutExtra("PubDate", p?.Date.ToString("dd MMM yyyy"));
                }
                catch (Exception)
                {
                    try
                    {
                        intent.PutExtra("PubDate", p?.Date.ToShortDateString());
                    }
                    catch (Exception)
                    {
                        try
                        {
                            intent.PutExtra("PubDate", p?.Date.ToString(CultureInfo.InvariantCulture));
                        }
                        catch (Exception)
                        {
                            intent.PutExtra("PubDate", "-");
                        }
                    }
                }
                try
                {
                    intent.PutExtra("PostId", Convert.ToString(p?.Id.ToString()));
                }
                catch (Exception)
                {
                    intent.PutExtra("PostId", "0");
                }

                try
                {
                    // Category and CategoryId are set in one try. If either throws, both are reset
                    // to "-", so the page can receive "-" as the id rather than "0".
                    intent.PutExtra(
                        "Category",
                        string.IsNullOrWhiteSpace(p?.Embedded?.WpTerm?[0][0].Name)
                        ? "-"
                        : p.Embedded?.WpTerm?[0][0].Name);
                    intent.PutExtra(
                        "CategoryId",
                        string.IsNullOrEmpty(p?.Categories[0].ToString())
                        ? "0"
                        : p.Categories[0].ToString());
                }
                catch (Exception)
                {
                    intent.PutExtra("Category", "-");
                    intent.PutExtra("CategoryId", "-");
                }

                try
                {
                    // Unlike the card text, the name sent here is neither HTML-decoded nor
                    // rewritten.
                    _authorName = !string.IsNullOrEmpty(p?.Embedded?.Author?[0].Name)
                        ? p.Embedded.Author[0].Name.AsMemory()
                        : _context?.GetString(Resource.String.Anonymous)
                            .AsMemory();
                }
                catch (Exception)
                {
                    _authorName = _context?.GetString(Resource.String.Anonymous)
                        .AsMemory();
                }
                finally
                {
                    intent.PutExtra("Author", _authorName.ToString());
                }

                try
                {
                    // The avatar URL is sent as is, without the "s=90" rewrite the first-card bind
                    // applies.
                    if (p != null)
                        _authorImg = p.Embedded?.Author?[0].AvatarUrls?.Small.AsMemory();
                }
                catch (Exception)
                {
                    _authorImg = _context?.GetString(Resource.Mipmap.profile_icon).AsMemory();
                }
                finally
                {
                    intent.PutExtra("AuthorImage", _authorImg.ToString());
                }

                try
                {
                    // The large image prefers MediumLarge and then Full. If that chain throws, it
                    // tries Medium, then the media item's own SourceUrl, and finally the string
                    // returned for ic_launcher_round.
                    if (p != null)
                        _bigImg = p.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.MediumLarge?.SourceUrl?.Length > 0
                            ? p.Embedded?.WpFeaturedmedia[0].MediaDetails?.Sizes?.MediumLarge?.SourceUrl.AsMemory()
                            : p.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.Full?.SourceUrl.AsMemory();
                }
                catch (Exception)
                {
                    try
                    {
                        if (p != null)
                            _bigImg = p.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.Medium?.SourceUrl?.Length > 0
                                ? p.Embedded?.WpFeaturedmedia[0].MediaDetails?.Sizes?.Medium?.SourceUrl.AsMemory()
                                : p.Embedded?.WpFeaturedmedia?[0].SourceUrl.AsMemory();
                    }
                    catch (Exception)
                    {
                        _bigImg = Platform.AppContext
                            .GetString(Resource.Mipmap.ic_launcher_round)
                            .AsMemory();
                    }
                }
                finally
                {
                    intent.PutExtra("ImageFeed", _bigImg.ToString());
                }
                try
                {
                    // "PicImage" is the shared-element name, and the opened page must use the same
                    // transition name on its image. If the transition cannot be built, the
                    // activity starts without animation.
                    var options = ActivityOptionsCompat.MakeSceneTransitionAnimation(
                        _context,
                        transImage, "PicImage");
                    _context?.StartActivity(intent, options.ToBundle());
                }
                catch (Exception)
                {
                    _context?.StartActivity(intent);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the intent is shown to the user as the exception
                // message.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Toast.MakeText(_context ?? Platform.AppContext, ex.Message, ToastLength.Long)?.Show();
                });
            }
        }


        /// <summary>
        /// Picks the full-list fragment from the strip title, which may be in Arabic, English or
        /// French, and sets the activity title to match. The fragment is added on top of HomeFrame
        /// and pushed to the back stack, so Back returns to the list.
        /// </summary>
        private void ShowMore(string txt)
        {
            AndroidX.Fragment.App.Fragment fr = null;
            switch (txt)
            {
                case "صوت وصورة":
                case "Videos":
                case "الفيديوهات":
                case "Vidéos":
                    fr = new Videos();
                    // The title is set on the calling thread before the transaction is posted.
                    _context.Title = _context?.GetString(Resource.String.n7);
                    break;
                case "التصنيفات":
                case "Categories":
                case "Catégories":
                    fr = new Categories();
                    _context.Title = _context?.GetString(Resource.String.n4);
                    break;
                case "الكتاب":
                case "Authors":
                case "Auteurs":
                    fr = new Users();
                    _context.Title = _context?.GetString(Resource.String.n6);
                    break;
            }

            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // If the text matched no label, fr is still null when the transaction is
                    // built.
                    _context?.SupportFragmentManager?.BeginTransaction()
                        ?.Add(Resource.Id.HomeFrame, fr)
                        ?.AddToBackStack(null)
                        ?.Commit();
                });
            }
            catch (Exception ex)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Toast.MakeText(_context ?? Platform.AppContext, ex.Message, ToastLength.Long)?.Show();
                });
            }
        }


        /// <summary>
        /// Shows the per-post popup with the bookmark toggle, share and read-aloud. Whether the
        /// post is bookmarked is checked once in the database before the menu opens, and that value
        /// decides what the bookmark item does and how it looks.
        /// </summary>
        private async void ShowOptions(View v, RootObject p)
        {
            try
            {
                if (v != null)
                {
                    // c is the count returned for this post id. A value above zero means it is
                    // bookmarked. The value is captured by the menu handler and is not rechecked
                    // when the item is tapped.
                    var c = await Database.CheckExist(p?.Id.ToString()).ConfigureAwait(false);

                    var popup = new PopupMenu(_context ?? Platform.AppContext, v);
                    await Task.Run(() =>
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            popup.Inflate(Resource.Menu.bookmarksp);
                            try
                            {
                                // PopupMenu hides item icons by default. Reflection reaches its
                                // private mPopup helper and calls setForceShowIcon(true). If that
                                // fails, a toast shows the error and the menu opens without icons.
                                var fieldPopup = popup.Class.GetDeclaredField("mPopup");
                                fieldPopup.Accessible = true;
                                var mPopup = fieldPopup.Get(popup);
                                mPopup?.Class.GetDeclaredMethod("setForceShowIcon", Java.Lang.Boolean.Type)
                                    ?.Invoke(mPopup, true);
                            }
                            catch (Exception e)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    Toast.MakeText(_context ?? Platform.AppContext, e.Message, ToastLength.Long)
                                        ?.Show();
                                });
                            }

                            try
                            {
                                // The handler is attached to this popup instance only. Each branch
                                // dismisses the popup in its finally block, whatever the outcome.
                                popup.MenuItemClick += async (_, args) =>
                                {
                                    try
                                    {
                                        switch (args?.Item?.ItemId)
                                        {
                                            case Resource.Id.unmark:
                                                try
                                                {
                                                    try
                                                    {
                                                        // This is a toggle. A bookmarked post is deleted
                                                        // through the key looked up by its post id, and any
                                                        // other post is saved as a Favorites record.
                                                        // Function.BookmarkAdded records which of the two
                                                        // happened.
                                                        if (c > 0)
                                                        {
                                                            await Database.DeleteOne(
                                                                await Database.GetKeyByPostID(p?.Id.ToString()));
                                                            MainThread.BeginInvokeOnMainThread(() =>
                                                            {
                                                                Toast.MakeText(_context ?? Platform.AppContext,
                                                                        Resource.String.n12, ToastLength.Long)
                                                                    ?.Show();
                                                            });

                                                            Function.BookmarkAdded = false;
                                                        }
                                                        else
                                                        {
                                                            // The saved record uses the original featured-media
                                                            // URL, not the resized card image. It also stores
                                                            // the first term's name and id, the decoded author
                                                            // name, and the avatar rewritten to "s=90" as in the
                                                            // first-card bind.
                                                            _feedImg = p?.Embedded?.WpFeaturedmedia?[0].SourceUrl
                                                                ?.AsMemory();
                                                            var category = p?.Embedded?.WpTerm?[0][0].Name?.AsMemory() ??
                                                                    "-".AsMemory();
                                                            var catId = p?.Embedded?.WpTerm?[0][0].Id.ToString().AsMemory();
                                                            _authorName = (WebUtility.HtmlDecode(p?.Embedded?.Author?[0]
                                                                .Name) ?? _context?.GetString(Resource.String.Anonymous))
                                                                .AsMemory();
                                                            try
                                                            {
                                                                _authorImg = p?.Embedded?.Author?[0].AvatarUrls?.Small
                                                                    .Replace(
                                                                        p.Embedded.Author[0].AvatarUrls.Small.Substring(
                                                                            p.Embedded.Author[0].AvatarUrls.Small
                                                                                .IndexOf(
                                                                                    "?", StringComparison.Ordinal) + "?"
                                                                                .Length),
                                                                        "s=90").AsMemory();
                                                            }
                                                            catch (Exception)
                                                            {
                                                                _authorImg = _context
                                                                    ?.GetString(Resource.Mipmap.profile_icon)
                                                                    .AsMemory();
                                                            }

                                                            Database.Favorites favorite = new()
                                                            {
                                                                Title = WebUtility.HtmlDecode(p?.Title?.Rendered),
                                                                Image = _feedImg.ToString(),
                                                                Content = p?.Content?.Rendered,
                                                                Author = _authorName.ToString(),
                                                                AuthorPic = _authorImg.ToString(),
                                                                Category = category.ToString(),
                                                                CategoryId = catId.ToString(),
                                                                PostId = p.Id.ToString(),
                                                                Published = p.Date
                                                            };
                                                            await Database.AddFavorite(favorite);
                                                            MainThread.BeginInvokeOnMainThread(() =>
                                                            {
                                                                Toast.MakeText(_context ?? Platform.AppContext,
                                                                        Resource.String.n1, ToastLength.Long)
                                                                    ?.Show();
                                                            });

                                                            Function.BookmarkAdded = true;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        try
                                                        {
                                                            _ = Task.Run(() =>
                                                            {
                                                                // Failures while saving or deleting are not shown to
                                                                // the user. The stack trace is passed to
                                                                // Function.SendEmail on a background task.
                                                                Function.SendEmail(_context,
                                                                    "أسود الأطلس + App Error",
                                                                    ex.StackTrace);
                                                            }).ConfigureAwait(false);
                                                        }
                                                        catch (Exception)
                                                        {
                                                            // ignored
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // ignored
                                                }
                                                finally
                                                {
                                                    popup.Dismiss();
                                                }

                                                break;

                                            case Resource.Id.share:
                                                try
                                                {
                                                    try
                                                    {
                                                        // The shared link is the staticDb string followed by
                                                        // "/?p=" and the post id, along with the decoded
                                                        // title.
                                                        Function.ShareAppFunction(_context ?? Platform.AppContext,
                                                            0,
                                                            _context?.GetString(Resource.String.staticDb)
                                                            + $"/?p={p?.Id}",
                                                            WebUtility.HtmlDecode(p?.Title?.Rendered));
                                                    }
                                                    catch (Exception)
                                                    {
                                                        //ignore
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    //ignored
                                                }
                                                finally
                                                {
                                                    popup.Dismiss();
                                                }

                                                break;

                                            case Resource.Id.read:
                                                try
                                                {
                                                    // Speech receives the raw rendered title and content
                                                    // under the keys "postTitle" and "postContent", and
                                                    // is shown as a dialog.
                                                    var arguments = new Bundle();
                                                    arguments.PutString("postTitle", p?.Title?.Rendered);
                                                    arguments.PutString("postContent", p?.Content?.Rendered);
                                                    var dialog = new Speech { Arguments = arguments };
                                                    dialog.Show(_context?.SupportFragmentManager, dialog.Tag);
                                                }
                                                catch (Exception)
                                                {
                                                    //ignore
                                                }
                                                finally
                                                {
                                                    popup.Dismiss();
                                                }

                                                break;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // ignored
                                    }
                                };
                            }
                            catch (Exception ex)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    Toast.MakeText(_context ?? Platform.AppContext, ex.Message, ToastLength.Long)
                                        ?.Show();
                                });
                            }

                            try
                            {
                                if (c > 0)
                                {
                                    // The bookmark entry is expected at index 1 of the inflated
                                    // menu. For a bookmarked post, its icon and title change to
                                    // show that tapping will remove it.
                                    popup.Menu.GetItem(1)?.SetIcon(Resource.Drawable.bookmarked_file);
                                    popup.Menu.GetItem(1)?.SetTitle(Resource.String.n15);
                                }
                            }
                            catch (Exception ex)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    Toast.MakeText(_context ?? Platform.AppContext, ex.Message, ToastLength.Long)
                                        ?.Show();
                                });
                            }

                            try
                            {
                                // The popup is aligned to the end edge of the anchor, which is the
                                // right side in left-to-right layouts and the left side in
                                // right-to-left ones.
                                popup.Gravity = (int)GravityFlags.End;
                                popup.Show();
                            }
                            catch (Exception ex)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    Toast.MakeText(_context ?? Platform.AppContext, ex.Message, ToastLength.Long)
                                        ?.Show();
                                });
                            }
                        });
                    }).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Appends posts on the main thread and skips any post whose id Items already holds, so
        /// loading the same page twice does not duplicate rows. Notifying after the loop redraws
        /// the list once per batch.
        /// </summary>
        public async void AddItems(List<RootObject> list)
        {
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Items is added to inside the loop, so a post repeated within the same batch
                    // is also added only once. Each check scans all of Items, so the work grows
                    // with list size times batch size.
                    for (var index = 0; index < list.Count; index++)
                        if (!Items.Cast<RootObject>().Any(p => p.Id == list[index].Id))
                            Items.Add(list[index]);

                    NotifyDataSetChanged();
                });
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the cached category list when it is present and non-empty. Otherwise it fetches
        /// page 1 with the PostLimits preference (default 10) as the count, caches the result under
        /// the staticDb path plus "/Categories" with the argument 15, and returns it.
        /// </summary>
        private async Task<List<EmbeddedWpTerm>> FetchCategories()
        {
            var cached = await CacheAdapter.Get<List<EmbeddedWpTerm>>(
                _context?.GetString(Resource.String.staticDb) + "/Categories").ConfigureAwait(false);

            // An empty cached list counts as a miss, so an empty cached result does not stop a
            // fresh fetch.
            if (cached != null)
                if (cached.Count > 0)
                    return cached;
            var categories = await GetJson.GetCategories(_context,
                1,
                Function.Pref?.GetInt("PostLimits", 10),
                null,
                null).ConfigureAwait(false);
            await Function.AddToCache<List<EmbeddedWpTerm>>(_context?.GetString(Resource.String.staticDb) + "/Categories",
                categories,
                15);
            return categories;
        }

        /// <summary>
        /// Same cache-then-network pattern as FetchCategories, under the "/Users" key. The request
        /// passes "id" and the fixed value "238" as its extra arguments.
        /// </summary>
        private async Task<List<EmbeddedAuthor>> FetchUsers()
        {
            var cached = await CacheAdapter.Get<List<EmbeddedAuthor>>(
                _context?.GetString(Resource.String.staticDb) + "/Users").ConfigureAwait(false);

            if (cached != null)
                if (cached.Count > 0)
                    return cached;
            var users = await GetJson.GetUsers(_context,
                1,
                Function.Pref?.GetInt("PostLimits", 10), "id",
                null, "238").ConfigureAwait(false);
            await Function.AddToCache<List<EmbeddedAuthor>>(_context?.GetString(Resource.String.staticDb) + "/Users",
                users,
                15);
            return users;
        }

        /// <summary>
        /// Returns at most five video entries. Any failure, whether in the cache or the download,
        /// returns null, which HrCards treats as an empty list and hides the strip.
        /// </summary>
        private async Task<List<Entry>> FetchVideos()
        {
            try
            {
                YoutubeRoot videos;
                ReadOnlyMemory<char>? directoryName =
                    (_context?.GetString(Resource.String.staticDb) + "/Videos").AsMemory();
                // Interpolating the nullable memory calls its ToString, which yields the
                // underlying characters. The cache key is therefore the same text as the staticDb
                // path plus "/Videos".
                var cached = await CacheAdapter.Get<YoutubeRoot>($"{directoryName}")
                    .ConfigureAwait(false);

                // Cached entries are used only when the feed holds at least one entry. Only the
                // first five are returned.
                if (cached != null)
                    if (cached.feed?.entry?.Count > 0)
                        return cached?.feed?.entry?.Take(5).ToList();

                videos = await Task.Run(() => DownloadVideos()).ConfigureAwait(false);

                try
                {
                    // The download is written to the cache only when no entry exists or the stored
                    // one has expired. That write is kept for ten days, and expired entries are
                    // cleared right after.
                    if (!await CacheAdapter.Exists($"{directoryName}") ||
                        await CacheAdapter.IsExpired($"{directoryName}"))
                    {
                        CacheAdapter.Add($"{directoryName}",
                            videos,
                            TimeSpan.FromDays(10));
                        CacheAdapter.EmptyExpired();
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

                // The fresh download is returned even if caching failed.
                return videos?.feed?.entry?.Take(5).ToList();
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// A thin wrapper, so FetchVideos can start the download through Task.Run with a method
        /// group.
        /// </summary>
        private Task<YoutubeRoot> DownloadVideos()
        {
            return GetJson.GetVideos(_context);
        }

        /// <summary>
        /// Caches the child views once per inflated layout. The lookups use null-conditional calls,
        /// so any view a layout does not contain is stored as null.
        /// </summary>
        private class MyPost : ListViewHolder
        {
            public MyPost(View view)
                : base(view)
            {
                MThumbnail = view?.FindViewById<ImageView>(Resource.Id.postThumb);
                MAvatar = view?.FindViewById<CircleImageView>(Resource.Id.avatar);
                MTitle = view?.FindViewById<MaterialTextView>(Resource.Id.postTitle);
                MAuthor = view?.FindViewById<MaterialTextView>(Resource.Id.postAuthor);
                MCategory = view?.FindViewById<MaterialTextView>(Resource.Id.postBody);
                MPubDate = view?.FindViewById<MaterialTextView>(Resource.Id.postPublished);
                MOptions = view?.FindViewById<ImageButton>(Resource.Id.bookmarkO);
                MAdCard = view?.FindViewById<MaterialCardView>(Resource.Id.adCard);
                // The ad view is looked up only inside the ad card, so layouts without the card
                // leave MAdView null too.
                if (MAdCard != null)
                    MAdView = MAdCard?.FindViewById<AdView>(Resource.Id.adView);
                HLinear = view?.FindViewById<LinearLayout>(Resource.Id.homeHorizontal);
                HTitle = view?.FindViewById<MaterialTextView>(Resource.Id.horizontalTitle);
                HRecycle = view?.FindViewById<RecyclerView>(Resource.Id.horizontalRecycler);
                HButton = view?.FindViewById<MaterialButton>(Resource.Id.more);
                ShimmerTwo = view?.FindViewById<ShimmerFrameLayout>(Resource.Id.shimmer_view_container_two);
            }

            public ImageView MThumbnail { get; }
            public CircleImageView MAvatar { get; }
            public MaterialTextView MTitle { get; }
            public MaterialTextView MAuthor { get; }
            public MaterialTextView MCategory { get; }
            public MaterialTextView MPubDate { get; }
            public ImageButton MOptions { get; }
            public MaterialCardView MAdCard { get; }
            public AdView MAdView { get; }
            public MaterialTextView HTitle { get; }
            public MaterialButton HButton { get; }
            public RecyclerView HRecycle { get; }
            public LinearLayout HLinear { get; }
            public ShimmerFrameLayout ShimmerTwo { get; }
        }


        /// <summary>
        /// Used on sideways strips. On a drag, it asks the parent not to intercept, so the outer
        /// vertical list does not take a horizontal swipe away from the inner list.
        /// </summary>
        private class InterceptTouch : Java.Lang.Object, RecyclerView.IOnItemTouchListener
        {
            public bool OnInterceptTouchEvent(RecyclerView rv, MotionEvent e)
            {
                try
                {
                    // Returning false means this listener never consumes the gesture, so the inner
                    // RecyclerView still scrolls normally. Only move events request the disallow
                    // flag.
                    if (e.Action == MotionEventActions.Move)
                        rv?.Parent?.RequestDisallowInterceptTouchEvent(true);
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// Required by the interface. The flag is set on the parent in OnInterceptTouchEvent,
            /// so nothing is needed here.
            /// </summary>
            public void OnRequestDisallowInterceptTouchEvent(bool disallow)
            {
            }

            /// <summary>
            /// Never called, because OnInterceptTouchEvent always returns false and so never claims
            /// the gesture for this listener.
            /// </summary>
            public void OnTouchEvent(RecyclerView recyclerView, MotionEvent @event)
            {
            }
        }
    }
}
