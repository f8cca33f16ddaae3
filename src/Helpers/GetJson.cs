/*
 * Fetches JSON from a WordPress site's REST API, the YouTube Data API and a Google translate
 * endpoint, and fills Android list views with posts, categories, users and comments. Most fetch
 * methods build a URL from a ClientLinks path plus query values through RequestUriUtil, read it
 * with FetchJsonAsync, and turn any failure into an empty result or a fallback string.
 * DownloadFeed drives the main post list: it chooses cache, next-page append or fresh fetch, then
 * hands the list to UpdateUi, which picks an adapter by a type code and switches shimmer, list and
 * error card through UIupdater. State shared between calls sits in static fields and the
 * PostLimits, PostsPageIndex and ArticleID preferences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Com.Telerik.Widget.List;
using Cysharp.Text;
using Facebook.Shimmer;
using Google.Android.Material.TextView;
using Java.Net;
using Javax.Net.Ssl;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Polly;
using Wordpress.Adapters;
using Wordpress.Fragments;
using Wordpress.Models;
using Context = Android.Content.Context;

namespace Wordpress.Helpers;

public static class GetJson
{
    /// <summary>
    /// Last post adapter in use. DownloadFeed reads it back from the list view before appending a
    /// page and then reads its Items for the cache save. RelatedPosts overwrites it with the
    /// adapter it builds.
    /// </summary>
    private static RecycleAdapter _adapter;

    #region Mean like url in wp-json

    /// <summary>
    /// Relative paths appended to the site key from resources. The WordPress paths use the
    /// rest_route query form and _fields to cut each response down to the members the models read.
    /// _embed brings the linked terms, featured media and author into the same response.
    /// </summary>
    private static class ClientLinks
    {
        public const string Posts =
            "/?rest_route=/wp/v2/posts&_embed&_fields=id,title,categories,content,date,_links.wp:term,_links.wp:featuredmedia,_links.author";

        public const string NewPost = "/?rest_route=/wp/v2/posts&_fields=id";
        /// <summary>
        /// Fixed at the five newest posts by date, with titles and dates only, so WidgetPost passes
        /// no paging values.
        /// </summary>
        public const string WidgetPosts = "/?rest_route=/wp/v2/posts&_fields=title,date&per_page=5&orderby=date";
        public const string Categories = "/?rest_route=/wp/v2/categories&_fields=id,count,name,slug&hide_empty=true&order=desc";
        /// <summary>
        /// has_published_posts keeps the list to users who have published posts.
        /// </summary>
        public const string Users = "/?rest_route=/wp/v2/users&_fields=id,name,avatar_urls&has_published_posts";
        public const string Comments = "/?rest_route=/wp/v2/comments&_fields=id,author_name,date,content,author_avatar_urls";
        /// <summary>
        /// Only ids are requested, since GetCommentsCount only counts the items that come back.
        /// </summary>
        public const string CommentsCount = "/?rest_route=/wp/v2/comments&_fields=id";

        /// <summary>
        /// Appended to the googleapis.com host. The fields mask keeps the next page token, the
        /// total and the listed snippet members of each thread.
        /// </summary>
        public const string VideoComments =
            "/youtube/v3/commentThreads?part=snippet&textFormat=plainText&fields=nextPageToken,pageInfo/totalResults,items(id,snippet(totalReplyCount,topLevelComment/snippet(authorDisplayName,authorProfileImageUrl,authorChannelUrl,textOriginal,likeCount,publishedAt)))";

        public const string VideoSubComments =
            "/youtube/v3/comments?part=snippet&textFormat=plainText&fields=nextPageToken,items/snippet(authorDisplayName,authorProfileImageUrl,authorChannelUrl,textOriginal,likeCount,publishedAt)";
    }

    #endregion

    #region Error RequestUrl

    /// <summary>
    /// Site key, re-read from resources at the start of every DownloadFeed call. Its text is both
    /// the base of the posts URL and the key of the cached feed.
    /// </summary>
    private static ReadOnlyMemory<char> _baseUrl;

    /// <summary>
    /// Thrown by FetchJsonAsync for a non-success status, with the numeric status and the raw body.
    /// Every caller of FetchJsonAsync here catches it with a general catch and returns its fallback
    /// value.
    /// </summary>
    private class ApiException : Exception
    {
        public int StatusCode { get; set; }
        public string Content { get; set; }
    }

    private static class RequestUriUtil
    {
        /// <summary>
        /// Appends each non-null entry as key=value in dictionary order. Values are URL-encoded, so
        /// a search term or translation text containing '&amp;', '#' or spaces stays one value.
        /// </summary>
        public static string GetUriWithQueryString(string requestUri, Dictionary<string, string> queryStringParams)
        {
            // Starts from the base URL and grows by one parameter at a time.
            var builder = ZString.CreateStringBuilder();
            builder.Append(requestUri);
            foreach (var param in queryStringParams)
            {
                // Null values are dropped, so optional filters such as categories or pageToken
                // leave their key out entirely. An empty string is still sent as "key=".
                if (param.Value == null) continue;

                // The test looks at the base URL, not at the text built so far. Every base path
                // used here already holds '?', so each parameter is joined with '&', e.g.
                // ...posts&_fields=...&per_page=10&page=2.
                builder.Append(requestUri.Contains('?') ? '&' : '?');
                builder.Append(param.Key);
                builder.Append('=');
                builder.Append(Uri.EscapeDataString(param.Value));
            }

            return builder.ToString();
        }
    }

    #endregion

    #region NextPages

    /// <summary>
    /// Paging tokens kept between calls: GetVideoComments writes CNextPage and GetVideoSubComments
    /// writes SNextPage, each holding the token for the following request.
    /// </summary>
    public static ReadOnlyMemory<char>? NextPage;
    public static ReadOnlyMemory<char>? CNextPage;
    public static ReadOnlyMemory<char>? SNextPage;

    #endregion

    #region HandleError

    /// <summary>
    /// Shows the shimmer and hides the list and error card, then runs the action on the thread pool
    /// under a retry policy. The views are changed on the calling thread, so this has to be called
    /// on the main thread.
    /// </summary>
    public static void RunTask(Func<Task> action, ShimmerFrameLayout shimmerFrameLayout,
        RadListView recycleview, LinearLayout errorMessage)
    {
        var cancelManager = new CancellationTokenSource();

        UIupdater(shimmerFrameLayout, ViewStates.Visible, recycleview, ViewStates.Gone, errorMessage, ViewStates.Gone);
        Task.Run(() =>
        {
            // Network-type failures are retried up to five more times, waiting 2^n seconds before
            // retry n (2, 4, 8, 16 and 32 seconds, about a minute in all). Any other exception
            // type is not retried.
            var policy = Policy.Handle<HttpRequestException>()
                .Or<UnknownHostException>()
                .Or<SSLHandshakeException>()
                .Or<SSLException>()
                .Or<TimeoutException>()
                .Or<WebException>().WaitAndRetryAsync(5, 
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            policy.ExecuteAsync(action);
        }, cancelManager.Token).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates a new handler and client for each request, and all of them are disposed when the
    /// call ends. ResponseHeadersRead lets the status be checked before the body is read, and the
    /// body is then read as a stream.
    /// </summary>
    private static async Task<List<T>> FetchJsonAsync<T>(string uri)
    {
        using (var handler = new HttpClientHandler())
        {
            using (var client = new HttpClient(handler))
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    using var response =
                        await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, CancellationToken.None)
                            .ConfigureAwait(false);
                    await using var streamToReadFrom = await response.Content.ReadAsStreamAsync(CancellationToken.None)
                        .ConfigureAwait(false);
                    // A success status is parsed as a JSON array of T; a single object (the
                    // YouTube and translate answers) becomes a list of that one item. An empty
                    // body throws JsonException, and the catch-all in the public callers turns
                    // that into an empty list.
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await JsonSerializer.DeserializeAsync<JsonElement>(streamToReadFrom,
                            JsonSerializerOptions.Default, CancellationToken.None);
                        // Example: a posts array of 10 items gives a List of 10. A YouTube
                        // commentThreads object gives a list whose single item is the whole page.
                        return json.ValueKind == JsonValueKind.Object ? [json.Deserialize<T>(JsonSerializerOptions.Default)] : json.Deserialize<List<T>>(JsonSerializerOptions.Default);
                    }
            
                    // For an error status the body is kept as text, such as a WordPress error
                    // object, before the exception is thrown.
                    var content = await StreamToStringAsync(streamToReadFrom).ConfigureAwait(false);

                    throw new ApiException
                    {
                        StatusCode = (int)response.StatusCode,
                        Content = content
                    };
                }
            }
        }
    }

    /// <summary>
    /// Reads the whole stream as text, and a null stream gives null. Disposing the reader also
    /// closes the stream.
    /// </summary>
    private static async Task<string> StreamToStringAsync(Stream stream)
    {
        string content = null;

        if (stream != null)
            using (var sr = new StreamReader(stream))
                content = await sr.ReadToEndAsync().ConfigureAwait(false);

        return content;
    }

    #endregion

    #region Serialize/DeserializeData

    /// <summary>
    /// A null value gives null; anything else is serialized by System.Text.Json with default
    /// options.
    /// </summary>
    public static string SerializeData<T>(T data)
        => data == null ? null : JsonSerializer.Serialize(data);

    /// <summary>
    /// A null string gives default(T), which is null for a class. Malformed text throws to the
    /// caller.
    /// </summary>
    public static T DeserializeData<T>(string data)
        => data != null ? JsonSerializer.Deserialize<T>(data) : default;

    #endregion

    #region DownloadTaskAsync

/// <summary>
/// isNextPage chooses the path. With 1, the next page is appended to the adapter already in the
/// list. With 0 and getSaved, a live, unexpired cache is shown. Otherwise a fresh page is fetched
/// and replaces the adapter. With no connection, only the cache is tried.
/// </summary>
public static async Task DownloadFeed(
    FragmentActivity context, 
    int isNextPage, 
    ShimmerFrameLayout shimmerFrameLayout, 
    RadListView recycleview,
    LinearLayout cardMessage, 
    int pageIndex, 
    bool setLastId = false, 
    bool saveData = false, 
    string orderBy = "date",
    string categories = null, 
    string author = null, 
    string search = null, 
    string exclude = null, 
    bool getSaved = false, 
    int spaceBetweenAds = 8, 
    string adapterType = "P", 
    CancellationToken? cancellationToken = default)
{
    // Refreshed on every call, so the cache key always matches the current resource value.
    _baseUrl = context.GetString(Resource.String.WebsiteKey).AsMemory();
    // Offline, no request is made. Only a saved, unexpired feed can be shown; otherwise the
    // network error card appears with its action button.
    if (Function.IsNotConnected())
    {
        try
        {
            if (getSaved && await CacheAdapter.Exists(_baseUrl.ToString())
                         && await CacheAdapter.IsExpired(_baseUrl.ToString()) is false)
            {
                var data = await CacheAdapter.Get<List<RootObject>>(_baseUrl.ToString());

                // UPDATE LIST
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    UpdateUi(context, adapterType, data, shimmerFrameLayout, recycleview, cardMessage);
                });

                try
                {
                    // Copies the stored PostsPageIndex into CardFeed's PageIndex, using 2 when
                    // none is stored. Any failure here is ignored.
                    new CardFeed().PageIndex = Function.Pref.GetInt("PostsPageIndex", 2);
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    UIupdater(shimmerFrameLayout, ViewStates.Gone, recycleview, ViewStates.Gone,
                        cardMessage, ViewStates.Visible);
                    cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecSubTitle)
                        .Text = context.GetString(Resource.String.Lbl_ErrorNetWorkMessage);
                    cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecActionButton).Visibility = ViewStates.Visible;
                });
            }
        }
        catch (Exception z)
        {
            // ignored
        }

        // Returning here keeps the online branches below from running while offline.
        return;
    }

    try
    {
        List<RootObject> postList = null;
        // Append path used for load-more. Whatever the result, the list view and error card keep
        // their visibility.
        if (isNextPage is 1)
        {
            try
            {
                // Without preferences no request is made and postList stays null, which ends
                // load-more in the else branch below.
                if (Function.Pref != null)
                {
                    postList = await GetPosts(context, pageIndex, Function.Pref.GetInt("PostLimits", 10), orderBy,
                        categories,
                        author, search, exclude).ConfigureAwait(false);
                }

                if (postList is not null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // The adapter is read back from the list view on the main thread, so the
                        // page goes into the adapter actually on screen.
                        _adapter = recycleview?.GetAdapter() as RecycleAdapter;
                        _adapter?.AddItems(postList);
                        _adapter?.NotifyLoadingFinished();
                    });

                    try
                    {
                        // Save database: the adapter's list with this page, joined on the main
                        // thread after the callback above, where AddItems adds it later.
                        if (saveData)
                            await Function.AddToCache($"{_baseUrl}", await MainThread.InvokeOnMainThreadAsync(() =>
                                _adapter?.Items?.Cast<RootObject>().UnionBy(postList, p => p.Id).ToList()), 5);

                        // A short page is taken as the last one. With PostLimits 10, a page of 7
                        // ends load-more, while exactly 10 leaves it open. A failed fetch, which
                        // GetPosts turns into an empty list, also ends it.
                        if (postList.Count < Function.Pref.GetInt("PostLimits", 10))
                            MainThread.BeginInvokeOnMainThread(() => new CardFeed().LoadMore?.EndLoad());
                    }
                    catch (Exception e)
                    {
                    }

                    try
                    {
                        var editor = Function.Pref?.Edit();
                        // Stores the next page to request: loading page 3 stores 4.
                        editor?.PutInt("PostsPageIndex", pageIndex + 1);
                        editor?.Apply();
                    }
                    catch (Exception e)
                    {
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() => new CardFeed().LoadMore?.EndLoad());
                }
            }
            catch (Exception e)
            {
                // ignored
            }
        }
        else if (isNextPage is 0
                 && await CacheAdapter.Exists(_baseUrl.ToString())
                 && await CacheAdapter.IsExpired(_baseUrl.ToString()) is false
                 && getSaved)
        {
            // Reached only with isNextPage 0, getSaved and a live, unexpired cache entry. UpdateUi
            // gets its default isNextPage of 1, so an empty cached list shows the no-data text
            // without the website check.
            var data = await CacheAdapter.Get<List<RootObject>>(_baseUrl.ToString());
            UpdateUi(context, adapterType, data, shimmerFrameLayout, recycleview, cardMessage, spaceBetweenAds);
        }
        else
        {
            // Fresh path for every other case, including a first page with no usable cache and
            // isNextPage values other than 0 and 1. The result replaces the adapter.
            if (Function.Pref != null)
            {
                postList = await GetPosts(context, pageIndex, Function.Pref.GetInt("PostLimits", 10), orderBy,
                    categories,
                    author, search, exclude).ConfigureAwait(false);
            }

            // isNextPage is passed as 0 here, so an empty result makes UpdateUi check whether the
            // website is down.
            UpdateUi(context, adapterType, postList, shimmerFrameLayout, recycleview, cardMessage, spaceBetweenAds, null, 0);

            try
            {
                // Save database; a page with no posts leaves the saved copy as it was
                if (saveData && postList is {Count: > 0})
                    await Function.AddToCache($"{_baseUrl}", postList, 5);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Same short-page rule as the append path, but a null list (no preferences)
                    // leaves load-more as it was.
                    if (postList is not null && postList.Count < Function.Pref.GetInt("PostLimits", 10))
                        new CardFeed().LoadMore?.EndLoad();
                });
            }
            catch (Exception e)
            {
            }

            try
            {
                // Records the id of the first post of the fetched page as ArticleID.
                if (setLastId && postList is {Count: > 0})
                    LastArticle(postList[0]?.Id.ToString());
            }
            catch (Exception e)
            {
            }
        }
    }
    catch (SSLHandshakeException)
    {
        // SSLHandshakeException is caught ahead of SSLException, of which it is a subtype. Both
        // show the same SSL message and leave the action button untouched.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UIupdater(shimmerFrameLayout, ViewStates.Gone, 
                recycleview, ViewStates.Gone, cardMessage, ViewStates.Visible);
            cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecSubTitle).Text =
                context.GetString(Resource.String.Lbl_ErrorSsl);
        });
    }
    catch (SSLException)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UIupdater(shimmerFrameLayout, ViewStates.Gone, 
                recycleview, ViewStates.Gone, cardMessage, ViewStates.Visible);
            cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecSubTitle).Text =
                context.GetString(Resource.String.Lbl_ErrorSsl);
        });
    }
    catch (Java.IO.EOFException)
    {
    }
    catch (TimeoutException)
    {
    }
    catch (MissingMethodException)
    {
    }
    catch (Android.OS.OperationCanceledException)
    {
    }
    catch (Java.Lang.IndexOutOfBoundsException)
    {
    }
    catch (UnknownHostException)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // A failed load-more stays silent. Only a first load (isNextPage 0) swaps the list for
            // the network error card.
            if (isNextPage is not 0) return;

            UIupdater(shimmerFrameLayout, ViewStates.Gone, 
                recycleview, ViewStates.Gone, cardMessage, ViewStates.Visible);
            cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecSubTitle).Text =
                context.GetString(Resource.String.Lbl_ErrorNetWorkMessage);
            cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecActionButton).Visibility = ViewStates.Visible;
        });
    }
    catch (IOException)
    {
        // Runs the whole call again with the same context, views, page and token. Filters, order,
        // saveData, getSaved, setLastId, adapter type and ad spacing are not passed, so their
        // defaults apply on the retry.
        await DownloadFeed(context, isNextPage, shimmerFrameLayout, recycleview, cardMessage, pageIndex,
            cancellationToken: cancellationToken);
    }
    catch (Exception x)
    {
        // Any other failure shows the connection error and turns the action button into a
        // send-message button.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UIupdater(shimmerFrameLayout, ViewStates.Gone, recycleview, ViewStates.Gone, cardMessage, ViewStates.Visible);
            cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecSubTitle).Text =
                context.GetString(Resource.String.Lbl_ErrorConnection);

            cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecActionButton).Visibility = ViewStates.Visible;
            cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecActionButton).Text =
                context.GetString(Resource.String.Lbl_SendMessage);

        });

        // The click handler is queued after the text change. Each click gathers app and device
        // details and mails an error report.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecActionButton).Click += (_, _) =>
            {
               
                ReadOnlyMemory<char>? appName;
                ReadOnlyMemory<char>? version, manufacturer, osVersion, model;
                // If any of the device lookups throws, all five values fall back together to a
                // fixed app name and "Unknown".
                try
                {
                    appName = AppInfo.PackageName.AsMemory();
                    version = AppInfo.VersionString.AsMemory();
                    manufacturer = DeviceInfo.Manufacturer.AsMemory();
                    osVersion = $"{DeviceInfo.Version}".AsMemory();
                    model = DeviceInfo.Model.AsMemory();
                }
                catch (Exception e)
                {
                    appName = "أسود الأطلس".AsMemory();
                    version = "Unknown".AsMemory();
                    manufacturer = "Unknown".AsMemory();
                    osVersion = "Unknown".AsMemory();
                    model = "Unknown".AsMemory();
                }

                try
                {
                    // The handler captures this failure, so the report starts with its message and
                    // stack trace, followed by the app and device lines.
                    var messageBody = new StringBuilder($"{x.Message + "\n\n" + x.StackTrace} " +
                                                        $"\n\n" +
                                                        $"\n------------------------------\n" +
                                                        $"\n" +
                                                        $"***Please don't remove this***\n" +
                                                        $"App Name" +
                                                        $" :({appName})" +
                                                        $"\n AppVersion :{version}" +
                                                        $"\n Phone : \n " +
                                                        $"--Manufacturer : " +
                                                        $" {manufacturer}" +
                                                        $" \n" +
                                                        $"--Model : {model} " +
                                                        $"\n" +
                                                        $"--Os Version : {osVersion}").ToString();
                    // Sent on the thread pool and not awaited, so the click handler returns at
                    // once.
                    var _ = Task.Run(() => Function.SendEmail(context, $"{appName} + App Error", messageBody));
                }
                catch(Exception e)
                {
                }

                // The button is hidden once the report is queued, so it can't be clicked again
                // until a later error shows it.
                cardMessage.FindViewById<MaterialTextView>(Resource.Id.SecActionButton).Visibility = ViewStates.Gone;
            };
        });

       
    }
}

    #endregion

    #region GetPost

    /// <summary>
    /// Builds the posts URL from the site key, ClientLinks.Posts and the filters, and fetches one
    /// page. Null filters are left out, while a null page or per-page becomes an empty value such
    /// as "page=". Example: page 2, per page 10, categories "5" appends
    /// per_page=10&amp;page=2&amp;orderby=date&amp;categories=5. Any failure, an error status
    /// included, returns an empty list.
    /// </summary>
    private static async Task<List<RootObject>> GetPosts(FragmentActivity context, int? pageIndex,
        int? perPage, string orderBy = "date",
        string categories = null, string author = null, string search = null, string exclude = null)
    {
        try
        {
            return await FetchJsonAsync<RootObject>(RequestUriUtil.GetUriWithQueryString(context?.GetString(Resource.String.WebsiteKey) + ClientLinks.Posts, new Dictionary<string, string>
            {
                {"per_page", $"{perPage}"},
                {"page", $"{pageIndex}"},
                {"orderby", orderBy},
                {"categories", categories},
                {"author", author},
                {"search", search},
                {"exclude", exclude},
            })).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            return Enumerable.Empty<RootObject>().ToList();
        }
    }

    #endregion

    /// <summary>
    /// Fetches page 1 with PostLimits posts (5 when unset) in default date order and caches the
    /// result under the site key. An empty list from a failed fetch is cached as well. Errors are
    /// swallowed.
    /// </summary>
    public static async Task OffLinePosts(FragmentActivity context, CancellationToken? cancellationToken)
    {
        try
        {
            var wordpressLink = context?.GetString(Resource.String.WebsiteKey);
            var postList = await GetPosts(context, 1, Function.Pref?.GetInt("PostLimits", 5)).ConfigureAwait(false);
            await Function.AddToCache(wordpressLink, postList, 2);
        }
        catch (Exception e)
        {
        }
    }

    #region GetRelatedPosts

    /// <summary>
    /// Loads up to five of the newest posts in categoryId, leaving out excludePostId. They are
    /// shown in the card only when at least one is found; otherwise the card keeps its current
    /// state.
    /// </summary>
    public static async Task RelatedPosts(FragmentActivity context, RadListView recycleview, LinearLayout cardview,
        string categoryId,
        string excludePostId)
    {
        try
        {
            var postList = await GetPosts(context, 1, 5, "date", categoryId,
                null, null, excludePostId).ConfigureAwait(false);

            if (postList is null or {Count: <= 0}) return;

            // Also stored in the shared _adapter field, replacing whatever DownloadFeed last kept
            // there.
            var adapter = _adapter = new RecycleAdapter(context, postList, 3, false);

            // The adapter is built off the UI thread and only attached on it.
            context?.RunOnUiThread(() =>
            {
                recycleview?.SetAdapter(adapter);
                cardview.Visibility = ViewStates.Visible;
            });
        } catch (Java.IO.EOFException e){} catch (Java.Lang.IndexOutOfBoundsException e){} catch (UnknownHostException e){}
        catch (Exception e){}
    }

    #endregion

    #region Widget

    /// <summary>
    /// Any failure returns an empty list, so the caller never has to handle an exception.
    /// </summary>
    public static async Task<List<RootObject>> WidgetPost(Context context)
    {
        try
        {
            return await FetchJsonAsync<RootObject>(context?.GetString(Resource.String.WebsiteKey) +
                                                    ClientLinks.WidgetPosts).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            return Enumerable.Empty<RootObject>().ToList();
        }
    }

    /// <summary>
    /// Fetches the default first page of post ids and returns the first one as text. An empty list
    /// throws at [0] and, like any other failure, yields "0". The result has the same Id.ToString()
    /// form that LastArticle stores.
    /// </summary>
    public static async Task<string> CheckNewPost(Context context)
    {
        try
        {            return (await FetchJsonAsync<RootObject>(context?.GetString(Resource.String.WebsiteKey) +
                                                     ClientLinks.NewPost).ConfigureAwait(false))?[0]?.Id.ToString();
        }
        catch (Exception e)
        {  return "0";
        }
    }

    #endregion

    #region Category

    /// <summary>
    /// Lists non-empty categories one page at a time, with the fields id, count, name and slug. A
    /// null search or exclude is left out, and failures give an empty list.
    /// </summary>
    public static async Task<List<EmbeddedWpTerm>> GetCategories(FragmentActivity context, int? pageIndex,
        int? perPage, string search = null, string exclude = null)
    {
        try
        {
            return await FetchJsonAsync<EmbeddedWpTerm>(RequestUriUtil.GetUriWithQueryString(context?.GetString(Resource.String.WebsiteKey) + ClientLinks.Categories,
                new Dictionary<string, string>
                {
                    { "per_page", $"{perPage}" },
                    { "page", $"{pageIndex}" },
                    { "search", search },
                    { "exclude", exclude }
                })).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            return Enumerable.Empty<EmbeddedWpTerm>().ToList();
        }

    }

    #endregion

    #region Users

    /// <summary>
    /// Lists users with published posts one page at a time. A null orderBy, search or exclude is
    /// left out of the URL, and failures give an empty list.
    /// </summary>
    public static async Task<List<EmbeddedAuthor>> GetUsers(FragmentActivity context, int? pageIndex,
        int? perPage, string orderBy, string search = null, string exclude = null)
    {
        try
        {
            return await FetchJsonAsync<EmbeddedAuthor>(RequestUriUtil.GetUriWithQueryString(context?.GetString(Resource.String.WebsiteKey) + ClientLinks.Users,
                new Dictionary<string, string>
                {
                    {"per_page", $"{perPage}"},
                    {"page", $"{pageIndex}"},
                    {"orderby", orderBy},
                    {"search", search},
                    {"exclude", exclude},
                })).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            return Enumerable.Empty<EmbeddedAuthor>().ToList();
        }
    }

    #endregion

    #region Comments

    /// <summary>
    /// Counts comments on one post from the first page of up to 100 ids, not from a total.
    /// Thirty-seven ids give "37", exactly 100 give "100+" since more may exist, and none or an
    /// error give "00".
    /// </summary>
    public static async Task<string> GetCommentsCount(FragmentActivity context, string postId)
    {
        try
        {
            var dictionary = new Dictionary<string, string>
            {
                {"per_page", "100"},
                {"page", "1"},
                {"orderby", "date"},
                {"post", postId}
            };

            var commentList = await FetchJsonAsync<Reply>(RequestUriUtil.GetUriWithQueryString(context?.GetString(Resource.String.WebsiteKey) + ClientLinks.CommentsCount, dictionary)).ConfigureAwait(false);

            return commentList is {Count: > 0} ? commentList.Count == 100 ? "100+" : commentList.Count.ToString() : "00";
        }
        catch (Exception e)
        {
            return "00";
        }
    }

    /// <summary>
    /// Fetches one page of comments for postId; WordPress pages are numbered from 1. Failures give
    /// an empty list.
    /// </summary>
    public static async Task<List<Reply>> GetComments(FragmentActivity context, string postId, int perPage,
        int pageIndex)
    {
        try
        {
            var dictionary = new Dictionary<string, string>
            {
                {"per_page", $"{perPage}"},
                {"page", $"{pageIndex}"},
                {"post", postId}
            };

            return await FetchJsonAsync<Reply>(RequestUriUtil.GetUriWithQueryString(context?.GetString(Resource.String.WebsiteKey) + ClientLinks.Comments, dictionary)).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            return Enumerable.Empty<Reply>().ToList();
        }
    }

    #endregion

    #region Youtube

    public static async Task<YoutubeRoot> GetVideos(FragmentActivity context)
    {
        try
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            var doc = new XmlDocument();
            // XmlDocument.Load downloads and parses the channel feed on the calling thread, before
            // the Task.Run below. Only the conversion to JSON runs on the thread pool.
            doc.Load("https://www.youtube.com/feeds/videos.xml?channel_id=" + context?.GetString(Resource.String.Youtube_Api_Channel_Id));
            // A null deserialization result is replaced by an empty YoutubeRoot, as is every
            // failure, so callers never get null.
            return DeserializeData<YoutubeRoot>(await Task.Run(() => JSon.XmlToJSON(doc)).ConfigureAwait(false)) ?? new YoutubeRoot();
        }
        catch (Java.IO.EOFException)
        {
          return new YoutubeRoot();
        }
        catch (Java.Lang.IndexOutOfBoundsException)
        {
            return new YoutubeRoot();
        }
        catch (UnknownHostException)
        {
            return new YoutubeRoot();
        }
        catch (Exception e)
        {
            // ignored
        }
        return new YoutubeRoot();
    }

    /// <summary>
    /// maxResults comes from PostLimits: 5 when unset, and empty when preferences are missing. A
    /// null pageToken, as on the first page, is left out of the URL.
    /// </summary>
    public static async Task<List<CommentItem>> GetVideoComments(FragmentActivity context, string videoId, string pageToken = null)
    {
        try
        {
            var dictionary = new Dictionary<string, string>
            {
                {"key", context?.GetString(Resource.String.Youtube_Api_Key)},
                {"videoId", videoId},
                {
                    "maxResults", $"{Function.Pref?.GetInt("PostLimits", 5)}"
                },
                {
                    "pageToken", pageToken
                }
            };


            // A thread page is one JSON object, so this list holds a single CommentsRoot.
            var commentPages =
                await FetchJsonAsync<CommentsRoot>(RequestUriUtil.GetUriWithQueryString("https://www.googleapis.com" + ClientLinks.VideoComments, dictionary)).ConfigureAwait(false);

            // The last page has no nextPageToken, so CNextPage becomes null there.
            if (commentPages is {Count: > 0})
            {
                CNextPage = commentPages[0]?.NextPageToken?.AsMemory();
                return commentPages[0]?.Items;
            }

            return Enumerable.Empty<CommentItem>().ToList();

        }
        catch (Exception e)
        {
            return Enumerable.Empty<CommentItem>().ToList();
        }
    }

    /// <summary>
    /// Same pattern as GetVideoComments, but for the replies to one thread, keyed by parentId.
    /// </summary>
    public static async Task<List<TopLevelComment>> GetVideoSubComments(FragmentActivity context, string parentId, string pageToken = null)
    {
        try
        {
            var dictionary = new Dictionary<string, string>
            {
                {"key", context?.GetString(Resource.String.Youtube_Api_Key)},
                {"parentId", parentId},
                {
                    "maxResults", $"{Function.Pref?.GetInt("PostLimits", 5)}"
                },
                {
                    "pageToken", pageToken
                }
            };


            var replyPages = await FetchJsonAsync<SubCommentsRoot>(RequestUriUtil.GetUriWithQueryString("https://www.googleapis.com" + ClientLinks.VideoSubComments, dictionary)).ConfigureAwait(false);

            // A null list leaves SNextPage null through the null-conditional. An empty list throws
            // at [0] and ends in the empty-list catch.
            SNextPage = replyPages?[0].NextPageToken.AsMemory();
            return replyPages?[0].Items;
        }
        catch (Exception e)
        {
            return Enumerable.Empty<TopLevelComment>().ToList();
        }
    }

    #endregion

    #region Translate Text

    /// <summary>
    /// Sends q and tl as encoded query values to the translate endpoint, with the source language
    /// set to auto. Every failure returns an empty list.
    /// </summary>
    public static async Task<List<Sentence>> TranslateText(string textToTranslate, string toLanguage)
    {
        try
        {
            var dictionary = new Dictionary<string, string>
            {
                {"tl", toLanguage},{"q",textToTranslate}
            };

            // dj=1 asks for a JSON object, which FetchJsonAsync reads as a one-item list.
            return await FetchJsonAsync<Sentence>(RequestUriUtil.GetUriWithQueryString("https://translate.googleapis.com/translate_a/single?client=gtx&sl=auto&format=html&dt=t&ie=UTF-8&oe=UTF-8&dj=1&source=icon"
        , dictionary)).ConfigureAwait(false);
        }
        catch (Java.IO.EOFException e)
        {
           return Enumerable.Empty<Sentence>().ToList();
        }
        catch (Java.Lang.IndexOutOfBoundsException e)
        {
            return  Enumerable.Empty<Sentence>().ToList();
        }
        catch (UnknownHostException e)
        {
            return   Enumerable.Empty<Sentence>().ToList();
        }
        catch (Exception e)
        {
            // ignored
        }

        return Enumerable.Empty<Sentence>().ToList();
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Posts the whole view update to the main thread. An empty list shows a message on the error
    /// card; a filled one gets an adapter chosen by adapterType and is made visible.
    /// </summary>
    public static void UpdateUi<T>(FragmentActivity context, string adapterType, List<T> postList, ShimmerFrameLayout shimmerFrameLayout, RadListView recycleview,
        LinearLayout errorMessage, int
            spaceBetweenAds = 8, AndroidX.Fragment.App.Fragment frag = null, int isNextPage = 1)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // An empty list with an error card shows a message instead of an empty adapter. With
            // no error card, an empty list goes on to the adapter branch below.
            if (postList is {Count: 0} && errorMessage is not null)
            {
                try
                {
                    // Only a first load checks whether the site answers. If it doesn't, a server
                    // report is mailed and the connection error is shown without the action
                    // button.
                    if (isNextPage is 0)
                    {
                        if (!Function.IsWebsiteOn(context?.GetString(Resource.String.WebsiteKey)))
                        {
                            try
                            {
                                var messageBody = new StringBuilder("Report a server or app problem" +
                                                                    " " +
                                                                    "\n\n" +
                                                                    "\n------------------------------\n" +
                                                                    "\n" +
                                                                    "***Please don't remove this***\n" +
                                                                    "App Name" +
                                                                    $" :({AppInfo.PackageName})" +
                                                                    $"\n AppVersion :{AppInfo.VersionString}" +
                                                                    $"\n Phone : \n " +
                                                                    $"--Manufacturer : " +
                                                                    $" {DeviceInfo.Manufacturer}" +
                                                                    $" \n" +
                                                                    $"--Model : {DeviceInfo.Model} " +
                                                                    $"\n" +
                                                                    $"--Os Version : {DeviceInfo.Version}").ToString();
                                var _ = Task.Run(() => Function.SendEmail(context, $"{AppInfo.PackageName} + App Error", messageBody));
                            }
                            catch (Exception e)
                            {
                            }
                            GetJson.UIupdater(shimmerFrameLayout, ViewStates.Gone, recycleview, ViewStates.Gone, errorMessage, ViewStates.Visible);
                            errorMessage.FindViewById<MaterialTextView>(Resource.Id.SecActionButton).Visibility = ViewStates.Gone;

                            errorMessage.FindViewById<MaterialTextView>(Resource.Id.SecSubTitle).Text = context?.GetString(Resource.String.Lbl_ErrorConnection);
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                }
                // Reached for an empty list when the site check passes, is skipped or throws. The
                // action button shows only for posts ("P"), and the message text depends on
                // adapterType.
                GetJson.UIupdater(shimmerFrameLayout, ViewStates.Gone, recycleview, ViewStates.Gone, errorMessage, ViewStates.Visible);
                errorMessage.FindViewById<MaterialTextView>(Resource.Id.SecActionButton).Visibility = adapterType is "P" ? ViewStates.Visible : ViewStates.Gone;
                errorMessage.FindViewById<MaterialTextView>(Resource.Id.SecSubTitle).Text =
                    adapterType switch
                    {
                        "Pc" => context?.GetString(Resource.String.Lbl_NoComment),
                        "F" => context?.GetString(Resource.String.Lbl_NoFav),
                        _ => context?.GetString(Resource.String.Lbl_NoDataFound),
                    };
            }
            else
            {
                // A null list changes no view, so the shimmer and error card stay as they were.
                if (postList is null) return;

                // The adapter follows adapterType. A list cast with 'as' becomes null when its
                // element type doesn't match. "F" without a fragment falls back to RecycleAdapter,
                // like any unknown code.
                ListViewAdapter adapter = adapterType switch
                {
                    "P" => new RecycleAdapter(context, postList, spaceBetweenAds),
                    "X" => new RecycleAdapter(context, postList, spaceBetweenAds, false),
                    "C" => new CategoryAdapter(context, postList as List<EmbeddedWpTerm>),
                    "V" => new VideosAdapter(context, postList as List<Entry>),
                    "U" => new UsersAdapter(context, postList as List<EmbeddedAuthor>),
                    "Pc" => new PostCommentsAdapter(context, postList as List<Reply>),
                    "F" when frag is not null => new DbAdapter(frag, context, postList as List<Database.Favorites>),
                    "S" => new LiveScoreAdapter(context, postList as List<LiveScoreModel>),
                    _ => new RecycleAdapter(context, postList, spaceBetweenAds),
                };

                recycleview?.SetAdapter(adapter);
                try
                {
                    // PreventWhenEmpty lets the RecyclerView restore its saved scroll state only
                    // once the adapter has items. If this call fails, the list is still shown.
                    adapter.SetStateRestorationPolicy(RecyclerView.Adapter.StateRestorationPolicy.PreventWhenEmpty);
                }
                catch (Exception e)
                {
                }

                GetJson.UIupdater(shimmerFrameLayout, ViewStates.Gone, recycleview, ViewStates.Visible, errorMessage, ViewStates.Gone);
            }
        });
    }

    /// <summary>
    /// Sets the three views' visibility and keeps the shimmer animation in step: started when
    /// visible, stopped when gone, left as it is for Invisible. The views are changed directly, so
    /// this must run on the main thread.
    /// </summary>
    public static void UIupdater(ShimmerFrameLayout shimmerFrameLayout, ViewStates shimmerVisible,
                                RadListView recycleView, ViewStates recycleVisible, LinearLayout errorMessage, ViewStates errorVisible)
    {
        shimmerFrameLayout.Visibility = shimmerVisible;
        switch (shimmerVisible)
        {
            case ViewStates.Visible:
                shimmerFrameLayout.StartShimmer();
                break;
            case ViewStates.Gone:
                shimmerFrameLayout.StopShimmer();
                break;
        }

        recycleView.Visibility = recycleVisible; 
        errorMessage.Visibility = errorVisible;
    }

    /// <summary>
    /// Saves id under ArticleID with an asynchronous Apply. Missing preferences or any error skip
    /// the save silently.
    /// </summary>
    public static void LastArticle(string id)
    {
        try
        {
            var editor = Function.Pref?.Edit();
            editor?.PutString("ArticleID", id);
            editor?.Apply();
        }
        catch (Exception e)
        {
        }
    }

    #endregion

}
