/*
 * Binds a list of authors into rows that show a decoded name and a circular avatar, and opens a
 * profile screen when a row is tapped. Each view holder is inflated once and records its row's
 * default background and text colour, so a recycled row can be restored after highlighting. The
 * row at the position given to the constructor gets a white background and dark text, and a
 * position of -1 turns highlighting off. New authors are appended on the main thread, skipping any
 * whose Id is already listed, and then the whole list is redrawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Com.Telerik.Widget.List;
using DE.Hdodenhof.Circleimageview;
using Google.Android.Material.TextView;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Helpers;
using Wordpress.Models;
using Platform = Microsoft.Maui.ApplicationModel.Platform;

namespace Wordpress.Fragments;

public class UsersAdapter : ListViewAdapter
{
    /// <summary>
    /// Position of the highlighted row, or -1 when no row is highlighted.
    /// </summary>
    private readonly int _selectedPosition;

    private readonly FragmentActivity _context;

    public UsersAdapter(FragmentActivity context, IList items, int selectedPosition = -1) : base(items)
    {
        _context = context;
        _selectedPosition = selectedPosition;
    }

    public override int ItemCount => Items?.Count ?? 0;

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var itemView = LayoutInflater.From(parent?.Context)?.Inflate(Resource.Layout.SingleUsersLayout, parent, false);
        var vh = new MyUser(itemView);
        if (itemView != null)
            itemView.Click += (_, _) => { ShowUser(vh.AbsoluteAdapterPosition); };
        return vh;
    }

    private void ShowUser(int position)
    {
        try
        {
            var fr = new DetailProfile();
            var bundle = new Bundle();
            var item = Items[position] as EmbeddedAuthor;
            var ft = _context?.SupportFragmentManager?.BeginTransaction();

            // An item that is not an author gives a null profile id; the other two keys tell the
            // profile screen which list and which row it came from.
            bundle.PutString("ProfileID", item is { Id: var id } ? id.ToString() : null);
            bundle.PutInt("ProfilePosition", position);
            bundle.PutString("ProfileAdapter", "users");

            try
            {
                // The fragment is added over the content frame and pushed on the back stack, so
                // Back returns to this list.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    fr.Arguments = bundle;
                    ft?.Add(Resource.Id.content_frame, fr, "DetailProfileTag");
                    ft?.AddToBackStack(null);
                    ft?.Commit();
                });

            }
            catch (Exception)
            {
                // ignored
            }
        }
        catch (Exception ex)
        {
            MainThread.BeginInvokeOnMainThread(() =>
                Toast.MakeText(Platform.AppContext ?? _context, ex.Message, ToastLength.Long)?.Show());
        }
    }

    public override void OnBindListViewHolder(ListViewHolder holder, int position)
    {
        var item = Items[position] as EmbeddedAuthor;

        // Rows whose item is not an author or has a blank name return early and keep whatever the
        // recycled view last showed.
        if (string.IsNullOrWhiteSpace(item?.Name))
            return;

        if (holder is not MyUser user)
            return;

        try
        {
            user.MName?.SetTypeface(
                Function.GetFont(_context, "Omar".AsMemory(), _context?.GetString(Resource.String.lato_regular_ttf)),
                Android.Graphics.TypefaceStyle.Bold);
        }
        catch (Exception e)
        {
        }

        try
        {
            // Underscores become spaces before HTML entities are decoded, so an entity-encoded
            // name shows its plain characters.
            user.MName.Text = string.IsNullOrEmpty(item.Name) ? "-" : WebUtility.HtmlDecode(item.Name.Replace("_", " "));
            // With highlighting off, rows keep the layout's colours and nothing is reset.
            if (_selectedPosition != -1)
                if (_selectedPosition == position)
                {
                    user.MAuthorHolder.SetBackgroundColor(_context.Resources.GetColor(Resource.Color.white));
                    user.MName.SetTextColor(_context.Resources.GetColor(Resource.Color.primary_dark));
                }
                else
                {
                    // Other rows, a recycled highlighted one too, get the row's own colours back.
                    user.MAuthorHolder.Background = user.DefaultBackground;
                    user.MName.SetTextColor(new Android.Graphics.Color(user.DefaultTextColor));
                }
        }
        catch (Exception e)
        {
            // ignored
        }

        try
        {
            var img = (!item.AvatarUrls.Big.StartsWith("//") ? item.AvatarUrls.Big :
                    item.AvatarUrls.Big.Replace("//", "https://")
                        .Replace(item.AvatarUrls.Big[(item.AvatarUrls.Big.IndexOf("?", StringComparison.Ordinal) + "?".Length)..],
                            "s=90"))
                .AsMemory().ToString()
                .Replace(item.AvatarUrls.Big[(item.AvatarUrls.Big.IndexOf("?", StringComparison.Ordinal) + "?".Length)..],
                    "s=90").AsMemory();


            var options = new RequestOptions()
                .CenterCrop()
                .Placeholder(Resource.Drawable.progress)
                .Error(Resource.Mipmap.ic_launcher);

            // Glide shows the progress drawable while the avatar loads and the launcher icon if
            // the download fails; an error while building the link sets the icon directly.
            Glide.With(Platform.AppContext ?? _context)
                .Load(img.ToString())
                .Apply(options)
                .Into(user.MImage);
        }
        catch (Exception ex)
        {
            user.MImage.SetImageResource(Resource.Mipmap.ic_launcher);
        }
    }

    /// <summary>
    /// The loop runs on the main thread, since the background task only posts it there. Each new
    /// author is checked against Items as the list grows, so duplicates within the incoming list
    /// are also dropped.
    /// </summary>
    public async void AddItems(List<EmbeddedAuthor> list)
    {
        await System.Threading.Tasks.Task.Run(() =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                for (var i = 0; i < list.Count; i++)
                    if (!Items.Cast<EmbeddedAuthor>().Any(a => a.Id == list[i].Id))
                        Items.Add(list[i]);
                NotifyDataSetChanged();
            });
        }).ConfigureAwait(false);
    }

    private class MyUser : ListViewHolder
    {
        public MyUser(View view) : base(view)
        {
            MAuthorHolder = view?.FindViewById<LinearLayout>(Resource.Id.authorHolder);
            MImage = view?.FindViewById<CircleImageView>(Resource.Id.authorAvatar);
            MName = view?.FindViewById<MaterialTextView>(Resource.Id.authorName);
            // Recorded before any binding changes the view, so the highlight can be undone when
            // the holder is reused.
            DefaultBackground = MAuthorHolder?.Background;
            DefaultTextColor = MName?.CurrentTextColor ?? 0;
        }

        public LinearLayout MAuthorHolder { get; }

        public CircleImageView MImage { get; }

        public MaterialTextView MName { get; }

        public Android.Graphics.Drawables.Drawable DefaultBackground { get; }

        public int DefaultTextColor { get; }
    }
}
