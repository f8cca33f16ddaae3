/*
 * Binds a list of feed Entry objects to video rows: each row shows the title, how long ago the
 * video was published, a formatted view count and a thumbnail loaded with Glide. Tapping a row
 * checks the network and starts the VideoPlayer activity, passing the entry's fields as intent
 * extras. VidView holds the four views of a row, looked up once when the holder is created.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Com.Telerik.Widget.List;
using Wordpress.Activities;
using Wordpress.Helpers;
using Wordpress.Models;
using static Android.Graphics.TypefaceStyle;
using static Android.Views.LayoutInflater;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using Google.Android.Material.Snackbar;
using Microsoft.Maui.ApplicationModel;
using System.Text.Json;
using Microsoft.Maui.Networking;
using Google.Android.Material.TextView;
using Android.Gms.Ads;
#pragma warning disable CS4014

namespace Wordpress.Fragments
{
	public class VideosAdapter : Com.Telerik.Widget.List.ListViewAdapter
    {
        /// <summary>
        /// Passed to Task.Run in ShowVideo. Nothing in this class cancels it.
        /// </summary>
        private readonly CancellationTokenSource _cancelManager = new();

        private readonly Android.App.Activity _context;
        public VideosAdapter(Android.App.Activity context, System.Collections.IList posts)
            : base(posts)
        {
            _context = context;
        }

        /// <summary>
        /// Counts the items in the base adapter's Items list, giving 0 when that list is null.
        /// </summary>
        public override int ItemCount => Items?.Count ?? 0;

        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = From(parent?.Context)?.Inflate(Resource.Layout.video_row, parent, false);
			
            ViewHolder vh = new VidView(itemView);
            // The handler captures the holder and reads AbsoluteAdapterPosition when the click
            // happens, so it opens the row's current item, not the item bound when the view was
            // created.
            if (itemView != null) itemView.Click += async (_, _) => await ShowVideo(vh.AbsoluteAdapterPosition);

            return vh;
        }

        public override void OnBindListViewHolder(ListViewHolder holder, int position)
        {
            VidView view = holder as VidView;
            // Indexed by the holder's absolute position rather than the position parameter.
            var post = Items[holder.AbsoluteAdapterPosition] as Entry;
			try
			{
				view?.MTitle?.SetTypeface(Function.GetFont(_context, "Omar".AsMemory(), post?.title), Bold);
				view?.MPubDate?.SetTypeface(Function.GetFont(_context, "Omar".AsMemory(), "ar"), Normal);
				view?.MViews?.SetTypeface(Function.GetFont(_context, "Omar".AsMemory(), "ar"), Normal);

				// The icon tint on the date view is set only on API 23 and later.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
					view.MPubDate.CompoundDrawableTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.ParseColor(_context?.GetString(Resource.Color.orange)));

                view.MTitle.Text = post?.title;
                view.MPubDate.Text = Function.TimeAgo(post.published).ToString();
				// The view count arrives as text and is parsed as uint. A parse failure lands in
				// the catch, and an exception at any step skips the assignments after it.
				view.MViews.Text = Function.ConvertViews(uint.Parse(post.MediaGroup.MediaCommunity.MediaStatistics.views)).ToString();
			}
			catch (Exception)
			{
				// Ignored
			}

            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    var option = new RequestOptions().CenterCrop().Placeholder(Resource.Drawable.no_icon).Error(Resource.Drawable.no_icon);
                    // When the IWifiOnly preference is true and the device is not on Wi-Fi, the
                    // no_icon resource string is loaded instead of the thumbnail URL. The same
                    // drawable serves as placeholder and error image.
                    Glide.With(Platform.AppContext ?? _context).Load(Function.Pref.GetBoolean("IWifiOnly", false) && Function.IsWifi() == false ? _context?.GetString(Resource.Drawable.no_icon) : post?.MediaGroup.MediaThumbnail.url).Apply(option.Clone()).Into(view?.MThumbnail);
                }
            }
            catch (Exception)
            {
                // Ignored
            }

        }

        private async Task ShowVideo(int position)
        {
#pragma warning disable CA1416
            // Offline taps show the nointernet toast and open nothing.
            if (Function.IsNotConnected())
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Toast.MakeText(Platform.AppContext ?? _context, Resource.String.nointernet, ToastLength.Long)?.Show();
                });
                return;
            }
 
            // The intent is built and started on a pool thread, and any exception is shown as a
            // toast on the UI thread.
            await Task.Run(() =>
            {
                try
                {

                    var post = Items[position] as Entry;

                    Intent intent = new(_context, typeof(VideoPlayer));
                    intent.PutExtra("VideoID", post?.YtVideoId);
                    intent.PutExtra("VidTitle", post?.title);
                    intent.PutExtra("VidLikes", post?.MediaGroup.MediaCommunity.MediaStarRating.count);
                    // The dislikes and comments extras are fixed "**" strings, not values from the
                    // entry.
                    intent.PutExtra("VidDislikes", "**");
                    intent.PutExtra("VidViews", post?.MediaGroup.MediaCommunity.MediaStatistics.views);
                    intent.PutExtra("VidComments", "**");
                    intent.PutExtra("VidDescription", post?.MediaGroup.MediaDescription);
                    _context?.StartActivity(intent);
                }
                catch (Exception ex)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Toast.MakeText(Platform.AppContext ?? _context, ex.Message, ToastLength.Long)?.Show();
                    });
                }
            },_cancelManager.Token).ConfigureAwait(false);
#pragma warning restore CA1416
        }

        /// <summary>
        /// Caches the thumbnail, title, date and views controls by id, so binding does not search
        /// the row again.
        /// </summary>
        private class VidView : ListViewHolder
        {
            public VidView(View view) : base(view)
            {
                MThumbnail = view?.FindViewById<ImageView>(Resource.Id.videoThumbnail);
                MTitle = view?.FindViewById<MaterialTextView>(Resource.Id.videoTitle);
                MPubDate = view?.FindViewById<MaterialTextView>(Resource.Id.total_time);
				MViews = view?.FindViewById<MaterialTextView>(Resource.Id.videoViews);
			}

            public ImageView MThumbnail { get; }

            public MaterialTextView MTitle { get; }

			public MaterialTextView MPubDate { get; }

			public MaterialTextView MViews { get; }
        }

    }
}
