using Android.App;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Helpers;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Wordpress.Adapters;

public class MyItemTouchHelper : ItemTouchHelper.Callback
{
    private readonly Activity _context;
    private readonly Fragment? _f;

    public MyItemTouchHelper(Fragment f, Activity context)
    {
        _f = f;
        _context = context;
    }

    public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
    {
        return ItemTouchHelper.Callback.MakeMovementFlags(dragFlags: ItemTouchHelper.Up | ItemTouchHelper.Down, swipeFlags: ItemTouchHelper.Start);
    }

    public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
    {
        // Returning true accepts every drag target, but nothing is reordered.
        return true;
    }

    /// <summary>
    /// async void: exceptions not caught here would go unobserved by ItemTouchHelper.
    /// </summary>
    public override async void OnSwiped(RecyclerView.ViewHolder holder, int direction)
    {
        if (holder is DbAdapter.FavoritePost c)
        {
            try
            {
                // The swiped row's own record is deleted by its Id, so a bookmark sharing its title
                // with another stays.
                await Database.DeleteOne(((c.BindingAdapter as DbAdapter)?.Items?[c.AbsoluteAdapterPosition] as Database.Favorites)!.Id);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Toast.MakeText(Platform.AppContext ?? _context, Resource.String.toast, ToastLength.Long)
                        ?.Show();
                });
            }
            catch (System.Exception)
            {
                // A failed lookup or delete keeps every bookmark; the list refreshes below and
                // shows the row again.
            }
        }

        // Calls the fragment's OnResume directly so the list reloads from the database; this runs
        // on every swipe, even when the holder is not a FavoritePost or the delete failed.
        _f?.OnResume();
    }
}
