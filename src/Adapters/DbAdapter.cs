/*
 * Shows saved Favorites posts as cards in a Telerik list and lets the user open or remove each
 * one. OnCreateViewHolder inflates one of two row layouts depending on a preference, and
 * FavoritePost looks up that row's views once. OnBindListViewHolder fills those views with the
 * post's title, author, category, date and thumbnail. It also wires two handlers: the overflow
 * button opens a delete dialog handled by DialogListener, and a tap on the card calls ShowDetails,
 * which packs the post into an Intent and starts RssDetails. The fragment passed in is handed on
 * to DialogListener, which uses it after a delete.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Google.Android.Material.Card;
using Google.Android.Material.TextView;
using Wordpress.Helpers;
using static Wordpress.Helpers.Database;
using Microsoft.Maui.ApplicationModel;
using AndroidX.Core.App;
using Wordpress.Activities;
using Wordpress.Fragments;
using System;
using System.Collections;
using Com.Telerik.Widget.List;
using System.Net;


namespace Wordpress.Adapters;
public class DbAdapter : ListViewAdapter
{
    private readonly Activity? _activity;
    private readonly Fragment _f;

    /// <summary>
    /// The fragment is used only as the target handed to DialogListener; the activity supplies
    /// fonts, strings, Glide's context and the context for starting the details screen.
    /// </summary>
    public DbAdapter(Fragment f, Activity context, IList items) : base(items)
    {
        _f = f;
        _activity = context;
    }

    /// <summary>
    /// A null Items list counts as zero rows instead of throwing.
    /// </summary>
    public override int ItemCount => Items?.Count ?? 0;

    public override RecyclerView.ViewHolder? OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        // The preference is read each time a view is created, so later rows follow a changed
        // setting; both layouts must carry the ids FavoritePost looks up.
        var layout = Function.Pref.GetBoolean("IBigCards", false) ? Resource.Layout.RssRowHorizontal : Resource.Layout.RssRow;
        return new FavoritePost(LayoutInflater.From(parent?.Context)?.Inflate(layout, parent, false));
    }

    public override void OnBindListViewHolder(ListViewHolder holder, int position)
    {
        var p = Items[position] as Favorites;

        // Only holders made by OnCreateViewHolder are bound; any other holder type is returned
        // from unchanged.
        if (holder is not FavoritePost myHolder) return;
        try
        {
            // Font loading sits in its own swallowed try, so a missing font leaves the default
            // typeface and binding goes on.
            myHolder.MTitle?.SetTypeface(Function.GetFont(_activity, "AlMohanad".AsMemory(), "ar"), TypefaceStyle.Bold);
            myHolder.MPubDate?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), "ar"), TypefaceStyle.Bold);
            myHolder.MAuthor?.SetTypeface(Function.GetFont(_activity, "AlMohanad".AsMemory(), "ar"), TypefaceStyle.Bold);
            myHolder.MCategory?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), "ar"), TypefaceStyle.Bold);
        }
        catch (Exception)
        {
        }

        // CompoundDrawableTintList exists only from API 23, so older devices keep the icons
        // untinted; the colour resource is read as a string and parsed by Color.ParseColor.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
        {
            myHolder.MPubDate.CompoundDrawableTintList = ColorStateList.ValueOf(Color.ParseColor(_activity?.GetString(Resource.Color.gray_900)));
            myHolder.MAuthor.CompoundDrawableTintList = ColorStateList.ValueOf(Color.ParseColor(_activity?.GetString(Resource.Color.accent)));
        }

        myHolder.MOptions.SetImageResource(Resource.Drawable.ic_more);

        try
        {
            // A rebound holder first drops the handlers of the row it showed before, so a tap shows
            // one dialog, for the row shown now.
            myHolder.MOptions.Click -= myHolder.OptionsClick;
            // The lambda captures this row's post Id, so confirming the dialog deletes the
            // bookmark shown in this row.
            myHolder.OptionsClick = (c, e) =>
            {
                try
                {
                    // Wrapping the activity in the PopupDark style makes the dialog use that
                    // theme.
                    var context = new ContextThemeWrapper(_activity, Resource.Style.PopupDark);

                    Function.ShowDialog(context, _activity?.GetString(Resource.String.dialog_btn_delete_bookmark).AsMemory(),
                        _activity?.GetString(Resource.String.dialog_btn_delete_bookmark_send).AsMemory(),
                        new DialogListener(_f, _activity, p!.Id));
                }
                catch (Exception)
                {
                }
            };
            myHolder.MOptions.Click += myHolder.OptionsClick;

            // The position is captured at bind time; ShowDetails looks the item up again by that
            // index. The earlier row's handler goes first, so a tap opens one post.
            myHolder.MCard.Click -= myHolder.CardClick;
            myHolder.CardClick = (c, e) => ShowDetails(position, myHolder.MThumbnail);
            myHolder.MCard.Click += myHolder.CardClick;

            // HtmlDecode turns entities such as &amp; back into their characters before display.
            myHolder.MTitle.Text = WebUtility.HtmlDecode(p?.Title);
            myHolder.MAuthor.Text = WebUtility.HtmlDecode(p?.Author);
            myHolder.MCategory.Text = WebUtility.HtmlDecode(p?.Category);
        }
        catch (Exception)
        {
        }

        try
        {
            // Shows relative text from TimeAgo; if the conversion or TimeAgo throws, the short
            // date in the current culture is shown instead.
            myHolder.MPubDate.Text = Function.TimeAgo(Convert.ToDateTime(p!.Published)).ToString();
        }
        catch (Exception)
        {
            myHolder.MPubDate.Text = p!.Published.ToShortDateString();
        }

        try
        {
            // The placeholder and the error drawable are the same shape, so a loading image and a
            // failed one look alike; CenterCrop fills the thumbnail box.
            var requestOptions = new RequestOptions().CenterCrop()
                .Placeholder(Resource.Drawable.material_shape).Error(Resource.Drawable.material_shape);

            Glide.With(_activity!).Load(p.Image).Apply(requestOptions).Into(myHolder.MThumbnail!);
        }
        catch (Exception)
        {
        }
    }

    private void ShowDetails(int position, View transImage)
    {
        try
        {
            var item = Items[position] as Favorites;
            var intent = new Intent(_activity, typeof(RssDetails));
            intent.PutExtra("Title", item?.Title);
            intent.PutExtra("Description", item?.Content);
            try
            {
                // The custom format gives day, full month name and four-digit year in the current
                // culture; the nested catches fall back to the short date, then to the
                // invariant-culture form.
                intent.PutExtra("PubDate", item?.Published.ToString("dd-MMMM-yyyy"));
            }
            catch (Exception)
            {
                try
                {
                    intent.PutExtra("PubDate", item?.Published.ToShortDateString());
                }
                catch (Exception)
                {
                    intent.PutExtra("PubDate", item?.Published.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            intent.PutExtra("Author", item?.Author);
            intent.PutExtra("Category", item?.Category);
            intent.PutExtra("CategoryId", item?.CategoryId);
            intent.PutExtra("AuthorImage", item?.AuthorPic);

            intent.PutExtra("ImageFeed", item?.Image);
            intent.PutExtra("PostId", item?.PostId);

            try
            {
                // The tapped thumbnail becomes the shared element under the name "PicImage"; if
                // building or using the animation throws, the screen opens plainly.
                var activityOptions = ActivityOptionsCompat.MakeSceneTransitionAnimation(_activity!, transImage, "PicImage");
                _activity?.StartActivity(intent, activityOptions.ToBundle());
            }
            catch (Exception)
            {
                _activity?.StartActivity(intent);
            }
        }
        catch (Exception e)
        {
            // Any other failure shows its message in a long toast, posted to the main thread.
            MainThread.BeginInvokeOnMainThread(() => { Toast.MakeText(Platform.AppContext, e.Message, ToastLength.Long)?.Show(); });
        }
    }

    /// <summary>
    /// Holds one row's views, found once when the row is inflated; an id missing from the chosen
    /// layout leaves that property null.
    /// </summary>
    public class FavoritePost : ListViewHolder
    {
        public FavoritePost(View view) : base(view)
        {
            MCard = view?.FindViewById<MaterialCardView>(Resource.Id.card);
            MThumbnail = view?.FindViewById<ImageView>(Resource.Id.thumbnail);
            MTitle = view?.FindViewById<MaterialTextView>(Resource.Id.title);
            MAuthor = view?.FindViewById<MaterialTextView>(Resource.Id.author);
            MCategory = view?.FindViewById<MaterialTextView>(Resource.Id.category);
            MPubDate = view?.FindViewById<MaterialTextView>(Resource.Id.pubdate);
            MOptions = view?.FindViewById<ImageButton>(Resource.Id.item_overflow);
        }

        public ImageView MThumbnail { get; }
        public MaterialTextView MTitle { get; }
        public MaterialTextView MAuthor { get; }
        public MaterialTextView MCategory { get; }
        public MaterialTextView MPubDate { get; }
        public ImageButton MOptions { get; }
        public MaterialCardView MCard { get; }
        // The handlers this holder's row has now, dropped when it is bound again.
        public EventHandler? OptionsClick, CardClick;
    }
}
