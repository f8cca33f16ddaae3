/*
 * Shows one article passed in as intent string extras. OnCreate fills the title, date, author and
 * two Glide images, then hands the description to ShowContent. ShowContent rewrites the links,
 * wraps the text in an HTML page coloured for night mode and given a text direction, and loads it
 * into the WebView on the main thread. A background Load then fetches the comment count, the
 * favourite state and related posts. The _added flag is set by Load, flipped by ToggleFavorite and
 * drawn by ShowFavorite, while Translate sends translated text back through ShowContent.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Com.Telerik.Widget.List;
using DE.Hdodenhof.Circleimageview;
using Google.Android.Material.AppBar;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextView;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Fragments;
using Wordpress.Helpers;

namespace Wordpress.Activities;

/// <summary>
/// The article screen: one post from its intent extras, laid out as a page of the slider, with the
/// font size dialog, the comments sheet, related posts and translation.
/// </summary>
[Activity(Label = "@string/app_name", Theme = "@style/Theme.MyTheme.NoActionBar.TransparentStatus")]
public class RssDetails : AppCompatActivity, RssDetails.IDialogDismiss
{
    /// <summary>
    /// Appended after the description to end the page whose opening ShowContent builds as its
    /// header.
    /// </summary>
    const string Footer = "</p></b></center></body></html>";

    /// <summary>Told when a dialog that changed a setting of this screen is closed.</summary>
    public interface IDialogDismiss
    {
        void OnDismisClick();
    }

    /// <summary>
    /// True when this post is stored as a favourite; it is flipped only after a database call has
    /// returned.
    /// </summary>
    private bool _added;
    /// <summary>
    /// The HTML last shown, after link parsing. Translate extracts its text, so translating twice
    /// starts from the already translated page.
    /// </summary>
    private string? _description;
    private FloatingActionButton? _addFavorite;
    private WebView? _webView;

    /// <summary>
    /// Wraps the base context with the language saved under ILanguage, or the device UI language's
    /// two-letter code, so resources resolve in that language before OnCreate runs.
    /// </summary>
    protected override void AttachBaseContext(Context? @base) => base.AttachBaseContext(LocaleHelper.OnAttach(@base!, Function.Pref?.GetString("ILanguage", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)));

    /// <summary>
    /// Null when the intent or the named extra is absent; every value on this screen is read
    /// through here.
    /// </summary>
    private string? Extra(string name) => Intent?.GetStringExtra(name);

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        // A throw while binding views skips the rest of this block, but the content and the
        // background load below still run.
        try
        {
            base.OnCreate(savedInstanceState);
            Function.ApplyLayoutDirection(this);
            SetContentView(Resource.Layout.article_detail);
            var toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            if (toolbar != null) SetSupportActionBar(toolbar);
            SupportActionBar?.SetDisplayHomeAsUpEnabled(true);

            FindViewById<MaterialTextView>(Resource.Id.tvPostTitle)!.Text = Extra("Title");
            FindViewById<MaterialTextView>(Resource.Id.tvPublished)!.Text = Extra("PubDate");
            FindViewById<MaterialTextView>(Resource.Id.tvAuthor)!.Text = Extra("Author");
            _webView = FindViewById<WebView>(Resource.Id.webView);
            _addFavorite = FindViewById<FloatingActionButton>(Resource.Id.fab_favorite);
            if (_addFavorite != null) _addFavorite.Click += (_, _) => ToggleFavorite();

            // Both images use these options: centre-cropped, a placeholder while loading and the
            // app logo if loading fails.
            var mOptions = new RequestOptions().CenterCrop().Placeholder(Resource.Drawable.te).Error(Resource.Drawable.AppLogo);
            Glide.With(this).Load(Extra("ImageFeed")).Apply(mOptions).Into(FindViewById<ImageView>(Resource.Id.ivProfilePhotoDetail));
            Glide.With(this).Load(Extra("AuthorImage")).Apply(mOptions).Into(FindViewById<CircleImageView>(Resource.Id.ivAuthorPic));
        }
        catch (Exception)
        {
            // ignored
        }

        // Not awaited: ShowContent is async void and posts the page to the UI thread once parsing
        // ends.
        ShowContent(Extra("Description"));
        // Runs on a pool thread without being awaited; Load sends each view change back through
        // MainThread.
        Task.Run(Load).ConfigureAwait(false);
    }

    private async Task Load()
    {
        try
        {
            var comments = await GetJson.GetCommentsCount(this, Extra("PostId"));
            MainThread.BeginInvokeOnMainThread(() => FindViewById<MaterialTextView>(Resource.Id.tvComments)!.Text = comments);
            // A count above zero for this PostId means the post is already saved, which sets the
            // star drawn next.
            _added = await Database.CheckExist(Extra("PostId")) > 0;
            MainThread.BeginInvokeOnMainThread(ShowFavorite);
            // Gets the list, the card around it, the category id and the current post id; a throw
            // in an earlier step means this never runs.
            await GetJson.RelatedPosts(this, FindViewById<RadListView>(Resource.Id.related_list), FindViewById<LinearLayout>(Resource.Id.related_card), Extra("CategoryId"), Extra("PostId"));
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private async void ShowContent(string? html)
    {
        try
        {
            // A null description shows the no_data string as it is; any other text first has its
            // links rewritten by Parser.ParseLinks.
            _description = html is null ? GetString(Resource.String.no_data) : (await Parser.ParseLinks(html.AsMemory())).ToString();
            // The direction comes from the content itself, so the page can read right to left
            // whatever the app's layout.
            var direction = Function.IsRtl(_description.AsMemory()) ? "RTL" : "LTR";
            // Body text is white in night mode and black otherwise, applied through an inline CSS
            // rule.
            var color = Function.Pref.GetBoolean("NightMode", false) ? "#FFFFFF" : "#000000";
            var header = $"<html><head><style type =\"text/css\">body{{color:{color};}}</style></head><body dir=\"{direction}\"></br><b><p><center>";
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The size is set before loading so the page lays out at the stored size.
                ApplyTextSize();
                _webView?.LoadDataWithBaseURL("file:///android_res", string.Concat(header, _description, Footer), "text/html", "utf-8", null);
            });
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void ApplyTextSize()
    {
        // TextSize is stored as a string with 40 as its default; if Pref is null, Convert.ToInt32
        // of a null string gives 0.
        if (_webView?.Settings != null)
            _webView.Settings.DefaultFontSize = Convert.ToInt32(Function.Pref?.GetString("TextSize", "40"));
    }

    /// <summary>
    /// Reached through the listener that FontSize receives in OnOptionsItemSelected; it reapplies
    /// the stored size to the page already shown.
    /// </summary>
    public void OnDismisClick() => ApplyTextSize();

    private void ShowFavorite()
    {
        // A filled star with a white tint when the post is saved, and an outline star tinted gold
        // otherwise.
        _addFavorite?.SetImageResource(_added ? Resource.Drawable.ic_fab_star_on : Resource.Drawable.ic_fab_star);
        if (_addFavorite != null) _addFavorite.ImageTintList = ColorStateList.ValueOf(Color.ParseColor(GetString(_added ? Resource.Color.colorWhite : Resource.Color.gold)));
    }

    private async void ToggleFavorite()
    {
        try
        {
            // When not saved, stores a favourite built from the intent extras; a PubDate that
            // won't parse becomes the current time.
            if (!_added)
            {
                await Database.AddFavorite(new Database.Favorites
                {
                    Title = Extra("Title"), Content = Extra("Description"), Image = Extra("ImageFeed"), Author = Extra("Author"),
                    AuthorPic = Extra("AuthorImage"), Category = Extra("Category"), CategoryId = Extra("CategoryId"),
                    PostId = Extra("PostId"), Published = DateTime.TryParse(Extra("PubDate"), out var date) ? date : DateTime.Now
                });
            }
            else
            {
                // Removal first looks up the row key by PostId, then deletes that row.
                await Database.DeleteOne(await Database.GetKeyByPostID(Extra("PostId")));
            }

            // Reached only when the database call returned, so a throw leaves both the flag and
            // the star unchanged.
            _added = !_added;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(this, _added ? Resource.String.added_to_fave : Resource.String.removed_from_fave, ToastLength.Long)?.Show();
                ShowFavorite();
            });
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private async void Translate()
    {
        try
        {
            // Plain text is pulled from the current HTML and translated into Arabic when the
            // layout is Arabic, otherwise into French.
            var sentences = await GetJson.TranslateText(Function.ExtractText(_description.AsMemory()), Function.IsLayoutArabic() ? "ar" : "fr");
            // Only the first result's pieces are joined, in order and with no separator; an empty
            // join leaves the page as it is.
            var text = string.Concat(sentences[0].Sentences!.Select(s => s.Trans));
            if (text.Length > 0) ShowContent(text);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        MenuInflater.Inflate(Resource.Menu.article_menu, menu);
        return true;
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        try
        {
            switch (item.ItemId)
            {
                // The toolbar's up arrow closes the screen.
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                case Resource.Id.menu_font:
                    var fontSize = new FontSize();
                    // This activity is the dialog's listener, so its OnDismisClick reapplies the
                    // text size.
                    fontSize.SetListener(this);
                    fontSize.Show(SupportFragmentManager, "FontSize");
                    return true;
                case Resource.Id.menu_comments:
                    // The Comments sheet receives the PostId extra under the key PostID.
                    new Comments { Arguments = Bundle("PostID", Extra("PostId")) }.Show(SupportFragmentManager, "Comments");
                    return true;
                case Resource.Id.menu_translate:
                    Translate();
                    return true;
            }
        }
        catch (Exception)
        {
            // ignored
        }

        // Items not handled above, or a handled item whose code threw, fall through to the base
        // handling.
        return base.OnOptionsItemSelected(item);
    }

    /// <summary>
    /// Wraps one string in a new Bundle for fragment arguments; a null value is stored as it is.
    /// </summary>
    private static Bundle Bundle(string key, string? value)
    {
        var bundle = new Bundle();
        bundle.PutString(key, value);
        return bundle;
    }
}
