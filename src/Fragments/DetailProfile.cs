/*
 * Shows a paged feed of posts limited by a category, user or search filter, chosen by the
 * ProfileAdapter argument and given its value by ProfileID. OnCreateView wires the list with an
 * automatic load-on-demand behavior, starts the shimmer, and runs BuildSelector in the background
 * to build the header or horizontal selector. It then asks GetJson.DownloadFeed for page 1.
 * Further pages come from OnLoadStarted, and the retry button runs Retry, which starts again from
 * page 1; all three share _profileIndex and the ProfileAdapter field. OnViewCreated adds a menu
 * provider, and OnDetach removes the fragment tagged DetailProfileTag from the activity.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Facebook.Shimmer;
using Google.Android.Material.AppBar;
using Google.Android.Material.Card;
using Google.Android.Material.Dialog;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextView;
using Microsoft.Maui.ApplicationModel;
using Wordpress.Adapters;
using Wordpress.Helpers;
using Exception = System.Exception;
using Com.Telerik.Widget.List;

namespace Wordpress.Fragments
{
    /// <summary>
    /// Serves as the listener of its own load-on-demand behavior.
    /// </summary>
    public class DetailProfile : AndroidX.Fragment.App.Fragment, LoadOnDemandBehavior.ILoadOnDemandListener
    {
        private FragmentActivity _activity;
        private LinearLayout _cardMessage;
        /// <summary>
        /// Horizontal selector of categories or users that BuildSelector fills. It is hidden for a
        /// search and in the default case.
        /// </summary>
        private RecyclerView _horizontalLst;
        private AppBarLayout _appBar;
        private LoadOnDemandBehavior _loadMore;
        private Com.Telerik.Widget.List.RadListView _mRecyclerView;
        private RelativeLayout _rootView;
        private ShimmerFrameLayout _shimmerText;
        /// <summary>
        /// Header card shown only for a search, with the ProfileName argument as its title.
        /// </summary>
        private MaterialCardView _topHeader;
        private MaterialTextView _txtMassege, _txtButton;
        /// <summary>
        /// The ProfileAdapter argument as characters. Its ToString is compared with "Categories",
        /// "users" and "Search" to pick which filter gets the ProfileID, and the other two are
        /// passed null.
        /// </summary>
        private ReadOnlyMemory<char>? ProfileAdapter;
        /// <summary>
        /// Page number for DownloadFeed. The view's first load and Retry set it back to 1, and
        /// OnLoadStarted raises it, unless the last page brought nothing.
        /// </summary>
        private int _profileIndex = 1;

        /// <summary>
        /// Nothing is done here when a load ends.
        /// </summary>
        void LoadOnDemandBehavior.ILoadOnDemandListener.OnLoadFinished()
        {
        }

        void LoadOnDemandBehavior.ILoadOnDemandListener.OnLoadStarted()
        {
            try
            {
                if (Function.IsNotConnected())
                {
                    _loadMore?.EndLoad();
                }
                else
                {
                    // Raised only when the list holds posts past the earlier pages, so a page that
                    // brought none (a failed download) is asked for again, not skipped.
                    if (_mRecyclerView?.GetAdapter()?.ItemCount > (_profileIndex - 1) * Function.Pref.GetInt("PostLimits", 10))
                        _profileIndex++;
                    // With PostLimits at 10 and the page at 1, any rows at all pass the check
                    // (more than 0), so page 2 is asked for. If page 2 then brought nothing and
                    // the list still has 10 rows, 10 is not more than 10, so page 2 is asked for
                    // again. The 1 marks an appended load; the first load and Retry pass 0.
                    Task.Run(() => GetJson.DownloadFeed(_activity, 1,
                        _shimmerText, _mRecyclerView, _cardMessage, _profileIndex, false, false, "date",
                        ProfileAdapter.ToString() == "Categories" ? Arguments.GetString("ProfileID") : null,
                        ProfileAdapter.ToString() == "users" ? Arguments.GetString("ProfileID") : null,
                        ProfileAdapter.ToString() == "Search" ? Arguments.GetString("ProfileID") : null));
                }
            }
            catch (Exception e)
            {
                // Errors show as a short snackbar on the main thread, or as a toast if the
                // snackbar fails.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Snackbar.Make(_rootView, e.Message, Snackbar.LengthShort).Show();
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(_activity, e.Message, ToastLength.Long)?.Show();
                    }
                });
            }
        }

        /// <summary>
        /// Starts with an empty Bundle for the caller to fill with ProfileAdapter, ProfileID,
        /// ProfileName and ProfilePosition, the keys this fragment reads.
        /// </summary>
        public static DetailProfile NewInstance()
        {
            return new DetailProfile {Arguments = new Bundle()};
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater?.Inflate(Resource.Layout.R_DetailProfile, null);
            _rootView = view?.FindViewById<RelativeLayout>(Resource.Id.rootLinear);
            _appBar = view?.FindViewById<AppBarLayout>(Resource.Id.profileAppBar);
            _mRecyclerView = view?.FindViewById<Com.Telerik.Widget.List.RadListView>(Resource.Id.profileRecyler);
            _cardMessage = view?.FindViewById<LinearLayout>(Resource.Id.profileMessageCard);
            _txtMassege = view?.FindViewById<MaterialTextView>(Resource.Id.profiletvMessage);
            _txtButton = view?.FindViewById<MaterialTextView>(Resource.Id.profiletxtButton);
            _shimmerText = view?.FindViewById<ShimmerFrameLayout>(Resource.Id.profileSh);
            _horizontalLst = view?.FindViewById<RecyclerView>(Resource.Id.profilehorizontalList);
            _topHeader = view?.FindViewById<MaterialCardView>(Resource.Id.profileTopHeader);

            try
            {
               // The catch covers RequireActivity throwing when detached. In that case _activity
               // stays null and the fonts are skipped.
               _activity = RequireActivity();
                _txtMassege?.SetTypeface(
                    Function.GetFont(_activity, "Omar".AsMemory(),
                        _activity?.GetString(Resource.String.Lang)),
                    TypefaceStyle.Bold);
                _txtButton?.SetTypeface(
                    Function.GetFont(_activity, "Omar".AsMemory(),
                        _activity?.GetString(Resource.String.Lang)),
                    TypefaceStyle.Bold);
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
                _loadMore = new LoadOnDemandBehavior
                {
                    Mode = LoadOnDemandBehavior.LoadOnDemandMode.Automatic
                };

                var fadeItemAnimator = new Com.Telerik.Widget.List.FadeItemAnimator();

                _loadMore.AddListener(this);
                _mRecyclerView?.AddBehavior(_loadMore);
                // The shimmer starts here, before any request, so a placeholder shows while the
                // first page is fetched.
                _shimmerText.Visibility = ViewStates.Visible;
                _shimmerText.StartShimmer();
                _mRecyclerView?.SetItemAnimator(fadeItemAnimator);
            }
            catch (Exception)
            {
                // ignored
            }

            if (_mRecyclerView != null)
            {
                Function.SetLayoutManager(_activity, _activity, _mRecyclerView);
                _mRecyclerView.NestedScrollingEnabled = false;
                _mRecyclerView.HasFixedSize = true;

                // Started without awaiting. BuildSelector reads the arguments itself, so it does
                // not depend on ProfileAdapter, which is set just after.
                Task.Run(BuildSelector);

                ProfileAdapter = Arguments?.GetString("ProfileAdapter").AsMemory();

                // Without a ProfileID, no first page is requested.
                if (Arguments?.GetString("ProfileID") != null)
                {
                    _profileIndex = 1;
                    // Page 1, with 0 marking a first load. The three trailing arguments carry the
                    // ID as a category, user or search filter, matched by exact, case-sensitive
                    // name.
                    Task.Run(() => GetJson.DownloadFeed(_activity, 0, _shimmerText,
                        _mRecyclerView, _cardMessage, _profileIndex, false, false, "date",
                        ProfileAdapter.ToString().Equals("Categories") ? Arguments?.GetString("ProfileID") : null,
                        ProfileAdapter.ToString().Equals("users") ? Arguments?.GetString("ProfileID") : null,
                        ProfileAdapter.ToString().Equals("Search") ? Arguments?.GetString("ProfileID") : null));
                }
            }

            if (_txtButton != null)
            {
                _txtButton.Click += Retry;
            }

            return view;
        }

        /// <summary>
        /// Sets up the area above the feed from the ProfileAdapter argument. Search gets a titled
        /// header; Categories and users get a horizontal selector scrolled to ProfilePosition; any
        /// other kind hides the header area. The work runs off the main thread, and every view
        /// change is posted to it.
        /// </summary>
        private async Task BuildSelector()
        {
            await Task.Run(async () =>
             {
                 if (Arguments.GetString("ProfileAdapter").Equals("Search"))
                 {
                     MainThread.BeginInvokeOnMainThread(() =>
                     {
                         _horizontalLst.Visibility = ViewStates.Gone;
                         _topHeader.Visibility = ViewStates.Visible;

                         try
                         {
                             // The header title font is always requested with the "ar" language,
                             // not the one from resources.
                             _topHeader?.FindViewById<MaterialTextView>(Resource.Id.moreHeaderTitle)?.SetTypeface(
                                 Function.GetFont(_activity, "Omar".AsMemory(),
                                     "ar"),
                                 TypefaceStyle.Bold);
                         }
                         catch (Exception)
                         {
                             // ignored
                         }

                         _topHeader.FindViewById<MaterialTextView>(Resource.Id.moreHeaderTitle).Text =
                             Arguments.GetString("ProfileName");
                     });
                 }
                 else
                 {
                     ListViewAdapter adapter = null;
                     switch (Arguments.GetString("ProfileAdapter"))
                     {
                         case "Categories":


                             // Categories are read from the cache under the configured key plus
                             // /Categories and handed to the adapter with ProfilePosition.
                             var categories =
                                 await CacheAdapter.Get<System.Collections.Generic.List<Models.EmbeddedWpTerm>>(
                                     GetString(Resource.String.WordPress_Config) + "/Categories").ConfigureAwait(false);

                             // The adapter is created on the main thread. The configuring action
                             // below is queued after this one, so it sees the assigned adapter.
                             MainThread.BeginInvokeOnMainThread(() =>
                             {
                                 adapter = new CategoryAdapter(_activity, categories,
                                     Arguments.GetInt("ProfilePosition"));
                             });

                             break;
                         case "users":


                             var users = await CacheAdapter.Get<System.Collections.Generic.List<Models.EmbeddedAuthor>>(
                                 GetString(Resource.String.WordPress_Config) + "/Users").ConfigureAwait(false);


                             MainThread.BeginInvokeOnMainThread(() =>
                             {
                                 adapter = new UsersAdapter(_activity, users, Arguments.GetInt("ProfilePosition"));
                             });

                             break;
                         default:
                             // Any other kind hides the app bar, the selector and the header,
                             // leaving only the feed.
                             MainThread.BeginInvokeOnMainThread(() =>
                             {
                                 _appBar!.Visibility = ViewStates.Gone;
                                 _horizontalLst.Visibility = ViewStates.Gone;
                                 _topHeader.Visibility = ViewStates.Gone;
                             });
                             break;
                     }

                     // In the default case adapter is still null here, so the hidden selector gets
                     // no adapter.
                     MainThread.BeginInvokeOnMainThread(() =>
                     {
                         var layoutManager = new LinearLayoutManager(_activity, LinearLayoutManager.Horizontal, false);
                         _horizontalLst?.SetLayoutManager(layoutManager);
                         _horizontalLst?.SetAdapter(adapter);
                         // ProfilePosition brings the chosen item into view; a missing key reads
                         // as 0.
                         _horizontalLst?.ScrollToPosition(Arguments.GetInt("ProfilePosition"));
                         _horizontalLst.HasFixedSize = true;
                     });
                 }
             }).ConfigureAwait(false);
        }

        private void Retry(object sender, EventArgs e)
        {
            // Offline, only a check-connection message is shown and the page number is kept.
            // Otherwise the feed restarts from page 1, with the kind read again from the
            // arguments.
            if (Function.IsNotConnected())
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Snackbar.Make(_rootView, Resource.String.lbl_checkconnection, Snackbar.LengthShort).Show();
                    }
                    catch (Exception)
                    {
                        Toast.MakeText(_activity, Resource.String.lbl_checkconnection, ToastLength.Long)?.Show();
                    }
                });

                return;
            }

            _profileIndex = 1;
            ProfileAdapter = Arguments?.GetString("ProfileAdapter").AsMemory();
            Task.Run(() => GetJson.DownloadFeed(_activity, 0, _shimmerText,
                _mRecyclerView, _cardMessage, _profileIndex, false, false, "date",
                ProfileAdapter.ToString().Equals("Categories") ? Arguments?.GetString("ProfileID") : null,
                ProfileAdapter.ToString().Equals("users") ? Arguments?.GetString("ProfileID") : null,
                ProfileAdapter.ToString().Equals("Search") ? Arguments?.GetString("ProfileID") : null));
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            try
            {
                // A failing base call does not stop the menu provider below from being added.
                base.OnViewCreated(view, savedInstanceState);
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
                // Adds a menu provider that clears the host's menu while this view exists.
                RequireActivity().AddMenuProvider(new ShowMenu(), ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private class ShowMenu : Java.Lang.Object, IMenuProvider
        {
            public void OnCreateMenu(IMenu menu, MenuInflater inflater)
            {
                try
                {
                    menu?.Clear();
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            /// <summary>
            /// Returning false leaves every item selection to other handlers.
            /// </summary>
            public bool OnMenuItemSelected(IMenuItem item)
            {
                return false;
            }
        }

        public override void OnDetach()
        {
            try
            {
                base.OnDetach();
                // After the base call, a fragment tagged DetailProfileTag is looked up in the
                // activity's manager and removed with a plain Commit. Any exception, such as a
                // commit after state is saved, is ignored.
                var fragment = _activity?.SupportFragmentManager?.FindFragmentByTag("DetailProfileTag");
                if (fragment != null)
                {
                    _activity?.SupportFragmentManager?.BeginTransaction()?.Remove(fragment)?.Commit();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
