// Stand-in for YouTube: the channel's Atom feed (www.youtube.com/feeds/videos.xml?channel_id=)
// and the Data API v3 commentThreads and comments lists
// (www.googleapis.com/youtube/v3/...: key, part, videoId / parentId, maxResults, pageToken,
// order, searchTerms, textFormat, fields), from data/youtube.json.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Servers;

/// <summary>
/// Serves a YouTube-like channel Atom feed and the Data API commentThreads and comments lists from
/// youtube.json, which Handle reads on every request. The request host picks the branch:
/// youtube.com hosts get only the feed, and any other host gets the API. In the API, failures are
/// thrown as ApiError and turned into Google-style error JSON. A fields parameter then trims the
/// built answer through ParseFields and Select.
/// </summary>
public record YouTubeData(string ApiKey, string ChannelId, string ChannelTitle, string ChannelPublished, List<VideoData> Videos);
public record VideoData(string Id, string Title, string Description, string Published, long Views, long Likes, List<YtComment>? Comments);
public record YtComment(string Id, string Author, string Text, long Likes, string Published, List<YtComment>? Replies);

public sealed class YouTube(DataFiles data)
{
    private sealed class ApiError(int code, string reason, string message, string status, string? location = null) : Exception(message)
    {
        public int Code => code;
        public JsonObject Body()
        {
            var e = new JsonObject { ["message"] = Message, ["domain"] = reason is "forbidden" or "badRequest" or "required" ? "global" : "youtube.parameter", ["reason"] = reason };
            if (location != null) { e["location"] = location; e["locationType"] = "parameter"; }
            return new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = Message, ["errors"] = new JsonArray(e), ["status"] = status } };
        }
    }

    public async Task Handle(HttpContext ctx)
    {
        var yt = data.Read<YouTubeData>("youtube.json");
        var path = ctx.Request.Path.Value ?? "/";
        var host = ctx.Request.Host.Host;
        if (host.EndsWith("youtube.com"))
        {
            if (path == "/feeds/videos.xml") await Feed(ctx, yt);
            else await Http.Html(ctx, "<!DOCTYPE html><html><head><title>404 Not Found</title></head><body>404 Not Found</body></html>\n", 404);
            return;
        }
        try
        {
            JsonObject answer = path switch
            {
                "/youtube/v3/commentThreads" => Threads(ctx, yt),
                "/youtube/v3/comments" => Replies(ctx, yt),
                _ => throw new ApiError(404, "notFound", "Method not found.", "NOT_FOUND"),
            };
            await Http.Json(ctx, ctx.Q("fields") is { Length: > 0 } f ? (JsonObject)Select(answer, ParseFields(f))! : answer);
        }
        catch (ApiError e) { await Http.Json(ctx, e.Body(), e.Code); }
    }

    private static async Task Feed(HttpContext ctx, YouTubeData yt)
    {
        if (ctx.Q("channel_id") != yt.ChannelId)
        {
            await Http.Html(ctx, "<!DOCTYPE html><html><head><title>404 Not Found</title></head><body>404 Not Found</body></html>\n", 404);
            return;
        }
        XNamespace atom = "http://www.w3.org/2005/Atom", ytns = "http://www.youtube.com/xml/schemas/2015", media = "http://search.yahoo.com/mrss/";
        var channelUrl = $"https://www.youtube.com/channel/{yt.ChannelId}";
        XElement Author() => new(atom + "author", new XElement(atom + "name", yt.ChannelTitle), new XElement(atom + "uri", channelUrl));
        var feed = new XElement(atom + "feed",
            new XAttribute(XNamespace.Xmlns + "yt", ytns), new XAttribute(XNamespace.Xmlns + "media", media),
            new XElement(atom + "link", new XAttribute("rel", "self"), new XAttribute("href", $"http://www.youtube.com/feeds/videos.xml?channel_id={yt.ChannelId}")),
            new XElement(atom + "id", $"yt:channel:{yt.ChannelId[2..]}"),
            new XElement(ytns + "channelId", yt.ChannelId[2..]),
            new XElement(atom + "title", yt.ChannelTitle),
            new XElement(atom + "link", new XAttribute("rel", "alternate"), new XAttribute("href", channelUrl)),
            Author(),
            new XElement(atom + "published", Stamp(yt.ChannelPublished)),
            yt.Videos.OrderByDescending(v => v.Published).Take(15).Select(v => new XElement(atom + "entry",
                new XElement(atom + "id", $"yt:video:{v.Id}"),
                new XElement(ytns + "videoId", v.Id),
                new XElement(ytns + "channelId", yt.ChannelId),
                new XElement(atom + "title", v.Title),
                new XElement(atom + "link", new XAttribute("rel", "alternate"), new XAttribute("href", $"https://www.youtube.com/watch?v={v.Id}")),
                Author(),
                new XElement(atom + "published", Stamp(v.Published)),
                new XElement(atom + "updated", Stamp(v.Published)),
                new XElement(media + "group",
                    new XElement(media + "title", v.Title),
                    new XElement(media + "content", new XAttribute("url", $"https://www.youtube.com/v/{v.Id}?version=3"),
                        new XAttribute("type", "application/x-shockwave-flash"), new XAttribute("width", 640), new XAttribute("height", 390)),
                    new XElement(media + "thumbnail", new XAttribute("url", $"https://i1.ytimg.com/vi/{v.Id}/hqdefault.jpg"),
                        new XAttribute("width", 480), new XAttribute("height", 360)),
                    new XElement(media + "description", v.Description),
                    new XElement(media + "community",
                        new XElement(media + "starRating", new XAttribute("count", v.Likes), new XAttribute("average", "5.00"),
                            new XAttribute("min", 1), new XAttribute("max", 5)),
                        new XElement(media + "statistics", new XAttribute("views", v.Views)))))));
        await Http.Write(ctx, 200, "text/xml; charset=UTF-8", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + feed + "\n");
    }

    private static string Stamp(string date) => DateTime.Parse(date, System.Globalization.CultureInfo.InvariantCulture,
        System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal).ToString("yyyy-MM-ddTHH:mm:ss+00:00");

    private static string Zulu(string date) => Stamp(date)[..19] + "Z";

    // ---------- Data API ----------

    private static void CheckKeyAndPart(HttpContext ctx, YouTubeData yt, string[] parts)
    {
        var key = ctx.Q("key");
        if (string.IsNullOrEmpty(key))
            throw new ApiError(403, "forbidden", "The request is missing a valid API key.", "PERMISSION_DENIED");
        if (key != yt.ApiKey)
            throw new ApiError(400, "badRequest", "API key not valid. Please pass a valid API key.", "INVALID_ARGUMENT");
        var part = ctx.Q("part");
        if (string.IsNullOrEmpty(part))
            throw new ApiError(400, "required", "Required parameter: part", "INVALID_ARGUMENT", "part");
        foreach (var p in part.Split(',', StringSplitOptions.TrimEntries))
            if (!parts.Contains(p))
                throw new ApiError(400, "unknownPart", $"'{p}'", "INVALID_ARGUMENT", "part");
    }

    private JsonObject Threads(HttpContext ctx, YouTubeData yt)
    {
        CheckKeyAndPart(ctx, yt, ["id", "snippet", "replies"]);
        var parts = ctx.Q("part")!.Split(',', StringSplitOptions.TrimEntries);
        var videoId = ctx.Q("videoId") is { Length: > 0 } v ? v : throw new ApiError(400, "missingRequiredParameter",
            "No filter selected. Expected one of: allThreadsRelatedToChannelId, channelId, id, videoId", "INVALID_ARGUMENT");
        var video = yt.Videos.FirstOrDefault(v => v.Id == videoId) ?? throw new ApiError(404, "videoNotFound",
            "The video identified by the <code><a href=\"/youtube/v3/docs/commentThreads/list#videoId\">videoId</a></code> parameter could not be found.",
            "NOT_FOUND", "videoId");
        var threads = video.Comments ?? [];
        if (ctx.Q("searchTerms") is { Length: > 0 } terms)
            threads = threads.Where(t => t.Text.Contains(terms, StringComparison.OrdinalIgnoreCase)).ToList();
        threads = (ctx.Q("order") ?? "time") switch
        {
            "time" => threads.OrderByDescending(t => t.Published).ToList(),
            "relevance" => threads.OrderByDescending(t => t.Likes).ThenByDescending(t => t.Published).ToList(),
            var o => throw new ApiError(400, "invalidParameter", $"Invalid value '{o}'. Values must be one of: [time, relevance]", "INVALID_ARGUMENT", "order"),
        };
        var html = ctx.Q("textFormat") != "plainText";
        return Page(ctx, "youtube#commentThreadListResponse", videoId, threads, t =>
        {
            var item = new JsonObject { ["kind"] = "youtube#commentThread", ["etag"] = Etag("t" + t.Id + t.Likes), ["id"] = t.Id };
            if (parts.Contains("snippet"))
                item["snippet"] = new JsonObject
                {
                    ["channelId"] = yt.ChannelId, ["videoId"] = videoId, ["topLevelComment"] = Comment(yt, t, html, videoId, null),
                    ["canReply"] = true, ["totalReplyCount"] = t.Replies?.Count ?? 0, ["isPublic"] = true,
                };
            if (parts.Contains("replies") && t.Replies is { Count: > 0 } rs)
                item["replies"] = new JsonObject
                {
                    ["comments"] = new JsonArray(rs.OrderBy(r => r.Published).Take(5).Select(r => (JsonNode)Comment(yt, r, html, videoId, t.Id)).ToArray()),
                };
            return item;
        });
    }

    private JsonObject Replies(HttpContext ctx, YouTubeData yt)
    {
        CheckKeyAndPart(ctx, yt, ["id", "snippet"]);
        var parentId = ctx.Q("parentId") is { Length: > 0 } p ? p
            : throw new ApiError(400, "missingRequiredParameter", "No filter selected. Expected one of: id, parentId", "INVALID_ARGUMENT");
        var list = yt.Videos.SelectMany(v => v.Comments ?? []).Where(t => t.Id == parentId)
            .SelectMany(t => (t.Replies ?? []).OrderBy(r => r.Published)).ToList();
        var html = ctx.Q("textFormat") != "plainText";
        var snippet = ctx.Q("part")!.Contains("snippet");
        return Page(ctx, "youtube#commentListResponse", parentId, list, x =>
        {
            var c = Comment(yt, x, html, null, parentId);
            if (!snippet) c.Remove("snippet");
            return c;
        });
    }

    private static string ReplyId(YtComment c, string parent) => c.Id.Contains('.') ? c.Id : $"{parent}.{c.Id}";

    private static JsonObject Comment(YouTubeData yt, YtComment c, bool html, string? videoId, string? parentId)
    {
        // Author channel IDs are made from a hash of the author name, so one name always gives the
        // same ID, unlike YouTube, where they are the commenters' real channels.
        var authorChannel = "UC" + Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(c.Author)))[..22].Replace('+', '-').Replace('/', '_');
        var s = new JsonObject { ["channelId"] = yt.ChannelId };
        if (videoId != null) s["videoId"] = videoId;
        // The HTML text format here only escapes the text and turns newlines into <br>, whereas
        // YouTube also turns links in the text into anchors.
        s["textDisplay"] = html ? Http.Esc(c.Text).Replace("\n", "<br>") : c.Text;
        s["textOriginal"] = c.Text;
        if (parentId != null) s["parentId"] = parentId;
        s["authorDisplayName"] = "@" + c.Author;
        s["authorProfileImageUrl"] = $"https://yt3.ggpht.com/ytc/{authorChannel[2..]}=s48-c-k-c0x00ffffff-no-rj";
        s["authorChannelUrl"] = $"http://www.youtube.com/@{Uri.EscapeDataString(c.Author)}";
        s["authorChannelId"] = new JsonObject { ["value"] = authorChannel };
        s["canRate"] = true;
        s["viewerRating"] = "none";
        s["likeCount"] = c.Likes;
        s["publishedAt"] = Zulu(c.Published);
        // updatedAt always equals publishedAt in this stub, while YouTube changes it when a
        // comment is edited.
        s["updatedAt"] = Zulu(c.Published);
        var id = parentId == null ? c.Id : ReplyId(c, parentId);
        return new JsonObject { ["kind"] = "youtube#comment", ["etag"] = Etag("c" + id + c.Likes), ["id"] = id, ["snippet"] = s };
    }

    // One page of a list answer; the page token carries the scope and the offset of the next page.
    private static JsonObject Page<T>(HttpContext ctx, string kind, string scope, List<T> all, Func<T, JsonObject> json)
    {
        var max = 20;
        if (ctx.Q("maxResults") is { } m && (!int.TryParse(m, out max) || max < 1 || max > 100))
            throw new ApiError(400, "invalidParameter", $"Invalid value '{m}'. Values must be within the range: [1, 100]", "INVALID_ARGUMENT", "maxResults");
        var offset = 0;
        if (ctx.Q("pageToken") is { Length: > 0 } token)
        {
            string? decoded = null;
            try { decoded = Encoding.UTF8.GetString(Convert.FromBase64String(token.Replace('-', '+').Replace('_', '/').PadRight((token.Length + 3) / 4 * 4, '='))); }
            catch (FormatException) { }
            var parts = decoded?.Split('\n');
            if (parts is not { Length: 2 } || parts[0] != scope || !int.TryParse(parts[1], out offset) || offset < 0)
                throw new ApiError(400, "invalidPageToken", "The request specifies an invalid page token.", "INVALID_ARGUMENT", "pageToken");
        }
        var items = all.Skip(offset).Take(max).Select(x => (JsonNode)json(x)).ToArray();
        var answer = new JsonObject { ["kind"] = kind, ["etag"] = Etag(kind + scope + offset + all.Count) };
        if (offset + max < all.Count)
            answer["nextPageToken"] = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{scope}\n{offset + max}")).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        answer["pageInfo"] = new JsonObject { ["totalResults"] = items.Length, ["resultsPerPage"] = max };
        answer["items"] = new JsonArray(items);
        return answer;
    }

    private static string Etag(string seed) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(seed)))[..27].Replace('+', '-').Replace('/', '_');

    // ---------- partial responses: fields=a,b/c,d(e,f/g) ----------

    private sealed class Sel : Dictionary<string, Sel?>;

    /// <summary>
    /// This parser knows no * wildcard, which Google's partial-response syntax accepts; a * is kept
    /// as an ordinary field name and so matches nothing.
    /// </summary>
    private static Sel ParseFields(string s)
    {
        var i = 0;
        return Parse(s, ref i);

        static Sel Parse(string s, ref int i)
        {
            var sel = new Sel();
            while (i < s.Length && s[i] != ')')
            {
                var start = i;
                while (i < s.Length && s[i] is not (',' or '(' or ')')) i++;
                var names = s[start..i].Trim().Split('/');
                Sel? sub = null;
                if (i < s.Length && s[i] == '(') { i++; sub = Parse(s, ref i); i++; }
                for (var k = names.Length - 1; k > 0; k--) sub = new Sel { [names[k]] = sub };
                Merge(sel, names[0], sub);
                if (i < s.Length && s[i] == ',') i++;
            }
            return sel;
        }

        static void Merge(Sel into, string name, Sel? sub)
        {
            if (!into.TryGetValue(name, out var have)) into[name] = sub;
            else if (have == null || sub == null) into[name] = null;
            else foreach (var (k, v) in sub) Merge(have, k, v);
        }
    }

    private static JsonNode? Select(JsonNode? node, Sel sel) => node switch
    {
        JsonArray a => new JsonArray(a.Select(x => Select(x, sel)).ToArray()),
        JsonObject o => new JsonObject(o.Where(kv => sel.ContainsKey(kv.Key)).Select(kv =>
            KeyValuePair.Create(kv.Key, sel[kv.Key] is { } sub ? Select(kv.Value, sub) : kv.Value?.DeepClone()))),
        _ => node?.DeepClone(),
    };
}
