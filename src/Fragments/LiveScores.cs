/*
 * Shows the matches of one football league, scraped from a web page with Jsoup and handed to
 * shared GetJson helpers that switch between a shimmer placeholder, the list and a message card.
 * OnCreateView looks up the views into static fields, subscribes to connectivity changes and
 * starts the first load. The loader, the connectivity handler and the menu provider all read those
 * static fields, so they act on the most recently inflated views. The chosen league is kept in
 * preferences under the app name plus "LeagueName", with "morocco/botola-pro" as the fallback.
 * Picking another league from the menu, or regaining internet access, starts a new load.
 */
using System.Threading.Tasks;
using Android.Gms.Ads;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Com.Telerik.Widget.List;
using Facebook.Shimmer;
using Google.Android.Material.TextView;
using AndroidX.Core.View;
using Google.Android.Material.Snackbar;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Org.JsoupLib;
using Wordpress.Helpers;

namespace Wordpress.Fragments;

public class LiveScores : Fragment
{
    /// <summary>
    /// These references are static, so every instance, the static loader and the nested menu
    /// provider share them; each OnCreateView overwrites them, and they keep pointing at the last
    /// inflated views until the next one.
    /// </summary>
    private static AdView? _mAdView;
    private static RadListView? _mRecyclerView;
    private static SlideItemAnimator? _mSlideItemAnimator;
    private static ShimmerFrameLayout? _shimmerText;
    private static LinearLayout? _cardMessage;
    private static RelativeLayout? _rootView;
    private static MaterialTextView? _txtMessage, _txtButton;
    /// <summary>
    /// Set in OnCreate and used as the context for fonts, strings and ad initialisation, and as the
    /// target of the menu's title changes.
    /// </summary>
    private static FragmentActivity? _activity;

    /// <summary>
    /// Creates the fragment with an empty argument bundle; nothing in this class reads arguments.
    /// </summary>
    public static LiveScores NewInstance()
    {
        return new LiveScores { Arguments = new Bundle() };
    }

    /// <summary>
    /// Stores the host activity and initialises the mobile ads SDK before any view exists; an
    /// exception here leaves _activity unset or holding its earlier value.
    /// </summary>
    public override void OnCreate(Bundle? savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
            _activity = RequireActivity();
            MobileAds.Initialize(_activity);
            HasOptionsMenu = true;
        }
        catch (Exception)
        {
        }
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // Inflating with a null parent means the view is not attached here; the fragment manager
        // attaches the returned view.
        var view = inflater.Inflate(Resource.Layout.FragmentMatches, null!);
        _rootView = view.FindViewById<RelativeLayout>(Resource.Id.root_view);
        _mRecyclerView = view.FindViewById<RadListView>(Resource.Id.recyclerView);
        _mAdView = view.FindViewById<AdView>(Resource.Id.adView);
        _shimmerText = view.FindViewById<ShimmerFrameLayout>(Resource.Id.shimmerText);
        _cardMessage = view.FindViewById<LinearLayout>(Resource.Id.cardMessage);
        _txtMessage = view.FindViewById<MaterialTextView>(Resource.Id.txtMessage);
        _txtButton = view.FindViewById<MaterialTextView>(Resource.Id.txtButton);

        _txtMessage?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), _activity?.GetString(Resource.String.font_end)), TypefaceStyle.Bold);
        _txtButton?.SetTypeface(Function.GetFont(_activity, "Omar".AsMemory(), _activity?.GetString(Resource.String.font_end)), TypefaceStyle.Bold);

        _mSlideItemAnimator = new SlideItemAnimator();
        _mRecyclerView?.SetLayoutManager(new LinearLayoutManager(_activity));
        _mRecyclerView?.SetItemAnimator(_mSlideItemAnimator);
        var fadeItemAnimator = new FadeItemAnimator();
        _mRecyclerView?.SetItemAnimator(fadeItemAnimator);
        if (_mRecyclerView != null) _mRecyclerView.HasFixedSize = true;
        // The handler is removed in OnDestroy. A view created again for the same fragment takes
        // its earlier subscription off first, so each fragment reloads once per reconnection.
        Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        try
        {
            // Starts the first load for the stored league, handing GetJson.RunTask the loader and
            // the same three views that the loader's own UI updates use.
            GetJson.RunTask(() => LiveScoresData(), _shimmerText, _mRecyclerView, _cardMessage);
        }
        catch (Exception)
        {
        }

        Function.AddBannerAd(_mAdView!);
        // OnCreateView runs on the UI thread, so RunOnUiThread runs this visibility change at once
        // instead of queuing it.
        _activity?.RunOnUiThread(() => { _mAdView.Visibility = ViewStates.Visible; });

        return view;
    }

    /// <summary>
    /// Runs one load. When the connectivity check passes, it fetches the matches and passes them to
    /// GetJson.UpdateUi with the shared views. Otherwise it hides the shimmer and the list, and
    /// shows the message card with the Lbl_VPN text and its button. The offline branch posts its
    /// view changes to the main thread because the thread this method runs on is set by whoever
    /// invokes it.
    /// </summary>
    private static async Task LiveScoresData()
    {
        try
        {
            if (Function.IsNotConnected() == false)
            {
                // After ConfigureAwait(false) the rest of this method does not return to the UI
                // thread, so UpdateUi is called on whatever thread finished the fetch.
                var list = await GetLiveScores().ConfigureAwait(false);
                GetJson.UpdateUi(_activity, "S", list, _shimmerText, _mRecyclerView, _cardMessage);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    GetJson.UIupdater(_shimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Gone, _cardMessage,
                        ViewStates.Visible);
                    // These lookups assume _cardMessage is non-null and holds both txtMessage and
                    // txtButton.
                    _cardMessage.FindViewById<MaterialTextView>(Resource.Id.txtMessage).Text =
                        _activity?.GetString(Resource.String.Lbl_VPN);
                    _cardMessage.FindViewById<MaterialTextView>(Resource.Id.txtButton).Visibility = ViewStates.Visible;
                });
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Scrapes up to 30 matches for the stored league on a thread-pool thread and returns them in a
    /// new list. Any exception, from the preference read, the network request or the parse, yields
    /// an empty list instead, so callers get neither null nor an exception from here.
    /// </summary>
    private static async Task<List<LiveScoreModel>> GetLiveScores()
    {
        List<LiveScoreModel> list;
        try
        {
            list = await Task.Run(() =>
            {
                // Every load fills a list of its own, so two loads running at once (say from a
                // reconnect and a league change) never clear or fill the same list, nor the one
                // that the adapter on screen holds.
                var liveScoreList = new List<LiveScoreModel>();

                // The stored value is inserted as the path before /matches; with no stored value
                // the fallback league is used, and if Function.Pref is null the segment becomes
                // empty.
                var league = Function.Pref?.GetString(AppInfo.Name + "LeagueName", "morocco/botola-pro");
                // Get blocks while it downloads and parses the page, which is why this runs inside
                // Task.Run. The selector class^=match_item matches divs whose whole class
                // attribute starts with match_item, so a div that lists another class first is not
                // picked up.
                var matchItems = Jsoup.Connect($"https://timekora.com/{league}/matches")
                            .Get()
                            .Select("div[class^=match_item]");

                // The bound is the smaller of the block count and 30: 45 blocks give rows 0 to 29,
                // 12 blocks give rows 0 to 11, and no blocks give an empty list.
                for (int i = 0; i < (matchItems.Size() > 30 ? 30 : matchItems.Size()); i++)
                {
                    // Each field is picked inside match block i, so a block missing an element
                    // leaves that field empty in its own row and shifts nothing in later rows.
                    var teamOne = matchItems.Eq(i).Select("td[class=awayTeam]").Text().AsMemory();

                    // [class=x] needs the class attribute to equal x exactly, so a cell carrying
                    // an extra class yields empty text.
                    var teamTwo = matchItems.Eq(i).Select("td[class=homeTeam]").Text().AsMemory();

                    // If a block holds several matching elements, Text() joins their texts with
                    // spaces into one field.
                    var matchTime = matchItems.Eq(i).Select("div[class=small_display_box]").Text().AsMemory();

                    var matchDate = matchItems.Eq(i).Select("span[class=startDate]").Text().AsMemory();

                    var matchStadium = matchItems.Eq(i).Select("span[class=Location]").Text().AsMemory();

                    // Here ^= needs the class attribute to begin with "eventStatus match_time", so
                    // further classes after it still match.
                    var outCome = matchItems.Eq(i).Select("span[class^=eventStatus match_time]").Text().AsMemory();

                    // If the block has no such image, First() gives null and the picture is left
                    // empty; the row is still built and kept.
                    var teamOnePic = (matchItems.Eq(i).Select("img[class=visible-xs]").First()?.AbsUrl("src") ?? "").AsMemory();

                    // The home image is found by its place inside the homeTeam cell rather than by
                    // class; AbsUrl resolves a relative src against the page address.
                    var teamTwoPic = (matchItems.Eq(i).Select("td.homeTeam > a > img").First()?.AbsUrl("src") ?? "").AsMemory();

                    // A missing link or an empty href becomes an empty link, so the item is still
                    // built and kept.
                    var detailsLink = (matchItems.Eq(i).Select("td[class=awayTeam] > a").First()?.AbsUrl("href") ?? "").AsMemory();

                    // TeamOne takes the awayTeam cell and TeamTwo the homeTeam cell; the link
                    // comes from the awayTeam cell.
                    var item = new LiveScoreModel
                    {
                        TeamOne = teamOne,
                        TeamTwo = teamTwo,
                        MatchTime = matchTime,
                        MatchDate = matchDate,
                        MatchStadium = matchStadium,
                        OutCome = outCome,
                        TeamOnePic = teamOnePic,
                        TeamTwoPic = teamTwoPic,
                        DetailsLink = detailsLink
                    };
                    // List.Contains compares with LiveScoreModel's default equality, so only rows
                    // equal under that comparison to an earlier one are dropped.
                    if (!liveScoreList.Contains(item)) liveScoreList.Add(item);
                }

                return liveScoreList;
            }).ConfigureAwait(false);
        }
        catch (Exception)
        {
            list = new List<LiveScoreModel>();
        }

        return list;
    }

    /// <summary>
    /// Reacts only when access becomes full internet; other states, such as local or none, are
    /// ignored. Inside the posted block it shows a short snackbar over the root view and falls back
    /// to a long toast if that throws. The reload then starts on the main thread, after the
    /// message.
    /// </summary>
    private void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        var networkAccess = Connectivity.NetworkAccess;
        if (networkAccess != NetworkAccess.Internet) return;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                if (_rootView != null)
                    Snackbar.Make(_rootView, Resource.String.No_Internet, Snackbar.LengthShort).Show();
            }
            catch (Exception)
            {
                Toast.MakeText(_activity, Resource.String.No_Internet, ToastLength.Long)?.Show();
            }
            
            GetJson.RunTask(() => LiveScoresData(), _shimmerText, _mRecyclerView, _cardMessage);
        });
    }

    /// <summary>
    /// Unsubscribing pairs with the subscription in OnCreateView; the ad destroyed is the one in
    /// the static field, which belongs to the most recently inflated view.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        try
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            _mAdView?.Destroy();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Resumes the banner in step with the fragment, mirroring the pause in OnPause.
    /// </summary>
    public override void OnResume()
    {
        base.OnResume();
        try
        {
            _mAdView?.Resume();
        }
        catch (Exception)
        {
        }
    }

    public override void OnPause()
    {
        base.OnPause();
        try
        {
            _mAdView?.Pause();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Marks the menu entry for the stored league so the menu opens showing the current choice; a
    /// stored value outside these cases, or a null menu, checks no entry.
    /// </summary>
    private static void SetChecked(IMenu? menu)
    {
        try
        {
            var league = Function.Pref?.GetString(AppInfo.Name + "LeagueName", "morocco/botola-pro");

            // league is already a string, so ToString returns it unchanged; a null league matches
            // no case.
            switch (league?.ToString())
            {
                case "morocco/cup":
                    menu?.FindItem(Resource.Id.Cupmenu)?.SetChecked(true);
                    break;
                case "morocco/botola-pro":
                    menu?.FindItem(Resource.Id.botolaProMenu)?.SetChecked(true);
                    break;
                case "morocco/botola-2":
                    menu?.FindItem(Resource.Id.botlandIIMenu)?.SetChecked(true);
                    break;
                case "europe/uefa-champions-league":
                    menu?.FindItem(Resource.Id.UefaLidigMenu)?.SetChecked(true);
                    break;
                case "england/premier-league":
                    menu?.FindItem(Resource.Id.englMenu)?.SetChecked(true);
                    break;
                case "spain/la-liga":
                    menu?.FindItem(Resource.Id.spainMenu)?.SetChecked(true);
                    break;
                case "italy/serie-a":
                    menu?.FindItem(Resource.Id.italyMenu)?.SetChecked(true);
                    break;
                case "germany/bundesliga":
                    menu?.FindItem(Resource.Id.BundMenu)?.SetChecked(true);
                    break;
                case "france/ligue-1":
                    menu?.FindItem(Resource.Id.France1Menu)?.SetChecked(true);
                    break;
                case "netherlands/eredivisie":
                    menu?.FindItem(Resource.Id.KSBMenu)?.SetChecked(true);
                    break;
                case "world/world-cup":
                    menu?.FindItem(Resource.Id.WorldCupMenu)?.SetChecked(true);
                    break;
                case "world/fifa-club-world-cup":
                    menu?.FindItem(Resource.Id.WorldClubMenu)?.SetChecked(true);
                    break;
                case "world/arab-club-champions-cup":
                    menu?.FindItem(Resource.Id.ArabClubMenu)?.SetChecked(true);
                    break;
                case "africa/africa-cup-of-nations":
                    menu?.FindItem(Resource.Id.AfricaMenu)?.SetChecked(true);
                    break;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Menu provider registered in OnViewCreated. It keeps no state of its own: it reads and writes
    /// the stored league and starts reloads through the fragment's static fields.
    /// </summary>
    private class ShowMenu : Java.Lang.Object, IMenuProvider
    {
        public void OnCreateMenu(IMenu? menu, MenuInflater? inflater)
        {
            try
            {
                // Clearing first removes any entries already in the menu before the league menu is
                // inflated and its current entry checked.
                menu?.Clear();
                inflater?.Inflate(Resource.Menu.menuTopLiveScore, menu);
                SetChecked(menu);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each league entry sets the activity title and stores its league path. The value read
        /// before the switch is compared with the one read after, and a load starts only when they
        /// differ, so picking the league already shown changes the title but loads nothing.
        /// Returning false reports the selection as not consumed.
        /// </summary>
        public bool OnMenuItemSelected(IMenuItem item)
        {
            var league = Function.Pref?.GetString(AppInfo.Name + "LeagueName", "morocco/botola-pro");
            switch (item?.ItemId)
            {
                case Resource.Id.Cupmenu:
                    // Title is assigned through a plain member access, so this relies on _activity
                    // having been set in OnCreate.
                    _activity.Title = _activity?.GetString(Resource.String.MOROCCO_CUP);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "morocco/cup");
                        // Apply updates the in-memory preferences at once and writes to disk in
                        // the background, so the read at the end of this method already sees the
                        // new value.
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.botolaProMenu:
                    _activity.Title = _activity?.GetString(Resource.String.MOROCCO_BOTOLA_PRO);

                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "morocco/botola-pro");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case Resource.Id.botlandIIMenu:
                    _activity.Title = _activity?.GetString(Resource.String.MOROCCO_BOTOLA_2);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "morocco/botola-2");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.UefaLidigMenu:
                    _activity.Title = _activity?.GetString(Resource.String.Europe_uefa_champions_league);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "europe/uefa-champions-league");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.englMenu:
                    _activity.Title = _activity?.GetString(Resource.String.English_premier_league);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "england/premier-league");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.spainMenu:
                    _activity.Title = _activity?.GetString(Resource.String.Spain_la_liga);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "spain/la-liga");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.italyMenu:
                    _activity.Title = _activity?.GetString(Resource.String.Italy_serie_a);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "italy/serie-a");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.BundMenu:
                    _activity.Title = _activity?.GetString(Resource.String.Germany_bundesliga);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "germany/bundesliga");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.France1Menu:
                    _activity.Title = _activity?.GetString(Resource.String.France_ligue_1);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "france/ligue-1");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.KSBMenu:
                    _activity.Title = _activity?.GetString(Resource.String.Netherlands_eredivisie);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "netherlands/eredivisie");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.WorldCupMenu:
                    _activity.Title = _activity?.GetString(Resource.String.World_world_cup);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "world/world-cup");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.WorldClubMenu:
                    _activity.Title = _activity?.GetString(Resource.String.World_fifa_club_world_cup);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "world/fifa-club-world-cup");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.ArabClubMenu:
                    _activity.Title = _activity?.GetString(Resource.String.World_arab_club_champions_cup);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "world/arab-club-champions-cup");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
                case Resource.Id.AfricaMenu:
                    _activity.Title = _activity?.GetString(Resource.String.Africa_africa_cup_of_nations);
                    try
                    {
                        var editor = Function.Pref?.Edit();
                        editor?.PutString(AppInfo.Name + "LeagueName", "africa/africa-cup-of-nations");
                        editor?.Apply();
                    }
                    catch (Exception)
                    {
                    }

                    break;
            }

            // The picked item is checked even when its id matched no league case.
            item?.SetChecked(true);
            try
            {
                // For example, with "morocco/botola-pro" stored and the Spain entry picked, league
                // is "morocco/botola-pro" and newLeague is "spain/la-liga", so a load starts;
                // picking Spain again compares equal and skips it. A null on either side becomes
                // an empty string before comparing.
                var newLeague = Function.Pref?.GetString(AppInfo.Name + "LeagueName", "morocco/botola-pro");
                if (!(newLeague ?? "").Equals(league ?? ""))
                    GetJson.RunTask(LiveScoresData, _shimmerText, _mRecyclerView, _cardMessage);
            }

            catch (Exception)
            {
            }

            return false;
        }
    }

    /// <summary>
    /// The menu provider follows the view lifecycle: it takes part only while the view is resumed
    /// and is removed when the view is destroyed.
    /// </summary>
    public override void OnViewCreated(View view, Bundle? savedInstanceState)
    {
        base.OnViewCreated(view, savedInstanceState);
        try
        {
            // A new ShowMenu is made for each created view and tied to that view's lifecycle, so
            // providers do not pile up when the view is created again.
            RequireActivity().AddMenuProvider(new ShowMenu(), ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);
        }
        catch (Exception)
        {
        }
    }
}
