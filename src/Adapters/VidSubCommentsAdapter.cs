/*
 * Binds reply comments to the same row layout and CView holder as VidCommentsAdapter, with the
 * same name shortening, time, text, like count and picture loading. Replies have no reply count of
 * their own, so that field shows a fixed "00" and gets no click handler.
 */
using System.Collections;
using Android.Content.Res;
using Android.Graphics;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Com.Telerik.Widget.List;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Helpers;
using Wordpress.Models;

namespace Wordpress.Adapters;

public class VidSubCommentsAdapter : ListViewAdapter
{
    private readonly Android.App.Activity _context;

    public VidSubCommentsAdapter(Android.App.Activity context, IList posts) : base(posts)
    {
        _context = context;
    }

    public override int ItemCount => Items?.Count ?? 0;



    public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
    {
        var itemView = Android.Views.LayoutInflater.From(parent?.Context)?.Inflate(Resource.Layout.feedsnewsrecyclerview_item, parent, false);

        return new VidCommentsAdapter.CView(itemView);
    }

    public override void OnBindListViewHolder(ListViewHolder holder, int position)
    {
        var viewHolder = holder as VidCommentsAdapter.CView;
        // Items here are single comments rather than threads, so every field is read directly from
        // item.Snippet.
        var item = Items[position] as TopLevelComment;

        if (string.IsNullOrWhiteSpace(item?.Snippet.TextOriginal)) return;

        try
        {
            var fulltext = item.Snippet.AuthorDisplayName.AsMemory();
            // Names longer than 20 characters are cut to 20 and followed by "..".
            var text = fulltext.Length > 20 ? $"{fulltext.Slice(0, 20)}.." : fulltext.ToString();

            viewHolder!.MName!.Text = text;
            viewHolder.MDate!.Text = Function.TimeAgo(item.Snippet.PublishedAt).ToString();
            viewHolder.MContent!.Text = item.Snippet.TextOriginal;
            viewHolder.MLikeCount!.Text = item.Snippet.LikeCount.ToString();

            // Here the tint is applied from API level M up.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                viewHolder.MCommentCount!.CompoundDrawableTintList = ColorStateList.ValueOf(Color.ParseColor(_context.GetString(Resource.Color.colorAccent)));
            }
            viewHolder.MCommentCount!.Text = "00";
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            var url = item.Snippet.AuthorProfileImageUrl.AsMemory();
            var requestOptions = new RequestOptions().CenterCrop().Placeholder(Resource.Drawable.placeholder_image_grey).Error(Resource.Drawable.placeholder_image_grey);
            // Uses the same "=s48" to "=s90" URL rewrite and grey placeholder as the thread
            // adapter.
            Glide.With(_context ?? Platform.AppContext).Load(url.ToString().Replace("=s48", "=s90")).Apply(requestOptions).Into(viewHolder!.MImage!);
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
