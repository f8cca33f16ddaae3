/*
 * Shows a video description in a bottom sheet by wrapping the "VidDescription" argument in a
 * right-to-left HTML page and loading it into a web view. The text colour follows the NightMode
 * preference: white when it is set, black otherwise.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Google.Android.Material.BottomSheet;
using Wordpress.Helpers;

namespace Wordpress.Fragments;

public class VidDescription : BottomSheetDialogFragment
{
    private const string Footer = "</b></center></body></html>";
    private ReadOnlyMemory<char>? _header;
    private ReadOnlyMemory<char>? _color;
    private WebView _wv;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater?.Inflate(Resource.Layout.VidDescriptionLayout, null);

        _wv = view?.FindViewById<WebView>(Resource.Id.descWebView);

        _color = (Function.Pref.GetBoolean("NightMode", false) ? "#FFFFFF" : "#000000").AsMemory();

        // The header opens a centred bold block that Footer closes, so the description sits
        // between them.
        _header =
            $"<html><head><style type =\"text/css\">body{{color:{_color};}}</style></head><body dir=\"rtl\"><center><h1>وصــف الفيديو</h1></br><b>"
                .AsMemory();

        if (_wv == null) return view;

        _wv?.SetBackgroundColor(Color.ParseColor(Resources.GetString(Resource.Color.colorPrimary)));

        // The description is inserted as raw HTML, so any markup it contains is rendered rather
        // than shown as text.
        _wv?.LoadDataWithBaseURL(null, $"{_header}{Arguments.GetString("VidDescription")}{Footer}", "text/html", "utf-8",
            null);

        return view;
    }
}
