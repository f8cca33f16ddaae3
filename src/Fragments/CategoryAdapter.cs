/*
 * Binds category terms to grid cells and opens a DetailProfile fragment when a category is tapped.
 * Categories calls AddItems with each load-more page and then NotifyLoadingFinished; AddItems adds
 * only terms whose Id is not yet listed. The one position given at construction is drawn in
 * highlight colours. Every other row gets back the text colour and background that its view holder
 * saved when it was made.
 */
using System.Collections;
using System.Net;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Com.Telerik.Widget.List;
using Google.Android.Material.Card;
using Google.Android.Material.TextView;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Helpers;
using Wordpress.Models;
using Task = System.Threading.Tasks.Task;

namespace Wordpress.Fragments;

/// <summary>
/// Category list adapter. _selectedPosition marks one position to highlight, and -1 means none.
/// </summary>
public class CategoryAdapter : ListViewAdapter
{
    private readonly int _selectedPosition;
    /// <summary>
    /// Activity used for fonts, colours, toasts and the fragment manager.
    /// </summary>
    private readonly FragmentActivity? _context;

    public CategoryAdapter(FragmentActivity? context, IList items, int selectedPosition = -1) : base(items)
    {
        _context = context;
        _selectedPosition = selectedPosition;
    }

    /// <summary>
    /// Null Items counts as zero rows.
    /// </summary>
    public override int ItemCount => Items?.Count ?? 0;

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup? parent, int viewType)
    {
        var itemView = LayoutInflater.From(parent?.Context)?.Inflate(Resource.Layout.Item_Category, parent, false);
        var vh = new MyView(itemView);
        // The position is read at click time because holders are reused for other rows. A row
        // being laid out again has no position (-1) and the tap is dropped.
        if (itemView is not null)
            itemView.Click += (_, _) =>
            {
                if (vh.AbsoluteAdapterPosition != RecyclerView.NoPosition) ShowCategory(vh.AbsoluteAdapterPosition);
            };

        return vh;
    }

    /// <summary>
    /// Because this is async void, callers cannot await it, and the add runs later on the main
    /// thread. Each term is added only if no listed item has the same Id; for example, Items 1,2
    /// and list 2,3 adds only 3. One NotifyDataSetChanged then redraws every row.
    /// </summary>
    public async void AddItems(System.Collections.Generic.List<EmbeddedWpTerm> list)
    {
        await Task.Run(() =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                for (var i = 0; i < list.Count; i++)
                {
                    if (!Items.Cast<EmbeddedWpTerm>().Any(t => t.Id == list[i].Id))
                        Items.Add(list[i]);
                }

                NotifyDataSetChanged();
            });
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Categories with a Count above zero open DetailProfile with the category's Id, the adapter
    /// name and the position. Others show the empty message.
    /// </summary>
    private void ShowCategory(int position)
    {
        var item = Items[position] as EmbeddedWpTerm;
        if (item is { Count: > 0 })
        {
            try
            {
                var fr = new DetailProfile();
                //order type                     
                var bundle = new Bundle();
                var trans = _context?.SupportFragmentManager?.BeginTransaction();

                bundle.PutString("ProfileID", item.Id.ToString());
                bundle.PutString("ProfileAdapter", "Categories");
                bundle.PutInt("ProfilePosition", position);
                try
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        fr.Arguments = bundle;
                        // The fragment is added over content_frame under the DetailProfileTag tag
                        // and put on the back stack, so Back returns to the grid.
                        trans?.Add(Resource.Id.content_frame, fr, "DetailProfileTag");
                        trans?.AddToBackStack(null);
                        trans?.Commit();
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
                {
                    Toast.MakeText(Platform.AppContext ?? _context, ex.Message, ToastLength.Long)?.Show();
                });
            }
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(Platform.AppContext ?? _context, Resource.String.Lbl_Empty,
                        ToastLength.Short)
                    ?.Show();
            });
        }
    }

    /// <summary>
    /// Holders of any other type are left as they are.
    /// </summary>
    public override void OnBindListViewHolder(ListViewHolder holder, int position)
    {
        if (holder is not MyView vh) return;

        var item = Items[position] as EmbeddedWpTerm;
        try
        {
            // The font and text are set only when the name has text.
            if (!string.IsNullOrWhiteSpace(item?.Name))
            {
                vh.MName?.SetTypeface(Function.GetFont(_context, "Evsanor".AsMemory(), item.Name), TypefaceStyle.Bold);
                // Names are HTML-decoded, so "Tips &amp; Tricks" shows as "Tips & Tricks".
                vh.MName!.Text = WebUtility.HtmlDecode(item.Name);
            }

            // Only the row at _selectedPosition gets the highlight colours; a holder reused for another
            // row gets the colours of the layout back.
            if (_selectedPosition != -1 && _selectedPosition == position)
            {
                vh.MName?.SetTextColor(_context!.Resources!.GetColor(Resource.Color.trans_white));
                vh.MName?.SetBackgroundColor(_context!.Resources!.GetColor(Resource.Color.primary));
            }
            else if (vh.MName is not null)
            {
                vh.MName.SetTextColor(vh.TextColors);
                vh.MName.Background = vh.Background;
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private class MyView : ListViewHolder
    {
        /// <summary>
        /// The text view's own colours and background are saved here so that a reused holder can
        /// get them back after showing the highlight.
        /// </summary>
        public MyView(View? view) : base(view!)
        {
            MName = view?.FindViewById<MaterialTextView>(Resource.Id.NameCat);
            TextColors = MName?.TextColors;
            Background = MName?.Background;
        }

        public MaterialTextView? MName { get; }
        public Android.Content.Res.ColorStateList? TextColors { get; }
        public Android.Graphics.Drawables.Drawable? Background { get; }
    }
}
