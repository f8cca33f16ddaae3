/*
 * Fills the about screen's three text views with the app name, the version after its label, and
 * the site string; any exception while filling them is swallowed, so the inflated view is still
 * returned.
 */
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Google.Android.Material.TextView;
using Microsoft.Maui.ApplicationModel;

namespace Wordpress.Fragments;

/// <summary>
/// About screen: the app's name and version, as the manifest gives them, and the site it reads.
/// </summary>
public class AboutUs : Fragment
{
    public static AboutUs NewInstance()
    {
        return new AboutUs { Arguments = new Bundle() };
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var view = inflater?.Inflate(Resource.Layout.about_us, null);
        // A missing view id throws at its line, so that text and the ones after it keep the
        // layout's values.
        try
        {
            view!.FindViewById<MaterialTextView>(Resource.Id.about_name)!.Text = AppInfo.Name;
            view.FindViewById<MaterialTextView>(Resource.Id.about_version)!.Text = $"{GetString(Resource.String.about_version)} {AppInfo.VersionString}";
            view.FindViewById<MaterialTextView>(Resource.Id.about_site)!.Text = GetString(Resource.String.site_domaine);
        }
        catch (Exception)
        {
            // ignored
        }

        return view;
    }
}
