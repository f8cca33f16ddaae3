/*
 * Binds post objects into full-page article views for a slider list. Each bind fills the title,
 * date and author, loads the featured image with Glide, and wraps the post HTML in a styled page
 * for a WebView. It also sets the favorite star from the local database, fetches the comment count
 * and places ads. The bind method awaits background work, so most view writes are queued through
 * MainThread.BeginInvokeOnMainThread. The favorite click handler captures the current post, and
 * AddFavorite reads the holder's FeedImg, Description and Added fields set during binding. Static
 * fields hold the activity, slider and last interstitial, shared by every adapter instance.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Com.Telerik.Widget.List;
using Google.Android.Material.Card;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextView;
using Wordpress.Helpers;
using Wordpress.Models;
using Facebook.Shimmer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using DE.Hdodenhof.Circleimageview;
using Google.Android.Material.AppBar;
using Microsoft.Maui.ApplicationModel;

namespace Wordpress.Activities;

public class NewsSliderAdapter : ListViewAdapter
{
    /// <summary>
    /// Closes the paragraph, bold and center tags opened at the end of the header built in
    /// OnBindListViewHolder, then the body and html elements.
    /// </summary>
    const string Footer = "</p></b></center></body></html>";
    /// <summary>
    /// Set by the load callback; it is static so the nested callback class can assign it without an
    /// adapter reference.
    /// </summary>
    private static InterstitialAd interstitialAd;
    /// <summary>
    /// The slider the interstitial is shown on; it is static so the nested callback can reach it,
    /// and each new adapter overwrites it for all.
    /// </summary>
    private static NewsSlider _instance;
    private static FragmentActivity _context;
    /// <summary>
    /// Rotation animation loaded by AddFavorite and CheckAdded and assigned to the favorite button;
    /// one field shared by every holder.
    /// </summary>
    private Animation? _mRotate;

    /// <summary>
    /// The items go to the base adapter; the context and slider land in static fields, so the most
    /// recently constructed adapter's values are used everywhere.
    /// </summary>
    public NewsSliderAdapter(FragmentActivity context, List<RootObject> items, NewsSlider instance) : base(items)
    {
        _instance = instance;
        _context = context;
    }

    /// <summary>
    /// Every view type gets an Article holder; the layout is inflated without attaching to parent
    /// because RecyclerView attaches it itself.
    /// </summary>
    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        return new Article(LayoutInflater.From(parent?.Context)
            ?.Inflate(Resource.Layout.article_detail, parent, false));
    }

    /// <summary>
    /// Being async void, this returns to RecyclerView at its first await and finishes later; the
    /// outer catch swallows any failure, including a null holder. The item is taken from
    /// AbsoluteAdapterPosition, not from the position argument.
    /// </summary>
    public override async void OnBindListViewHolder(ListViewHolder? h, int position)
    {
        try
        {
            // The as-cast yields null for a non-RootObject item, which is why later reads use
            // null-conditional access.
            var p = Items[h.AbsoluteAdapterPosition] as RootObject;

            if (h is Article holder)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Each of the view updates below has its own try, so a failure in one leaves
                    // the others applied.
                    try
                    {
                        holder.MToolbar.Visibility = ViewStates.Gone;
                        // Every call passes the same font name along with the text it styles; the
                        // date passes a fixed "ar" instead.
                        holder.MTitle?.SetTypeface(Function.GetFont(_context, "AlMohanad".AsMemory(), p?.Title?.Rendered), TypefaceStyle.Bold);
                        holder.MPubDate?.SetTypeface(Function.GetFont(_context, "AlMohanad".AsMemory(), "ar"), TypefaceStyle.Bold);
                        holder.MAuthor?.SetTypeface(Function.GetFont(_context, "AlMohanad".AsMemory(), p?.Embedded?.Author?[0].Name), TypefaceStyle.Bold);
                    }
                    catch (Exception exception)
                    {
                    }

                    try
                    {
                        // Rendered titles can hold HTML entities, so decoding turns "&amp;" into
                        // "&"; a null or empty title shows "-".
                        holder.MTitle.Text = string.IsNullOrEmpty(p?.Title?.Rendered)
                            ? "-"
                            : WebUtility.HtmlDecode(p.Title?.Rendered);
                    }
                    catch (Exception exception)
                    {
                        holder.MTitle.Text = "--------------------";
                    }

                    try
                    {
                        // Three levels of fallback: the relative time from Function.TimeAgo, then
                        // the raw date in invariant culture, then "-".
                        holder.MPubDate.Text = Function.TimeAgo(p.Date).ToString();
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            holder.MPubDate.Text = p.Date.ToString(CultureInfo.InvariantCulture);
                        }
                        catch (Exception exception)
                        {
                            holder.MPubDate.Text = "-";
                        }
                    }

                    try
                    {
                        // Uses the first author's decoded name when it is non-empty, otherwise the
                        // admin string; an empty author list throws and lands on the same admin
                        // text.
                        holder.MAuthor.Text = p?.Embedded?.Author?[0].Name is {Length: > 0}
                            ? WebUtility.HtmlDecode(p.Embedded.Author[0].Name)
                            : _context?.GetString(Resource.String.admin);
                    }
                    catch (Exception e)
                    {
                        holder.MAuthor.Text = _context?.GetString(Resource.String.admin);
                    }

                    try
                    {
                        // One handler per holder, for the post it shows now.
                        holder.MAddFavorite.Click -= holder.FavoriteClick;
                        // The lambda is kept on the holder before subscribing so the next bind can
                        // detach this exact delegate; it captures this bind's post p.
                        holder.FavoriteClick = (c, e) => { AddFavorite(holder, p); };
                        holder.MAddFavorite.Click += holder.FavoriteClick;
                    }
                    catch (Exception exception)
                    {
                        MainThread.BeginInvokeOnMainThread(() => { Toast.MakeText(Platform.AppContext ?? _context, exception.Message, ToastLength.Long)?.Show(); });
                    }
                });

                // Post Feature Image
                try
                {
                    // Prefers the medium-size URL when it is non-empty, else takes the full-size
                    // URL; if indexing the media list throws, the catch tries the media item's own
                    // SourceUrl and then the AppLogo string.
                    holder.FeedImg = p?.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.Medium?.SourceUrl is
                        {Length: > 0}
                        ? p.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.Medium?.SourceUrl.AsMemory()
                        : p?.Embedded?.WpFeaturedmedia?[0].MediaDetails?.Sizes?.Full?.SourceUrl.AsMemory();
                }
                catch (Exception e)
                {
                    holder.FeedImg = p?.Embedded?.WpFeaturedmedia?[0].SourceUrl is {Length: > 0}
                        ? p.Embedded.WpFeaturedmedia[0].SourceUrl.AsMemory()
                        : _context?.GetString(Resource.Drawable.AppLogo).AsMemory();
                }
                finally
                {
                    try
                    {
                        // Runs in finally so Glide loads whichever URL was chosen; the te drawable
                        // shows while loading and AppLogo on error, both cropped to the view.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            var mOptions = new RequestOptions()
                                .CenterCrop()
                                .Placeholder(Resource.Drawable.te)
                                .Error(Resource.Drawable.AppLogo);
                            Glide.With(Platform.AppContext ?? _context)
                                .Load(holder.FeedImg.ToString())
                                .Apply(mOptions)
                                .Into(holder.MThumbnail);
                        });
                    }
                    catch (Exception exception)
                    {
                        // ignored
                    }
                }
                
                // The body's dir attribute follows Function.IsRtl on the post content, giving
                // "RTL" or "LTR".
                var direction = Function.IsRtl(p?.Content?.Rendered.AsMemory()) ? "RTL" : "LTR";
                // NightMode selects white text; otherwise the text is black.
                var color = Function.Pref.GetBoolean("NightMode", false) ? "#FFFFFF".AsMemory() : "#000000".AsMemory();
                var header = $"<html><head><style type =\"text/css\">@font-face {{font-family: 'Hacen Algeria Bd'; src: url('file:///{Platform.AppContext.GetString(Resource.Font.Hacen_Algeria_Light)}');}}body{{color:{color};font-family: 'Hacen Algeria Bd';}}</style></head><body dir=\"{direction}\"></br><b><p style='font-family:Hacen Algeria Bd;'><center>";
                if (p?.Content?.Rendered is not null)
                {
                    // This is the first await, so RecyclerView gets control back here while the
                    // view updates queued above are still pending on the main thread.
                    try
                    {
                        // Parse Content
                        holder.Description = await Parser.ParseLinks(p.Content.Rendered.AsMemory());
                    }
                    catch (Exception e)
                    {
                        // if the HTML parser fails, use the raw content
                        holder.Description = p.Content.Rendered.AsMemory();
                    }
                }
                else
                {
                    holder.Description = _context?.GetString(Resource.String.no_data).AsMemory();
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // load view data on UI thread
                    WvSettings(holder.MWebview);
                    holder.MWebview?.LoadDataWithBaseURL("file:///android_res", string.Concat(header, holder.Description.ToString(), Footer), "text/html", "utf-8", null);
                });
                // load Favorites Icon on background thread 
                await Task.Run(() => CheckAdded(holder, p.Id.ToString())).ContinueWith(_ =>
                {
                    // This continuation runs after CheckAdded finishes, whether it succeeded or
                    // not; the count is fetched on a pool thread and written to the view on the
                    // main thread.
                    try
                    {
                        MainThread.BeginInvokeOnMainThread(() => { Task.Run(async () =>
                        {
                            var count = await GetJson.GetCommentsCount(_context, p?.Id.ToString());
                            MainThread.BeginInvokeOnMainThread(() => { holder.MComments.Text = count; });
                        }).ConfigureAwait(false); });
                    }
                    catch (Exception e)
                    {
                        // Shown only when queuing the count request throws.
                        holder.MComments.Text = "00";
                    }
                }).ConfigureAwait(false);

                // inline Ads, long running. load on background thread to not block UI.
                var mAdView = holder.adsCardView
                    ?.FindViewById<AdView>(Resource.Id.adView);

                // Function.AddBannerAd runs first with the AdView alone, then again on a pool
                // thread with the AdView and its card.
                Function.AddBannerAd(mAdView);
                await Task.Run(() => Function.AddBannerAd(mAdView, holder?.adsCardView)).ConfigureAwait(false);

                // The counter rises once per bind until it reads 8. Starting from 0, binds one
                // through eight raise it to 8, and the ninth bind loads an interstitial and resets
                // it to 0.
                if (Function.Pref.GetInt("SwipeAdsCount", 0) == 8)
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            // Only posts the load to the main thread; errors while queuing are
                            // ignored and the counter is still reset.
                            AddInstertitialAd();
                        }
                        catch (Exception e)
                        {
                        }

                        Function.Pref.Edit()?.PutInt("SwipeAdsCount", 0)?.Apply();
                    }).ConfigureAwait(false);
                }
                else
                {
                    try
                    {
                        // Read-modify-write of the counter; Apply commits asynchronously, so the
                        // incremented value is visible to the next read through Function.Pref.
                        var edit = Function.Pref?.Edit();
                        edit?.PutInt("SwipeAdsCount", Function.Pref.GetInt("SwipeAdsCount", 0) + 1);
                        edit?.Apply();
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // this happens when post has no more data. ignore them
        }
    }

    /// <summary>
    /// When the ad loads, the callback stores it in the static field and shows it over the stored
    /// slider.
    /// </summary>
    private class InterstitialCallbackinherit : InterstitialCallback
    {
        public override void OnAdLoaded(InterstitialAd interstitialAd)
        {
            NewsSliderAdapter.interstitialAd = interstitialAd;
            interstitialAd.Show(_instance);
            base.OnAdLoaded(interstitialAd);
        }
    }

    /// <summary>
    /// InterstitialAd.Load is queued on the main thread; the ad unit id comes from the
    /// interstitial_ad string resource.
    /// </summary>
    private static void AddInstertitialAd()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            InterstitialAd.Load(Platform.AppContext ?? _context, _context?.GetString(Resource.String.interstitial_ad),
                new AdRequest.Builder().Build(), new InterstitialCallbackinherit());
        });
    }

    /// <summary>
    /// Toggles the post's favorite state: Added chooses between saving a new row and deleting the
    /// existing one. Being async void, its errors are reported only through the catches inside it.
    /// </summary>
    private async void AddFavorite(ListViewHolder holder, RootObject p)
    {
        try
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _mRotate = AnimationUtils.LoadAnimation(Platform.AppContext ?? _context,
                    Resource.Animation.rotate_fab_btn);
            });
        }
        catch (Exception e)
        {
        }

        try
        {
            if (holder is Article h)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (h.MAddFavorite != null) h.MAddFavorite.Animation = _mRotate;
                });
                if (!h.Added)
                {
                    // The saved content is the holder's Description, that is, the parsed HTML
                    // rather than the raw post body, and the image is the URL chosen at bind time.
                    var favorite = new Database.Favorites
                    {
                        Title = WebUtility.HtmlDecode(p?.Title?.Rendered),
                        Image = h.FeedImg.ToString(),
                        Content = h.Description.ToString()
                    };

                    favorite.Author = p?.Embedded?.Author?[0].Name;
                    favorite.AuthorPic = p?.Embedded?.Author?[0].AvatarUrls?.Small;
                    // Uses the first term of the first term group and the first category id; an
                    // empty list throws, the outer catch shows its message, and nothing is saved.
                    favorite.Category = p?.Embedded?.WpTerm?[0][0].Name;
                    favorite.CategoryId = p?.Categories[0].ToString();
                    favorite.PostId = p?.Id.ToString();
                    favorite.Published = Convert.ToDateTime(p?.Date);
                    await Database.AddFavorite(favorite);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Toast.MakeText(Platform.AppContext ?? _context, Resource.String.added_to_fave,
                            ToastLength.Long)?.Show();
                    });
                    // Saved state: white star on a gold background; Added is flipped only after
                    // the database write completes.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        h.MAddFavorite?.SetImageResource(Resource.Drawable.ic_fab_star_on);
                        h.MAddFavorite.ImageTintList = ColorStateList.ValueOf(Color.ParseColor(Platform.AppContext?.GetString(Resource.Color.colorWhite)));
                        h.MAddFavorite.BackgroundTintList = ColorStateList.ValueOf(Color.ParseColor(Platform.AppContext?.GetString(Resource.Color.gold)));
                        h.Added = true;
                    });
                }
                else
                {
                    try
                    {
                        // Removal looks up the row key by post id, then deletes that key.
                        var keyToRemove = await Database.GetKeyByPostID(p?.Id.ToString());
                        await Database.DeleteOne(keyToRemove);

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Toast.MakeText(Platform.AppContext ?? _context, 
                                Resource.String.removed_from_fave, ToastLength.Long)?.Show();
                        });

                        // Unsaved state: gold star on a white background, the reverse of the saved
                        // colors.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            h.MAddFavorite?.SetImageResource(Resource.Drawable.ic_fab_star);
                            h.MAddFavorite.ImageTintList = ColorStateList.ValueOf(Color.ParseColor(_context?.GetString(Resource.Color.gold)));
                            h.MAddFavorite.BackgroundTintList = ColorStateList.ValueOf(Color.ParseColor(_context?.GetString(Resource.Color.colorWhite)));
                            h.Added = false;
                        });
                    }
                    catch (Exception x)
                    {
                        // A lookup or delete failure is reported through Function.SendEmail on a
                        // pool thread rather than shown to the user.
                        Task.Run(() => Function.SendEmail(_context, "أسود الأطلس + App Error", x.StackTrace));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MainThread.BeginInvokeOnMainThread(() => { Toast.MakeText(Platform.AppContext ?? _context, ex.Message, ToastLength.Long)?.Show(); });
        }
    }

    /// <summary>
    /// Sets the star and Added from the database for a bound holder; it accepts any IDisposable but
    /// acts only on an Article.
    /// </summary>
    private async Task CheckAdded(IDisposable holder, string postId)
    {
        try
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _mRotate = AnimationUtils.LoadAnimation(Platform.AppContext ?? _context,
                    Resource.Animation.rotate_fab_btn);
            });
        }
        catch (Exception e)
        {
        }

        if (holder is Article h)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (h.MAddFavorite != null) h.MAddFavorite.Animation = _mRotate;
            });
            await Task.Run(async () =>
            {
                // Any count above zero means saved, so duplicate rows for one post still read as a
                // single favorite.
                if (await Database.CheckExist(postId) > 0)
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Already Created!
                        h.Added = true;
                        h.MAddFavorite?.SetImageResource(Resource.Drawable.ic_fab_star_on);
                        h.MAddFavorite.ImageTintList = ColorStateList.ValueOf(Color.ParseColor(_context?.GetString(Resource.Color.colorWhite)));
                        h.MAddFavorite.BackgroundTintList =
                            ColorStateList.ValueOf(Color.ParseColor(_context?.GetString(Resource.Color.gold)));
                    });
                else
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        h.Added = false;
                        h.MAddFavorite?.SetImageResource(Resource.Drawable.ic_fab_star);
                        h.MAddFavorite.ImageTintList = ColorStateList.ValueOf(Color.ParseColor(_context?.GetString(Resource.Color.gold)));
                        h.MAddFavorite.BackgroundTintList = ColorStateList.ValueOf(Color.ParseColor(_context?.GetString(Resource.Color.colorWhite)));
                    });
            });
        }
    }

    /// <summary>
    /// Applied on every bind before loading the page: zoom, wide viewport with overview mode,
    /// JavaScript and DOM storage.
    /// </summary>
    private void WvSettings(WebView? wv)
    {
        var setting = wv?.Settings;

        if (setting != null)
        {
            setting.BuiltInZoomControls = true;
            setting.LoadWithOverviewMode = true;
            setting.JavaScriptEnabled = true;
            setting.DomStorageEnabled = true;
            setting.SetSupportZoom(true);
            setting.UseWideViewPort = true;
            setting.SetLayoutAlgorithm(WebSettings.LayoutAlgorithm.Normal);
            wv?.SetInitialScale(1);
            // TextSize is stored as a string and converted here, so "40" gives a default font size
            // of 40.
            setting.DefaultFontSize =
                Convert.ToInt32(Function.Pref?.GetString("TextSize", "40"));
            // With IWifiOnly set, images load only while Function.IsWifi is true; otherwise they
            // always load.
            if (Function.Pref.GetBoolean("IWifiOnly", false))
                setting.LoadsImagesAutomatically = Function.IsWifi();
            else
                setting.LoadsImagesAutomatically = true;
        }

        wv?.SetBackgroundColor(Color.ParseColor(Platform.AppContext?.GetString(Resource.Color.colorWhite)));
    }

    /// <summary>
    /// Looks up its child views once in the constructor; the mutable fields carry per-bind state
    /// that AddFavorite reads later.
    /// </summary>
    private class Article : ListViewHolder
    {
        public readonly MaterialCardView adsCardView;
        public readonly FloatingActionButton MAddFavorite;
        public readonly MaterialToolbar MToolbar;
        // What this holder's page shows, for its favorite button.
        public ReadOnlyMemory<char>? FeedImg, Description;
        /// <summary>
        /// Whether the shown post is saved; set on the main thread by CheckAdded and AddFavorite
        /// and read by AddFavorite to pick add or remove.
        /// </summary>
        public bool Added;
        /// <summary>
        /// The click handler currently attached to MAddFavorite, kept so the next bind can detach
        /// it.
        /// </summary>
        public EventHandler? FavoriteClick;

        /// <summary>
        /// FindViewById returns null for an id missing from the inflated layout, and these members
        /// are never reassigned afterward.
        /// </summary>
        public Article(View view) : base(view)
        {
            MThumbnail = view?.FindViewById<ImageView>(Resource.Id.ivProfilePhotoDetail);
            MAuthorPic = view?.FindViewById<CircleImageView>(Resource.Id.ivAuthorPic);
            MTitle = view?.FindViewById<MaterialTextView>(Resource.Id.tvPostTitle);
            MAuthor = view?.FindViewById<MaterialTextView>(Resource.Id.tvAuthor);
            MPubDate = view?.FindViewById<MaterialTextView>(Resource.Id.tvPublished);
            MComments = view?.FindViewById<MaterialTextView>(Resource.Id.tvComments);
            MWebview = view?.FindViewById<WebView>(Resource.Id.webView);
            MToolbar = view?.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            MAddFavorite = view?.FindViewById<FloatingActionButton>(Resource.Id.fab_favorite);
            adsCardView = view?.FindViewById<MaterialCardView>(Resource.Id.ads_card_view);
        }

        public ImageView MThumbnail { get; }
        public MaterialTextView MTitle { get; }
        public MaterialTextView MAuthor { get; }
        public CircleImageView MAuthorPic { get; }
        public MaterialTextView MComments { get; }
        public MaterialTextView MPubDate { get; }
        public WebView MWebview { get; }
    }
}
