/*
 * Binds video comment threads to list rows. Each row shows the author name cut to 20 characters,
 * how long ago the comment was posted, its text, its like count and its reply count, plus the
 * author's picture loaded with Glide. Tapping the reply count opens a VidSubComments bottom sheet
 * for that thread's ParentId. The nested CView holder is reused by VidSubCommentsAdapter.
 */
using System.Collections;
using Android.Content.Res;
using Android.Graphics;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using DE.Hdodenhof.Circleimageview;
using Google.Android.Material.TextView;
using Wordpress.Fragments;
using Com.Telerik.Widget.List;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Helpers;
using Wordpress.Models;

namespace Wordpress.Adapters;

public class VidCommentsAdapter : ListViewAdapter
{
    private readonly AndroidX.Fragment.App.FragmentActivity _context;

    public VidCommentsAdapter(AndroidX.Fragment.App.FragmentActivity context, IList posts) : base(posts)
    {
        _context = context;
    }

    /// <summary>
    /// A null item list counts as empty.
    /// </summary>
    public override int ItemCount => Items?.Count ?? 0;

    public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
    {
        var itemView = Android.Views.LayoutInflater.From(parent?.Context)?.Inflate(Resource.Layout.feedsnewsrecyclerview_item, parent, false);

        return new CView(itemView);
    }

    public override void OnBindListViewHolder(ListViewHolder holder, int position)
    {
        var viewHolder = holder as CView;
        var item = Items[position] as CommentItem;

        // A null item, or one whose comment text is null or blank, returns here without binding,
        // so later steps can rely on item being set.
        if (string.IsNullOrWhiteSpace(item?.Snippet.TopLevelComment.Snippet.TextOriginal)) return;

        try
        {
            var fulltext = item.Snippet.TopLevelComment.Snippet.AuthorDisplayName.AsMemory();
            // Example: a 25-character name becomes its first 20 characters followed by "..", while
            // names of 20 characters or fewer are shown whole.
            var text = fulltext.Length > 20 ? $"{fulltext.Slice(0, 20)}.." : fulltext.ToString();

            viewHolder!.MName!.Text = text;
            viewHolder.MDate!.Text = Function.TimeAgo(item.Snippet.TopLevelComment.Snippet.PublishedAt).ToString();
            viewHolder.MContent!.Text = item.Snippet.TopLevelComment.Snippet.TextOriginal;
            viewHolder.MLikeCount!.Text = item.Snippet.TopLevelComment.Snippet.LikeCount.ToString();

            // The reply-count icon is tinted only on API level N or later.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
            {
                viewHolder.MCommentCount!.CompoundDrawableTintList = ColorStateList.ValueOf(Color.ParseColor(_context.GetString(Resource.Color.colorAccent)));
            }

            viewHolder.MCommentCount!.Text = item.Snippet.TotalReplyCount.ToString();
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            var url = item.Snippet.TopLevelComment.Snippet.AuthorProfileImageUrl.AsMemory();

            // The grey placeholder shows while the image loads and also stands in for an image
            // that fails to load.
            var requestOptions = new RequestOptions().CenterCrop().Placeholder(Resource.Drawable.placeholder_image_grey).Error(Resource.Drawable.placeholder_image_grey);

            // Any "=s48" in the profile URL is replaced by "=s90" before loading; a URL without it
            // loads unchanged.
            Glide.With(_context ?? Platform.AppContext).Load(url.ToString().Replace("=s48", "=s90")).Apply(requestOptions).Into(viewHolder!.MImage!);
        }
        catch (Exception)
        {
            // ignored
        }

        // The handler is stored on the holder so a recycled row can detach the one added for its
        // previous item. Without this, one tap would open a sheet for every item the row had
        // shown.
        if (viewHolder!.CommentClickHandler != null) viewHolder.MCommentCount!.Click -= viewHolder.CommentClickHandler;
        viewHolder.CommentClickHandler = (_, _) =>
        {
            var bundle = new Android.OS.Bundle();
            // The thread's ParentId goes to the bottom sheet under the key ParentID.
            bundle.PutString("ParentID", item.ParentId);
            var modalBottomSheet = new VidSubComments { Arguments = bundle };
            modalBottomSheet.Show(_context.SupportFragmentManager, modalBottomSheet.Tag);
        };
        viewHolder.MCommentCount!.Click += viewHolder.CommentClickHandler;
    }

    /// <summary>
    /// Row holder shared by both comment adapters. It looks up the views once per inflated row, and
    /// any of them is null if the layout lacks that id.
    /// </summary>
    public class CView : ListViewHolder
    {
        public CView(Android.Views.View view) : base(view)
        {
            MImage = view?.FindViewById<CircleImageView>(Resource.Id.image);
            MName = view?.FindViewById<MaterialTextView>(Resource.Id.name);
            MDate = view?.FindViewById<MaterialTextView>(Resource.Id.date);
            MContent = view?.FindViewById<MaterialTextView>(Resource.Id.content);
            MLikeCount = view?.FindViewById<MaterialTextView>(Resource.Id.like_count);
            MCommentCount = view?.FindViewById<MaterialTextView>(Resource.Id.comment_count);
        }

        public CircleImageView? MImage { get; }
        public MaterialTextView? MName { get; }
        public MaterialTextView? MDate { get; }
        public MaterialTextView? MContent { get; }
        public MaterialTextView? MLikeCount { get; }
        public MaterialTextView? MCommentCount { get; }
        public EventHandler? CommentClickHandler { get; set; }
    }
}
