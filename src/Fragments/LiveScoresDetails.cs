/*
 * Shows one live match in a bottom sheet. Team names, result and logos come from the fragment
 * arguments, while statistics, a two-bar possession chart and event cards are scraped with Jsoup
 * from the page at the "DetailsLink" argument. Views, the activity and the parsed page sit in
 * static fields. OnCreate must set the activity and OnCreateView must bind the views before the
 * static GetLiveScores runs in the background and posts its results to the main thread. A
 * connectivity handler reruns the scrape when internet returns, and a preference counter triggers
 * interstitial ads. ScoreDetailsAdapter draws the event rows.
 */
using Android.App;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.App;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextView;
using Me.ITheBK;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Org.JsoupLib;
using Org.JsoupLib.Nodes;
using Wordpress.Helpers;
using static Wordpress.Helpers.Function;
using Exception = System.Exception;

namespace Wordpress.Fragments;

public class LiveScoresDetails : BottomSheetDialogFragment
{
    /// <summary>
    /// These view and state fields are static, so every instance shares them: each OnCreateView
    /// overwrites them with its own views, and the static GetLiveScores writes to whichever views
    /// were bound last.
    /// </summary>
    private static LinearLayout acquisitionLayout, cardMessage;
    private static TableLayout tableLayout;
    private static FragmentActivity _activity;
    private static ImageView TeamOnePic, TeamTwoPic;
    private static MaterialTextView TeamOne, TeamTwo,
        Outcome,
        txt_Serous_attacksOne, txt_Serous_attacksTwo,
        txt_AttacksOne, txt_AttacksTwo,
        txt_ErrorsOne, txt_ErrorsTwo,
        txt_Infiltration_casesOne, txt_Infiltration_casesTwo,
        txt_Corner_kicksOne, txt_Corner_kicksTwo,
        txt_Shots_on_goalOne, txt_Shots_on_goalTwo, txtMessege;

    /// <summary>
    /// Set from the "DetailsLink" argument in OnCreateView before the scrape starts; GetLiveScores
    /// reads it on the first load and again on every reload after reconnecting.
    /// </summary>
    private static ReadOnlyMemory<char>? detailsLink;

    private static BarChart barChart;
    private static ReadOnlyMemory<char>? pullLeft, pullRight;
    private static RecyclerView moreDataRecycler;
    /// <summary>
    /// Parsed page shared between the two stages of GetLiveScores: the first stage assigns it and
    /// the event-card stage reads it afterwards.
    /// </summary>
    private static Document doc;

    /// <summary>
    /// OnCreateView reads the keys DetailsLink, TeamOne, TeamTwo, Outcome, TeamOnePic and
    /// TeamTwoPic from this bundle, so they must be put into it before the view is created.
    /// </summary>
    public static LiveScoresDetails NewInstance()
    {
        return new LiveScoresDetails { Arguments = new Bundle() };
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
        try
        {
            // The night mode comes from the "NightMode" preference, defaulting to off, and is set
            // before base.OnCreate runs.
            AppCompatDelegate.DefaultNightMode = Pref.GetBoolean("NightMode", false)
                ? AppCompatDelegate.ModeNightYes
                : AppCompatDelegate.ModeNightNo;

            base.OnCreate(savedInstanceState);
        }
        catch (Exception e)
        {
        }

        try
        {
            // Set here, before OnCreateView, which uses it for the font and image loading; the
            // static scrape, the ad callback and the adapter also read it.
            _activity = RequireActivity();

            MobileAds.Initialize(_activity);

            HasOptionsMenu = true;
        }
        catch (Exception e)
        {
        }
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // Inflated without a parent; the view is returned at the end, and a null inflater gives a
        // null view.
        var view = inflater?.Inflate(Resource.Layout.LiveScores_Details, null);

        TeamOne = view?.FindViewById<MaterialTextView>(Resource.Id.tvTeamOne);
        TeamTwo = view?.FindViewById<MaterialTextView>(Resource.Id.tvTeamTwo);

        Outcome = view?.FindViewById<MaterialTextView>(Resource.Id.txtResult);
        TeamOnePic = view?.FindViewById<ImageView>(Resource.Id.TeamOneImage);
        TeamTwoPic = view?.FindViewById<ImageView>(Resource.Id.TeamTwoImage);
        barChart = view?.FindViewById<BarChart>(Resource.Id.barChart);

        txt_AttacksOne = view?.FindViewById<MaterialTextView>(Resource.Id.txt_AttacksOne);
        txt_AttacksTwo = view?.FindViewById<MaterialTextView>(Resource.Id.txt_AttacksTwo);

        txt_Serous_attacksOne = view?.FindViewById<MaterialTextView>(Resource.Id.txt_Serous_attacksOne);
        txt_Serous_attacksTwo = view?.FindViewById<MaterialTextView>(Resource.Id.txt_Serous_attacksTwo);

        txt_ErrorsOne = view?.FindViewById<MaterialTextView>(Resource.Id.txt_ErrorsOne);
        txt_ErrorsTwo = view?.FindViewById<MaterialTextView>(Resource.Id.txt_ErrorsTwo);

        txt_Infiltration_casesOne = view?.FindViewById<MaterialTextView>(Resource.Id.txt_Infiltration_casesOne);
        txt_Infiltration_casesTwo = view?.FindViewById<MaterialTextView>(Resource.Id.txt_Infiltration_casesTwo);

        txt_Corner_kicksOne = view?.FindViewById<MaterialTextView>(Resource.Id.txt_Corner_kicksOne);
        txt_Corner_kicksTwo = view?.FindViewById<MaterialTextView>(Resource.Id.txt_Corner_kicksTwo);

        txt_Shots_on_goalOne = view?.FindViewById<MaterialTextView>(Resource.Id.txt_Shots_on_goalOne);
        txt_Shots_on_goalTwo = view?.FindViewById<MaterialTextView>(Resource.Id.txt_Shots_on_goalTwo);

        tableLayout = view?.FindViewById<TableLayout>(Resource.Id.tableLayout);
        acquisitionLayout = view?.FindViewById<LinearLayout>(Resource.Id.Acquisition);
        cardMessage = view?.FindViewById<LinearLayout>(Resource.Id.CardMessage);

        txtMessege = view?.FindViewById<MaterialTextView>(Resource.Id.txtMessege);

        // The message text uses the font that Function.GetFont returns for "Omar" and the
        // font_path string, in bold.
        txtMessege?.SetTypeface(
            Function.GetFont(_activity, "Omar".AsMemory(), _activity?.GetString(Resource.String.font_path)),
            TypefaceStyle.Bold);

        // Possession values are percentages, so a maximum of 100 lets a value of 58 fill 58 of the
        // chart's 100 units.
        barChart.BarMaxValue = 100;
        moreDataRecycler = view?.FindViewById<RecyclerView>(Resource.Id.ScoreDetailRecycler);

        if (moreDataRecycler != null) moreDataRecycler.HasFixedSize = true;

        try
        {
            // Any failure while loading this link is caught inside GetLiveScores rather than here.
            detailsLink = Arguments?.GetString("DetailsLink").AsMemory();

            TeamOne.Text = Arguments?.GetString("TeamOne");
            TeamTwo.Text = Arguments?.GetString("TeamTwo");
            Outcome.Text = Arguments?.GetString("Outcome");


            // Logos are loaded on the main thread, where Glide's Into must target its views; the
            // placeholder shows while loading and the error drawable when a load fails.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var options = new RequestOptions()
                    .CenterCrop()
                    .Placeholder(Resource.Drawable.Placeholder)
                    .Error(Resource.Drawable.Error);

                Glide.With(_activity ?? Platform.AppContext)
                    .Load(Arguments?.GetString("TeamOnePic"))
                    .Apply(options)
                    .Into(TeamOnePic);

                Glide.With(_activity ?? Platform.AppContext)
                    .Load(Arguments?.GetString("TeamTwoPic"))
                    .Apply(options)
                    .Into(TeamTwoPic);
            });
            
            // The scrape is started without being awaited; its results reach the views only
            // through main-thread posts inside GetLiveScores.
            _ = Task.Run(() => GetLiveScores()).ConfigureAwait(false);
        }
        catch (Exception e)
        {
        }

        // Subscribed on each view creation and removed in OnDestroy.
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

        try
        {
            // AdsCount counts openings: below 5 it is incremented, and when it reads 5 an
            // interstitial is requested and the counter is reset to 1. Starting from 0, the sixth
            // opening shows the first ad; after the reset, four openings raise it from 1 to 5, so
            // every fifth opening shows one.
            if (Pref.GetInt("AdsCount", 0) == 5)
            {
                _ = Task.Run(() =>
                    {
                        try
                        {
                            AddInstertitialAd();
                        }
                        catch (Exception e)
                        {
                        }

                        try
                        {
                            var edit = Pref?.Edit();
                            edit?.PutInt("AdsCount", 1);
                            edit?.Apply();
                        }
                        catch (Exception e)
                        {
                        }
                    })
                    .ConfigureAwait(false);
            }
            else
            {
                try
                {
                    var edit = Pref?.Edit();
                    edit?.PutInt("AdsCount", Pref.GetInt("AdsCount", 0) + 1);
                    edit?.Apply();
                }
                catch (Exception e)
                {
                }
            }
        }
        catch (Exception e)
        {
        }

        return view;
    }

    /// <summary>
    /// Loads the page in two background stages. The first fetches and parses it into doc, then
    /// posts two main-thread updates: the statistic texts and the possession bars. The second
    /// starts only after the first completes, builds the event-card list from doc and posts a new
    /// adapter. An exception in the first stage skips the second through the outer catch, while a
    /// failure in the second only hides the event list.
    /// </summary>
    private static async Task GetLiveScores()
    {
        try
        {
            await Task.Run(() =>
            {
                doc = Jsoup
                    .Connect(detailsLink.ToString()).Get();

                // Selecting pull-right or pull-left across all stats items gives one flat list per
                // side, indexed in page order.
                var items = doc.Select("li[class=stats_item]");
                // Possession comes from the first progress bar only, on both sides. The value keeps
                // its percent sign, for example "58%", which is stripped before parsing.
                var pullLeft =
                    doc.Select("div[class=progressbar]")
                        .First()
                        .Select("b[class^=pull-left]").Text().AsMemory();
                var pullRight =
                    doc.Select("div[class=progressbar]")
                        .First()
                        .Select("b[class^=pull-right]")
                        .Text().AsMemory();

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Index 1 is the first statistic shown, and index 0 is never read. When
                        // its right-hand value is empty, the whole table is hidden and nothing is
                        // filled.
                        if (string.IsNullOrEmpty(items.Select("b[class^=pull-right]").Eq(1).Text()))
                        {
                            if (tableLayout != null)
                                tableLayout.Visibility = ViewStates.Gone;
                            return;
                        }

                        // Right-hand values go to team one and left-hand values to team two,
                        // matching the possession bars below, where pullRight carries TeamOne's
                        // name and pullLeft TeamTwo's. Indexes 1 to 6 map in page order to
                        // attacks, serious attacks, errors, infiltration cases, corner kicks and
                        // shots on goal.
                        txt_AttacksOne.Text = items.Select("b[class^=pull-right]").Eq(1).Text();
                        txt_AttacksTwo.Text = items.Select("b[class^=pull-left]").Eq(1).Text();

                        txt_Serous_attacksOne.Text = items.Select("b[class^=pull-right]").Eq(2).Text();
                        txt_Serous_attacksTwo.Text = items.Select("b[class^=pull-left]").Eq(2).Text();

                        txt_ErrorsOne.Text = items.Select("b[class^=pull-right]").Eq(3).Text();
                        txt_ErrorsTwo.Text = items.Select("b[class^=pull-left]").Eq(3).Text();

                        txt_Infiltration_casesOne.Text = items.Select("b[class^=pull-right]").Eq(4).Text();
                        txt_Infiltration_casesTwo.Text = items.Select("b[class^=pull-left]").Eq(4).Text();

                        txt_Corner_kicksOne.Text = items.Select("b[class^=pull-right]").Eq(5).Text();
                        txt_Corner_kicksTwo.Text = items.Select("b[class^=pull-left]").Eq(5).Text();

                        txt_Shots_on_goalOne.Text = items.Select("b[class^=pull-right]").Eq(6).Text();
                        txt_Shots_on_goalTwo.Text = items.Select("b[class^=pull-left]").Eq(6).Text();
                    }
                    catch (Exception e)
                    {
                        // Any failure while filling hides the whole table, including values
                        // already set.
                        if (tableLayout != null)
                            tableLayout.Visibility = ViewStates.Gone;
                    }
                });

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Example: pullLeft "58%" becomes "58" and parses to 58, drawn in team
                        // two's colour with a label of team two's name followed by 58%. A value
                        // without digits makes int.Parse throw, and the catch hides the possession
                        // section.
                        var bar1 = new BarChartModel
                        {
                            BarValue = int.Parse(pullLeft.ToString().Replace("%", string.Empty)),
                            BarColor = (int)Color.ParseColor(_activity?.GetString(Resource.String.color_team_Two)),
                            BarTag = null,
                            BarText = $" {TeamTwo.Text} : {pullLeft}"
                        };
                        barChart?.AddBar(bar1);

                        var bar2 = new BarChartModel
                        {
                            BarValue = int.Parse(pullRight.ToString().Replace("%", string.Empty)),
                            BarColor = (int)Color.ParseColor(_activity?.GetString(Resource.String.color_team_One)),
                            BarTag = null,
                            BarText = $" {TeamOne.Text} : {pullRight}"
                        };
                        barChart?.AddBar(bar2);
                    }
                    catch (Exception e)
                    {
                        // If the second bar fails, the first may already be on the chart; hiding
                        // the whole section covers that case.
                        if (acquisitionLayout != null)
                            acquisitionLayout.Visibility = ViewStates.Gone;
                    }
                });
            }).ConfigureAwait(false);

            try
            {
                await Task.Run(() =>
                    {
                        // Every load builds a list of its own, so a reload after reconnecting
                        // rebuilds it instead of appending to it, and no load changes the list
                        // that another load fills or the adapter on screen holds.
                        var moreScoreList = new List<MatchTimeCard>();

                        // Every element whose class starts with "cards" is one event card, read in
                        // page order.
                        var cards = doc?.Select("div[class^=cards]");

                        // At most 40 event cards are read. When cards is null, comparing with the
                        // null count is false, so the loop does not run.
                        for (var i = 0; i < (cards != null && cards.Size() > 40 ? 40 : cards?.Size()); i++)
                        {
                            // Each field is picked inside card i, so a card without a symbol image
                            // gets no image and the later cards keep their own.
                            var image = cards?.Eq(i).Select("div[class^=symbol] > img").First()?.AbsUrl("src").AsMemory();
                            var playerName = cards?.Eq(i).Select("div[class^=player_name]");

                            var playerNames = ReadOnlyMemory<char>.Empty;
                            // The minute text is a fixed label followed by the card's
                            // number_circle text; cards is not null here because the loop only
                            // runs when it has a count.
                            var minute = ("الدقيقة : " + cards.Eq(i).Select("div[class=number_circle]").Text()).AsMemory();
                            try
                            {
                                // The texts of the card's first two links are joined with a
                                // newline; if that throws, only the first link's text is kept.
                                playerNames = (playerName.Select("a").Eq(0).Text() + "\n" + playerName.Select("a").Eq(1).Text())
                                    .AsMemory();
                            }
                            catch (Exception e)
                            {
                                playerNames = playerName.Select("a").Eq(0).Text().AsMemory();
                            }
                            finally
                            {
                                // Built in finally, so a row is added whether or not both names
                                // could be read.
                                var card = new MatchTimeCard
                                {
                                    mSymbol = image,
                                    mPlayerName = playerNames.ToString().AsMemory(),
                                    mTimeCard = minute
                                };

                                if (!moreScoreList.Contains(card)) moreScoreList.Add(card);
                            }
                        }

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // A fresh adapter replaces any list from an earlier load, and its
                            // layout manager is set with it.
                            var adapter = new ScoreDetailsAdapter(_activity, moreScoreList);
                            moreDataRecycler?.SetAdapter(adapter);
                            moreDataRecycler?.SetLayoutManager(new LinearLayoutManager(_activity));
                        });
                    })
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // A failure while building the cards hides the event list; the statistics and
                // chart stay as already posted.
                if (moreDataRecycler != null)
                    moreDataRecycler.Visibility = ViewStates.Gone;
            }
        }

        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Fires on any connectivity change, but only a change to internet access reloads: it shows a
    /// toast and reruns the whole scrape, which fetches the page again and replaces the event list.
    /// </summary>
    private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(_activity, Resource.String.text_alert_connected, ToastLength.Long)?.Show();
                _ = Task.Run(() => GetLiveScores());
            });
    }

    public override void OnDestroy()
    {
        try
        {
            base.OnDestroy();
            // The event is static, so until this handler is removed the fragment stays reachable
            // from it and further changes would still rerun the scrape.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }
        catch (Exception e)
        {
        }
    }

    public override void OnResume()
    {
        try
        {
            base.OnResume();
        }
        catch (Exception e)
        {
        }
    }

    public override void OnPause()
    {
        try
        {
            base.OnPause();
        }
        catch (Exception e)
        {
        }
    }

    public override void OnDetach()
    {
        try
        {
            base.OnDetach();
            // On detach the activity title becomes the menu_comments string, and the fragment
            // stored under "LiveScoreDetailsTag" is removed from the activity's fragment manager
            // if it is still there.
            _activity.Title = _activity.GetString(Resource.String.menu_comments);
        }
        catch (Exception e)
        {
        }

        try
        {
            var myFragment = _activity?.SupportFragmentManager?.FindFragmentByTag("LiveScoreDetailsTag");
            if (myFragment != null) _activity?.SupportFragmentManager.BeginTransaction().Remove(myFragment).Commit();
        }
        catch (Exception e)
        {
        }
    }

    #region Admob

    /*
       Official docs at:
       https://developers.google.com/admob/android/interstitial
    */
    private void AddInstertitialAd()
    {
        // Posted to the main thread because this is called from a background task in OnCreateView;
        // GetString goes through the fragment, so the fragment must still be attached when the
        // post runs.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            InterstitialAd.Load(_activity, GetString(Resource.String.Instertitial_Ad_Id), new AdRequest.Builder().Build(),
                new InterstitialCallbackinherit());
        });
    }

    /// <summary>
    /// Shows the interstitial as soon as it loads, on the shared static _activity.
    /// </summary>
    private class InterstitialCallbackinherit : InterstitialCallback
    {
        public override void OnAdLoaded(InterstitialAd interstitialAd)
        {
            interstitialAd.Show(_activity);
            base.OnAdLoaded(interstitialAd);
        }
    }

    #endregion
}

/// <summary>
/// Binds one match's event cards to rows of ScoreDetails_Row; the list passed in is kept as is, so
/// ItemCount follows its current size.
/// </summary>
public class ScoreDetailsAdapter : RecyclerView.Adapter
{
    public List<MatchTimeCard> mScoreDetails;
    private readonly FragmentActivity _context;

    public ScoreDetailsAdapter(FragmentActivity context, List<MatchTimeCard> scoreDetails)
    {
        mScoreDetails = scoreDetails;

        _context = context;
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        return new ScoreDetailViewHolder(
            LayoutInflater.From(parent?.Context)?.Inflate(Resource.Layout.ScoreDetails_Row, parent, false));
    }

    /// <summary>
    /// Texts are set right away, while the symbol image and goal styling are posted to the main
    /// thread. Hyphens in the player text become line breaks, so "A-B" shows on two lines,
    /// alongside the newline already joining two names.
    /// </summary>
    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        var vh = holder as ScoreDetailViewHolder;

        try
        {
            vh.PlayerName.Text = mScoreDetails[position]?.mPlayerName?.ToString().Replace("-", "\n");
            vh.TimeCard.Text = mScoreDetails[position]?.mTimeCard?.ToString();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                var options = new RequestOptions()
                    .CenterCrop()
                    .Placeholder(Resource.Drawable.Placeholder)
                    .Error(Resource.Drawable.Error);

                // A card without a symbol has a null mSymbol, which turns into an empty string
                // here, so Glide shows the error drawable and the row gets the non-goal styling.
                Glide.With(_context ?? Platform.AppContext)
                    .Load(mScoreDetails[position].mSymbol.ToString())
                    .Apply(options)
                    .Into(vh.Symbol);

                // Goal events are recognised by the symbol's file name. Only those rows get a
                // green background and white name text; any other row is set back to the row's
                // own look (no background, the minute's text colour), as a recycled holder keeps
                // what an earlier goal row set.
                if (!mScoreDetails[position].mSymbol.ToString().Contains("goal.png"))
                {
                    if (vh?.cardView != null) vh.cardView.Background = null;
                    vh?.PlayerName?.SetTextColor(new Color(vh.TimeCard.CurrentTextColor));
                    return;
                }

                vh?.cardView?.SetBackgroundColor(Color.ForestGreen);
                vh?.PlayerName?.SetTextColor(_context.Resources.GetColor(Resource.Color.white));
            });
        }
        catch (Exception e)
        {
        }
    }

    public override int ItemCount => mScoreDetails.Count;
}

/// <summary>
/// Holds the four views of one event row, looked up once when the row is inflated so that each bind
/// reuses them.
/// </summary>
public class ScoreDetailViewHolder : RecyclerView.ViewHolder
{
    public LinearLayout cardView { get; private set; }

    public ImageView Symbol { get; private set; }

    public MaterialTextView PlayerName { get; private set; }

    public MaterialTextView TimeCard { get; private set; }

    public ScoreDetailViewHolder(View itemView) : base(itemView)
    {
        Symbol = itemView?.FindViewById<ImageView>(Resource.Id.sdImage);
        PlayerName = itemView?.FindViewById<MaterialTextView>(Resource.Id.PlayerName);
        TimeCard = itemView?.FindViewById<MaterialTextView>(Resource.Id.TimeCard);

        cardView = itemView?.FindViewById<LinearLayout>(Resource.Id.sdCardView);
    }
}

/// <summary>
/// One event card: mSymbol is the absolute URL of the card's symbol image, or null when it has
/// none; mPlayerName holds one or two names on separate lines; mTimeCard holds the minute label
/// text.
/// </summary>
public class MatchTimeCard
{
    public ReadOnlyMemory<char>? mSymbol { get; set; }
    public ReadOnlyMemory<char>? mPlayerName { get; set; }
    public ReadOnlyMemory<char>? mTimeCard { get; set; }
}
