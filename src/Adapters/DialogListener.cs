/*
 * Handles the buttons of the delete-bookmark dialog. On the positive button it deletes the stored
 * post by the id captured when the listener was made, calls the fragment's OnResume, then posts a
 * toast to the main thread. Any failure is swallowed, so the dialog simply closes.
 */
using Wordpress.Helpers;
using Android.Content;
using Android.Provider;
using Android.Widget;
using AndroidX.Fragment.App;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Fragments;

namespace Wordpress.Adapters;

public class DialogListener : Java.Lang.Object, IDialogInterfaceOnClickListener
{
    private readonly Android.App.Activity? _context;
    private readonly Fragment _f;
    private readonly int _postId;

    public DialogListener(Fragment f, Android.App.Activity? context, int postId)
    {
        _f = f;
        _postId = postId;
        _context = context;
    }

    public async void OnClick(IDialogInterface dialog, int which)
    {
        // Every button but the positive one leaves the bookmark in place.
        if (which != DialogInterface.ButtonPositive) return;
        try
        {
            
            await Database.DeleteOne(_postId);
            _f?.OnResume();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Falls back to the activity when Platform.AppContext is null.
                Toast.MakeText(Platform.AppContext ?? _context, Resource.String.delete_db_result, ToastLength.Long)?.Show();
            });
        }
        catch (Exception)
        {
        }
    }
}
