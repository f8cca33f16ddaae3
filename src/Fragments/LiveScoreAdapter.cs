/*
 * Shows a list of football match scores, turning each LiveScoreModel into a row of team names,
 * team logos, date, time, stadium and a coloured outcome. OnCreateViewHolder inflates the row
 * layout and wraps it in a ScoreView, which looks up its child views once. OnBindListViewHolder
 * then fills those views for a position, HTML-decoding each text field. Colouring, logo loading
 * and the details button are posted to the main thread, so they take effect after binding returns.
 * Rows whose outcome decodes to the finished literal get a details button that opens a
 * LiveScoresDetails sheet, passing that match's fields in a Bundle.
 */
using System.Collections;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Com.Telerik.Widget.List;
using Wordpress.Helpers;
using Microsoft.Maui.ApplicationModel;
using System.Net;
using Google.Android.Material.Button;
using Google.Android.Material.TextView;
using Bundle = Android.OS.Bundle;
using AndroidX.Fragment.App;

namespace Wordpress.Fragments;

public class LiveScoreAdapter : ListViewAdapter
{
    /// <summary>
    /// Activity used for fonts, string resources, the window title and the fragment manager that
    /// shows the details sheet.
    /// </summary>
    private readonly FragmentActivity _context;

    public LiveScoreAdapter(FragmentActivity context, IList items) : base(items)
    {
        _context = context;
     
    }
    /// <summary>
    /// Inflating with attachToRoot set to false leaves it to the RecyclerView to attach the row.
    /// </summary>
    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup? parent, int viewType)
    {
        // Inflate the score item layout and pass it to the ViewHolder
        View? itemView = LayoutInflater.From(parent?.Context)?.Inflate(Resource.Layout.score_item_layout, parent, false);
       
        return new ScoreView(itemView);
    }
    public override void OnBindListViewHolder(ListViewHolder holder, int position)
    {
        // Bind the data to the views in the ViewHolder
        ScoreView? myHolder = holder as ScoreView;
        // An item that is not a LiveScoreModel gives null here, and the check below then binds
        // nothing.
        LiveScoreModel? ls = Items[position] as LiveScoreModel;

        try
        {

            // A null item or a blank TeamOne returns before any view is touched, so a recycled row
            // keeps whatever the previous binding left in it.
            if (string.IsNullOrWhiteSpace(ls?.TeamOne.ToString()))
                return;
            myHolder?.MatchDate?.SetTypeface(Helpers.Function.GetFont(_context, "Omar".AsMemory(), "ar"), TypefaceStyle.Bold);
            // Team names and the stadium pass their own text as the third GetFont argument, while
            // date, time and outcome pass the fixed "ar".
            myHolder?.TeamOne?.SetTypeface(Helpers.Function.GetFont(_context, "Omar".AsMemory(), ls.TeamOne.ToString()), TypefaceStyle.Bold);
            myHolder?.TeamTwo?.SetTypeface(Helpers.Function.GetFont(_context, "Omar".AsMemory(), ls.TeamTwo.ToString()), TypefaceStyle.Bold);
            myHolder?.MatchTime?.SetTypeface(Helpers.Function.GetFont(_context, "Omar".AsMemory(), "ar"), TypefaceStyle.Bold);
            myHolder?.MatchStadium?.SetTypeface(Helpers.Function.GetFont(_context, "Omar".AsMemory(), ls.MatchStadium.ToString()), TypefaceStyle.Bold);
            myHolder?.OutCome?.SetTypeface(Helpers.Function.GetFont(_context, "Omar".AsMemory(), "ar"), TypefaceStyle.Bold);
            myHolder.MatchDate.Text = WebUtility.HtmlDecode(ls.MatchDate.ToString());
            myHolder.TeamOne.Text = WebUtility.HtmlDecode(ls.TeamOne.ToString());
            myHolder.TeamTwo.Text = WebUtility.HtmlDecode(ls.TeamTwo.ToString());
            myHolder.MatchTime.Text = WebUtility.HtmlDecode(ls.MatchTime.ToString());
            myHolder.MatchStadium.Text = WebUtility.HtmlDecode(ls.MatchStadium.ToString());
            // The colour is chosen from the raw OutCome and posted to the main thread, so it is
            // applied after the text below has been set.
            SetOutcomeColor(myHolder, ls);

            myHolder.OutCome.Text = WebUtility.HtmlDecode(ls.OutCome.ToString());

            // Ensure UI changes run on Main thread
            MainThread.BeginInvokeOnMainThread(() =>
            {

                // One options object serves both logos: centre-cropped, a shimmer drawable while
                // loading and the placeholder drawable when a load fails.
                RequestOptions op = new RequestOptions().CenterCrop().Placeholder(Resource.Drawable.shimmer_placeholder).Error(Resource.Drawable.placeholder);
                // Loads are requested through the application context rather than the activity.
                Glide.With(Platform.AppContext)
                    .Load(ls.TeamOnePic.ToString()).Apply(op).Into(myHolder.TeamOnePic);
                Glide.With(Platform.AppContext)
                    .Load(ls.TeamTwoPic.ToString()).Apply(op).Into(myHolder.TeamTwoPic);

                try
                {
                    // Compares the decoded text, so this only matches when the raw OutCome decodes
                    // to exactly this word, the same one SetOutcomeColor colours red.
                    if (myHolder.OutCome.Text.Equals("انتهت") && myHolder.MatchDetails is not null)
                    {
                        myHolder.MatchDetails.Visibility = Android.Views.ViewStates.Visible;

                        // Remove the listener of a previous binding of this recycled view
                        if (myHolder.DetailsClick is not null)
                            myHolder.MatchDetails.Click -= myHolder.DetailsClick;

                        // The handler is stored on the holder so that the next binding of this
                        // view can unsubscribe it. Without that, a recycled button would collect
                        // handlers and open one sheet per earlier match. Each handler captures the
                        // ls of its own binding.
                        myHolder.DetailsClick = (sender, args) =>
                        {
                            try
                            {
                                // The title is set at once, while the sheet itself is shown later
                                // in a posted callback.
                                _context.Title = _context.GetString(Resource.String.football);
                                try
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        Bundle? arguments = new Bundle();

                                        arguments.PutString("DetailsLink", ls.DetailsLink.ToString());
                                        arguments.PutString("TeamOne", ls.TeamOne.ToString());
                                        arguments.PutString("TeamTwo", ls.TeamTwo.ToString());
                                        arguments.PutString("TeamOnePic", ls.TeamOnePic.ToString());
                                        arguments.PutString("TeamTwoPic", ls.TeamTwoPic.ToString());
                                        arguments.PutString("Outcome", ls.MatchTime.ToString());

                                        // The sheet is shown through the activity's support
                                        // fragment manager, using the sheet's own Tag as the
                                        // transaction tag.
                                        var detailsSheet = new LiveScoresDetails { Arguments = arguments };
                                        detailsSheet.Show(_context?.SupportFragmentManager, detailsSheet.Tag);
                                    });
                                }
                                catch (Exception) { }
                            }
                            catch (Exception e)
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    // Falls back to the application context when the activity is
                                    // null.
                                    Toast.MakeText(_context ?? Platform.AppContext, e.Message, ToastLength.Long)?.Show();

                                });

                            }
                        };
                        myHolder.MatchDetails.Click += myHolder.DetailsClick;
                    }
                    else if (myHolder.MatchDetails is not null)
                    {
                        // Rows are recycled, so without this a row that once held a finished match
                        // would keep its button visible.
                        myHolder.MatchDetails.Visibility = Android.Views.ViewStates.Gone;
                    }
                }
                catch (Exception) { }
               
            });

        }
        catch (Exception) { }
    }

    /// <summary>
    /// The switch compares the raw OutCome with exact literals. The first literal gives red, the
    /// second gives yellow, and anything else, including a null score, gives white. The white case
    /// also clears a colour left by an earlier binding of the row.
    /// </summary>
    private static void SetOutcomeColor(ScoreView holder, LiveScoreModel score)
    {
        // Ensure UI changes run on Main thread
        MainThread.BeginInvokeOnMainThread(() =>
        {
            switch (score?.OutCome.ToString())
            {
                case "انتهت":
                    holder?.OutCome?.SetTextColor(Android.Graphics.Color.Red);
                    break;
                case "تأجلت":
                    holder?.OutCome?.SetTextColor(Android.Graphics.Color.Yellow);
                    break;
                default:
                    // Reset the color for other cases
                    holder?.OutCome?.SetTextColor(Android.Graphics.Color.White);
                    break;
            }
        });

    }
    /// <summary>
    /// Each property is null when the view is null or the layout lacks that id, and the
    /// null-conditional calls made during binding then skip it.
    /// </summary>
    private class ScoreView : ListViewHolder
    {
        public ScoreView(View? view) : base(view)
        {
            // Initialize the ViewHolder
            TeamOne = view?.FindViewById<MaterialTextView>(Resource.Id.team_one);
            TeamTwo = view?.FindViewById<MaterialTextView>(Resource.Id.team_two);
            MatchTime = view?.FindViewById<MaterialTextView>(Resource.Id.match_time);
            MatchStadium = view?.FindViewById<MaterialTextView>(Resource.Id.match_stadium);
            OutCome = view?.FindViewById<MaterialTextView>(Resource.Id.live_score_outcome);
            TeamOnePic = view?.FindViewById<ImageView>(Resource.Id.team1_pic);
            TeamTwoPic = view?.FindViewById<ImageView>(Resource.Id.team2_pic);
            MatchDate = view?.FindViewById<MaterialTextView>(Resource.Id.match_date);
            MatchDetails = view?.FindViewById<MaterialButton>(Resource.Id.details);
            
        }

        public MaterialTextView? TeamOne { get; }
        public MaterialTextView? TeamTwo { get; }
        public ImageView? TeamOnePic { get; }
        public ImageView? TeamTwoPic { get; }
        public MaterialTextView? MatchTime { get; }
        public MaterialTextView? MatchDate { get; }
        public MaterialTextView? MatchStadium { get; }
        public MaterialTextView? OutCome { get; }
        public MaterialButton? MatchDetails { get; }
        /// <summary>
        /// Handler currently attached to MatchDetails, or null before the first finished-match
        /// binding.
        /// </summary>
        public EventHandler? DetailsClick { get; set; }
    }
}
