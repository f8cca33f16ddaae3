// Stand-in for the WordPress site of the news portal (https://news-portal.example): its REST API
// (/?rest_route=/wp/v2/... and /wp-json/wp/v2/...: posts with _embed and _fields, categories,
// tags, users, comments, media) and its plain pages, from data/site.json, posts.json, comments.json.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Servers;

public record SiteData(string Host, string Name, string Description, int GmtOffset,
    List<UserData> Users, List<TermData> Categories, List<TermData> Tags);
public record UserData(int Id, string Name, string Slug, string? Description, string? Url);
public record TermData(int Id, string Name, string Slug, string? Description, int Parent);
public record PostData(int Id, string Date, string? Modified, string Slug, string Title, string Content, string? Excerpt,
    int Author, int[] Categories, int[]? Tags, string? Image, bool Sticky);
public record CommentData(int Id, int Post, int Parent, string AuthorName, string Date, string Content);

/// <summary>A WordPress REST error: {"code":..,"message":..,"data":{"status":..}}.</summary>
public sealed class WpError(int status, string code, string message, JsonObject? data = null) : Exception(message)
{
    public int Status => status;
    public JsonObject Body()
    {
        var d = data ?? new JsonObject();
        d["status"] = status;
        return new JsonObject { ["code"] = code, ["message"] = Message, ["data"] = d };
    }
}

public sealed class WordPress(DataFiles data)
{
    public async Task Handle(HttpContext ctx)
    {
        var r = new Req(ctx, data.Read<SiteData>("site.json"), data.Read<List<PostData>>("posts.json"),
            data.Read<List<CommentData>>("comments.json"));
        var path = ctx.Request.Path.Value ?? "/";
        var route = ctx.Q("rest_route") ?? (path.StartsWith("/wp-json") ? path["/wp-json".Length..] : null);
        if (route == null) { await r.Page(path); return; }
        try { await r.Rest(route.TrimEnd('/')); }
        catch (WpError e) { await Http.Json(ctx, e.Body(), e.Status); }
    }

    private sealed class Req(HttpContext ctx, SiteData site, List<PostData> posts, List<CommentData> comments)
    {
        private string Home => "https://" + site.Host;
        private string Api(string route, string? query = null) => $"{Home}/wp-json/wp/v2/{route}" + (query == null ? "" : "?" + query);

        // ---------- REST ----------

        public async Task Rest(string route)
        {
            // Any method but GET or HEAD gets 401 rest_forbidden on every route here, unknown
            // routes included. WordPress answers by route and method, for example rest_no_route
            // where a route doesn't register the method.
            if (!HttpMethods.IsGet(ctx.Request.Method) && !HttpMethods.IsHead(ctx.Request.Method))
                throw new WpError(401, "rest_forbidden", "Sorry, you are not allowed to do that.");
            if (route is "" or "/")
            {
                // This index carries fewer keys than the WordPress one, which also lists every
                // route it serves under routes.
                await Http.Json(ctx, new JsonObject
                {
                    ["name"] = site.Name, ["description"] = site.Description, ["url"] = Home, ["home"] = Home,
                    ["gmt_offset"] = site.GmtOffset.ToString(), ["timezone_string"] = "",
                    ["namespaces"] = new JsonArray("oembed/1.0", "wp/v2"), ["authentication"] = new JsonArray(),
                });
                return;
            }
            var parts = route.Trim('/').Split('/');
            if (parts.Length < 3 || parts[0] != "wp" || parts[1] != "v2") throw NoRoute();
            // Only /wp/v2/<type> and /wp/v2/<type>/<id> are served. So the types/...,
            // taxonomies/... and posts/<id>/revisions links written below end in rest_no_route
            // here, though WordPress serves those routes.
            int? id = parts.Length == 4 && int.TryParse(parts[3], out var n) ? n : parts.Length == 3 ? null : throw NoRoute();
            switch (parts[2])
            {
                case "posts": await Posts(id); break;
                case "categories": await Terms(id, "category", site.Categories, "categories"); break;
                case "tags": await Terms(id, "post_tag", site.Tags, "tags"); break;
                case "users": await Users(id); break;
                case "comments": await Comments(id); break;
                case "media": await Media(id); break;
                default: throw NoRoute();
            }
        }

        private static WpError NoRoute() => new(404, "rest_no_route", "No route was found matching the URL and request method.");

        private Task Posts(int? id)
        {
            if (id != null) return One(posts.FirstOrDefault(x => x.Id == id), PostJson, PostEmbed, "rest_post_invalid_id", "Invalid post ID.");
            // Post parameters not read here, such as after, before or offset, are ignored, whereas
            // WordPress applies them.
            var q = By(posts, "include", p => [p.Id]);
            q = By(q, "exclude", p => [p.Id], true);
            q = By(q, "author", p => [p.Author]);
            q = By(q, "author_exclude", p => [p.Author], true);
            q = By(q, "categories", p => p.Categories);
            q = By(q, "categories_exclude", p => p.Categories, true);
            q = By(q, "tags", p => p.Tags ?? []);
            q = By(q, "tags_exclude", p => p.Tags ?? [], true);
            if (Strings("slug") is { } slugs) q = q.Where(p => slugs.Contains(p.Slug));
            if (Bool("sticky") is { } sticky) q = q.Where(p => p.Sticky == sticky);
            q = Search(q, p => p.Title, Excerpt, p => Http.PlainText(p.Content));
            var (orderBy, search) = (ctx.Q("orderby") ?? "date", ctx.Q("search")?.Trim());
            if (orderBy == "relevance" && string.IsNullOrEmpty(search))
                throw new WpError(400, "rest_no_search_term_defined", "You need to define a search term to order by relevance.");
            // parent and include_slugs are named in the error text yet rejected here, though
            // WordPress accepts them. relevance ranks only by whether the title contains the whole
            // search text, then by date, which is cruder than the WordPress ranking.
            Func<PostData, IComparable> key = orderBy switch
            {
                "date" => p => p.Date, "modified" => p => p.Modified ?? p.Date, "id" => p => p.Id,
                "title" => p => p.Title, "slug" => p => p.Slug, "author" => p => p.Author, "include" => p => Position("include", p.Id),
                "relevance" => p => (p.Title.Contains(search!, StringComparison.OrdinalIgnoreCase) ? 1 : 0, p.Date),
                _ => throw Invalid("orderby", "orderby is not one of author, date, id, include, modified, parent, relevance, slug, include_slugs, title."),
            };
            return List(Order(q, key, "desc", p => p.Id), PostJson, PostEmbed, "rest_post_invalid_page_number");
        }

        private Task Terms(int? id, string taxonomy, List<TermData> terms, string route)
        {
            int[] Of(PostData p) => taxonomy == "category" ? p.Categories : p.Tags ?? [];
            int Count(TermData t) => posts.Count(p => Of(p).Contains(t.Id));
            JsonObject Json(TermData t)
            {
                var j = new JsonObject
                {
                    ["id"] = t.Id, ["count"] = Count(t), ["description"] = t.Description ?? "", ["link"] = TermLink(t, taxonomy),
                    ["name"] = t.Name, ["slug"] = t.Slug, ["taxonomy"] = taxonomy, ["parent"] = t.Parent, ["meta"] = new JsonArray(),
                    ["_links"] = Links(("self", Api($"{route}/{t.Id}"), false), ("collection", Api(route), false),
                        ("about", Api($"taxonomies/{taxonomy}"), false), ("wp:post_type", Api("posts", $"{route}={t.Id}"), false)),
                };
                if (taxonomy != "category") j.Remove("parent");
                return j;
            }
            if (id != null) return One(terms.FirstOrDefault(x => x.Id == id), Json, NoEmbed, "rest_term_invalid", "Term does not exist.");
            var q = By(terms, "include", t => [t.Id]);
            q = By(q, "exclude", t => [t.Id], true);
            if (Bool("hide_empty") == true) q = q.Where(t => Count(t) > 0);
            if (taxonomy == "category") q = By(q, "parent", t => [t.Parent]);
            if (ctx.Q("post") != null)
            {
                var ids = posts.FirstOrDefault(x => x.Id == Int("post", 0, 0, int.MaxValue)) is { } p ? Of(p) : [];
                q = q.Where(t => ids.Contains(t.Id));
            }
            if (Strings("slug") is { } slugs) q = q.Where(t => slugs.Contains(t.Slug));
            q = Search(q, t => t.Name, t => t.Slug);
            // include_slugs is named in the error text yet rejected here, though WordPress accepts
            // it for terms.
            Func<TermData, IComparable> key = (ctx.Q("orderby") ?? "name") switch
            {
                "name" => t => t.Name, "id" => t => t.Id, "slug" => t => t.Slug, "count" => t => Count(t),
                "description" => t => t.Description ?? "", "term_group" => t => 0, "include" => t => Position("include", t.Id),
                _ => throw Invalid("orderby", "orderby is not one of id, include, name, slug, include_slugs, term_group, description, count."),
            };
            return List(Order(q, key, "asc", t => t.Id), Json, NoEmbed, null);
        }

        private Task Users(int? id)
        {
            // As for a visitor who is not logged in, only authors of published posts are listed.
            var authors = site.Users.Where(u => posts.Any(p => p.Author == u.Id));
            if (id != null) return One(authors.FirstOrDefault(x => x.Id == id), UserJson, NoEmbed, "rest_user_invalid_id", "Invalid user ID.");
            var q = By(authors, "include", u => [u.Id]);
            q = By(q, "exclude", u => [u.Id], true);
            if (Strings("slug") is { } slugs) q = q.Where(u => slugs.Contains(u.Slug));
            q = Search(q, u => u.Name, u => u.Slug);
            // include_slugs and email are named in the error text yet rejected here.
            Func<UserData, IComparable> key = (ctx.Q("orderby") ?? "name") switch
            {
                "name" => u => u.Name, "id" or "registered_date" => u => u.Id, "slug" => u => u.Slug,
                "include" => u => Position("include", u.Id), "url" => u => u.Url ?? "",
                _ => throw Invalid("orderby", "orderby is not one of id, include, name, registered_date, slug, include_slugs, email, url."),
            };
            return List(Order(q, key, "asc", u => u.Id), UserJson, NoEmbed, null);
        }

        private Task Comments(int? id)
        {
            if (id != null) return One(comments.FirstOrDefault(x => x.Id == id), CommentJson, NoEmbed, "rest_comment_invalid_id", "Invalid comment ID.");
            var q = By(comments, "post", c => [c.Post]);
            q = By(q, "parent", c => [c.Parent]);
            q = By(q, "include", c => [c.Id]);
            q = By(q, "exclude", c => [c.Id], true);
            q = Search(q, c => c.Content);
            Func<CommentData, IComparable> key = (ctx.Q("orderby") ?? "date_gmt") switch
            {
                "date" or "date_gmt" => c => c.Date, "id" => c => c.Id, "post" => c => c.Post, "parent" => c => c.Parent,
                "type" => c => "comment", "include" => c => Position("include", c.Id),
                _ => throw Invalid("orderby", "orderby is not one of date, date_gmt, id, include, post, parent, type."),
            };
            // Past the last page, comments come back as an empty list here, since no past-end code
            // is passed. WordPress answers 400 rest_comment_invalid_page_number instead.
            return List(Order(q, key, "desc", c => c.Id), CommentJson, NoEmbed, null);
        }

        private Task Media(int? id)
        {
            var all = posts.Where(p => p.Image != null);
            if (id != null) return One(all.FirstOrDefault(p => MediaId(p) == id), MediaJson, NoEmbed, "rest_post_invalid_id", "Invalid post ID.");
            return List(Order(By(all, "parent", p => [p.Id]), p => p.Date, "desc", p => p.Id), MediaJson, NoEmbed, "rest_post_invalid_page_number");
        }

        /// <summary>
        /// With NoEmbed, terms, users, comments and media embed nothing under _embed, even where
        /// their _links mark a link embeddable. Examples are a comment's up and in-reply-to, or a
        /// media item's author and replies, all of which WordPress would embed.
        /// </summary>
        private static JsonArray? NoEmbed<T>(T item, string rel) => null;

        private Task One<T>(T? item, Func<T, JsonObject> json, Func<T, string, JsonArray?> embed, string code, string message) where T : class
            => item == null ? throw new WpError(404, code, message) : Http.Json(ctx, Shape(json(item), rel => embed(item, rel)));

        // Keeps the items with one of the ids the parameter lists (or, with exclude, those with none).
        private IEnumerable<T> By<T>(IEnumerable<T> q, string name, Func<T, IEnumerable<int>> ids, bool exclude = false)
            => Ints(name) is { } want ? q.Where(x => ids(x).Any(want.Contains) != exclude) : q;

        // WordPress search: every word of the search parameter appears in one of the fields.
        private IEnumerable<T> Search<T>(IEnumerable<T> q, params Func<T, string>[] fields)
        {
            var words = ctx.Q("search")?.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return words is { Length: > 0 } ? q.Where(x => words.All(w => fields.Any(f => f(x).Contains(w, StringComparison.OrdinalIgnoreCase)))) : q;
        }

        private int Position(string name, int id) => Array.IndexOf(Ints(name) ?? [], id);

        // ---------- shapes ----------

        private JsonObject PostJson(PostData p) => new()
        {
            ["id"] = p.Id, ["date"] = p.Date, ["date_gmt"] = Gmt(p.Date), ["guid"] = Rendered($"{Home}/?p={p.Id}"),
            ["modified"] = p.Modified ?? p.Date, ["modified_gmt"] = Gmt(p.Modified ?? p.Date), ["slug"] = p.Slug,
            ["status"] = "publish", ["type"] = "post", ["link"] = PostLink(p), ["title"] = Rendered(Texturize(p.Title)),
            ["content"] = new JsonObject { ["rendered"] = p.Content + "\n", ["protected"] = false },
            ["excerpt"] = new JsonObject { ["rendered"] = $"<p>{Texturize(Excerpt(p))}</p>\n", ["protected"] = false },
            ["author"] = p.Author, ["featured_media"] = p.Image == null ? 0 : MediaId(p), ["comment_status"] = "open",
            ["ping_status"] = "open", ["sticky"] = p.Sticky, ["template"] = "", ["format"] = "standard",
            ["meta"] = new JsonObject { ["footnotes"] = "" }, ["categories"] = new JsonArray(p.Categories.Select(c => (JsonNode)c).ToArray()),
            ["tags"] = new JsonArray((p.Tags ?? []).Select(c => (JsonNode)c).ToArray()),
            ["_links"] = Links(new[]
            {
                ("self", Api($"posts/{p.Id}"), false), ("collection", Api("posts"), false), ("about", Api("types/post"), false),
                ("author", Api($"users/{p.Author}"), true), ("replies", Api("comments", $"post={p.Id}"), true),
                ("version-history", Api($"posts/{p.Id}/revisions"), false),
            }.Concat(p.Image != null ? [("wp:featuredmedia", Api($"media/{MediaId(p)}"), true)] : Array.Empty<(string, string, bool)>())
             .Append(("wp:attachment", Api("media", $"parent={p.Id}"), false)).ToArray(),
                ("wp:term", new JsonArray(
                    new JsonObject { ["taxonomy"] = "category", ["embeddable"] = true, ["href"] = Api("categories", $"post={p.Id}") },
                    new JsonObject { ["taxonomy"] = "post_tag", ["embeddable"] = true, ["href"] = Api("tags", $"post={p.Id}") }))),
        };

        private JsonArray? PostEmbed(PostData p, string rel) => rel switch
        {
            "author" => new JsonArray(site.Users.FirstOrDefault(u => u.Id == p.Author) is { } u
                ? Pick(UserJson(u), ["id", "name", "url", "description", "link", "slug", "avatar_urls", "_links"])
                : new WpError(404, "rest_user_invalid_id", "Invalid user ID.").Body()),
            "wp:featuredmedia" => new JsonArray(Pick(MediaJson(p), ["id", "date", "slug", "type", "link", "title", "author",
                "featured_media", "caption", "alt_text", "media_type", "mime_type", "media_details", "source_url", "_links"])),
            "wp:term" => new JsonArray(
                new JsonArray(p.Categories.Select(c => site.Categories.FirstOrDefault(t => t.Id == c)).OfType<TermData>()
                    .Select(t => (JsonNode)TermEmbed(t, "category", "categories")).ToArray()),
                new JsonArray((p.Tags ?? []).Select(c => site.Tags.FirstOrDefault(t => t.Id == c)).OfType<TermData>()
                    .Select(t => (JsonNode)TermEmbed(t, "post_tag", "tags")).ToArray())),
            "replies" => new JsonArray(new JsonArray(comments.Where(c => c.Post == p.Id).OrderByDescending(c => c.Date)
                .Select(c => (JsonNode)Pick(CommentJson(c), ["id", "parent", "author", "author_name", "author_url", "date", "content",
                    "link", "type", "author_avatar_urls", "_links"])).ToArray())),
            _ => null,
        };

        private JsonObject TermEmbed(TermData t, string taxonomy, string route) => new()
        {
            ["id"] = t.Id, ["link"] = TermLink(t, taxonomy), ["name"] = t.Name, ["slug"] = t.Slug, ["taxonomy"] = taxonomy,
            ["_links"] = Links(("self", Api($"{route}/{t.Id}"), false), ("collection", Api(route), false),
                ("about", Api($"taxonomies/{taxonomy}"), false), ("wp:post_type", Api("posts", $"{route}={t.Id}"), false)),
        };

        private JsonObject UserJson(UserData u) => new()
        {
            ["id"] = u.Id, ["name"] = u.Name, ["url"] = u.Url ?? "", ["description"] = u.Description ?? "",
            ["link"] = $"{Home}/author/{u.Slug}/", ["slug"] = u.Slug, ["avatar_urls"] = Avatars(u.Slug), ["meta"] = new JsonArray(),
            ["_links"] = Links(("self", Api($"users/{u.Id}"), false), ("collection", Api("users"), false)),
        };

        private JsonObject CommentJson(CommentData c) => new()
        {
            ["id"] = c.Id, ["post"] = c.Post, ["parent"] = c.Parent, ["author"] = 0, ["author_name"] = c.AuthorName,
            ["author_url"] = "", ["date"] = c.Date, ["date_gmt"] = Gmt(c.Date),
            ["content"] = Rendered($"<p>{c.Content}</p>\n"),
            ["link"] = (posts.FirstOrDefault(p => p.Id == c.Post) is { } p ? PostLink(p) : $"{Home}/?p={c.Post}") + $"#comment-{c.Id}",
            ["status"] = "approved", ["type"] = "comment", ["author_avatar_urls"] = Avatars(c.AuthorName), ["meta"] = new JsonArray(),
            ["_links"] = Links(new[] { ("self", Api($"comments/{c.Id}"), false), ("collection", Api("comments"), false) }
                .Concat(c.Parent != 0 ? [("in-reply-to", Api($"comments/{c.Parent}"), true)] : Array.Empty<(string, string, bool)>())
                .ToArray(), ("up", new JsonArray(new JsonObject { ["embeddable"] = true, ["post_type"] = "post", ["href"] = Api($"posts/{c.Post}") }))),
        };

        private JsonObject MediaJson(PostData p)
        {
            var file = p.Image!;
            var (stem, ext) = (file[..file.LastIndexOf('.')], file[file.LastIndexOf('.')..]);
            var mime = ext is ".png" ? "image/png" : ext is ".webp" ? "image/webp" : "image/jpeg";
            // Every image gets the same five sizes and the same full dimensions whatever the file
            // is, and file sizes are computed from width and height. WordPress reads these from
            // the uploaded image.
            var sizes = new JsonObject();
            foreach (var (name, w, h) in new[] { ("thumbnail", 150, 150), ("medium", 300, 200), ("medium_large", 768, 512), ("large", 1024, 683), ("full", 1200, 800) })
            {
                var f = name == "full" ? file : $"{stem}-{w}x{h}{ext}";
                sizes[name] = new JsonObject
                {
                    ["file"] = Path.GetFileName(f), ["width"] = w, ["height"] = h, ["filesize"] = w * h / 9, ["mime_type"] = mime,
                    ["source_url"] = $"{Home}/wp-content/uploads/{f}",
                };
            }
            return new JsonObject
            {
                ["id"] = MediaId(p), ["date"] = p.Date, ["date_gmt"] = Gmt(p.Date), ["slug"] = Path.GetFileName(stem), ["status"] = "inherit",
                ["type"] = "attachment", ["link"] = $"{PostLink(p)}{Path.GetFileName(stem)}/", ["title"] = Rendered(Path.GetFileName(stem)),
                ["author"] = p.Author, ["featured_media"] = 0, ["caption"] = Rendered(""), ["alt_text"] = Texturize(p.Title),
                ["media_type"] = "image", ["mime_type"] = mime, ["post"] = p.Id,
                ["media_details"] = new JsonObject
                {
                    ["width"] = 1200, ["height"] = 800, ["file"] = file, ["filesize"] = 160000, ["sizes"] = sizes, ["image_meta"] = new JsonObject(),
                },
                ["source_url"] = $"{Home}/wp-content/uploads/{file}",
                ["_links"] = Links(("self", Api($"media/{MediaId(p)}"), false), ("collection", Api("media"), false),
                    ("about", Api("types/attachment"), false), ("author", Api($"users/{p.Author}"), true),
                    ("replies", Api("comments", $"post={MediaId(p)}"), true)),
            };
        }

        /// <summary>
        /// Media exist here only as the Image of a post, with an id derived from the post's id; for
        /// example, post 7 gives media 50007. In WordPress attachments are posts of their own, with
        /// their own ids.
        /// </summary>
        private static int MediaId(PostData p) => p.Id + 50000;
        private string PostLink(PostData p) => $"{Home}/{p.Date[..4]}/{p.Date[5..7]}/{p.Date[8..10]}/{p.Slug}/";
        private string TermLink(TermData t, string taxonomy) => $"{Home}/{(taxonomy == "category" ? "category" : "tag")}/{t.Slug}/";
        /// <summary>
        /// Offsets are whole hours here, since GmtOffset is an int. WordPress also allows
        /// fractional offsets such as 5.5.
        /// </summary>
        private string Gmt(string local) => DateTime.Parse(local, CultureInfo.InvariantCulture).AddHours(-site.GmtOffset).ToString("yyyy-MM-ddTHH:mm:ss");
        private static JsonObject Rendered(string s) => new() { ["rendered"] = s };
        /// <summary>
        /// Only &amp;, &lt; and &gt; are escaped. WordPress's texturizing also turns quotes, dashes
        /// and ellipses into typographic characters.
        /// </summary>
        private static string Texturize(string s) => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

        private static string Excerpt(PostData p)
        {
            if (!string.IsNullOrEmpty(p.Excerpt)) return p.Excerpt;
            var words = Http.PlainText(p.Content).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            return words.Length <= 55 ? string.Join(' ', words) : string.Join(' ', words.Take(55)) + " [&hellip;]";
        }

        private static JsonObject Avatars(string who)
        {
            // The avatar hash is taken from a user's slug or a commenter's name. WordPress hashes
            // the email address, so these URLs differ from real ones.
            var hash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(who.Trim().ToLowerInvariant())));
            return new JsonObject
            {
                ["24"] = $"https://secure.gravatar.com/avatar/{hash}?s=24&d=mm&r=g",
                ["48"] = $"https://secure.gravatar.com/avatar/{hash}?s=48&d=mm&r=g",
                ["96"] = $"https://secure.gravatar.com/avatar/{hash}?s=96&d=mm&r=g",
            };
        }

        // _links as WordPress writes them: rel -> [{"embeddable":true?,"href":...}], plus the curies.
        private static JsonObject Links((string Rel, string Href, bool Embeddable)[] links, params (string Rel, JsonArray Value)[] more)
        {
            var o = new JsonObject();
            foreach (var (rel, href, embeddable) in links)
                o[rel] = new JsonArray(embeddable ? new JsonObject { ["embeddable"] = true, ["href"] = href } : new JsonObject { ["href"] = href });
            foreach (var (rel, value) in more) o[rel] = value;
            o["curies"] = new JsonArray(new JsonObject { ["name"] = "wp", ["href"] = "https://api.w.org/{rel}", ["templated"] = true });
            return o;
        }

        private static JsonObject Links(params (string Rel, string Href, bool Embeddable)[] links) => Links(links, []);

        // ---------- request parameters, _fields, _embed, paging ----------

        private static WpError Invalid(string name, string why) => new(400, "rest_invalid_param", $"Invalid parameter(s): {name}",
            new JsonObject { ["params"] = new JsonObject { [name] = why } });

        private int[]? Ints(string name)
        {
            var v = ctx.Q(name);
            if (v == null) return null;
            var parts = v.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // The message always names index 0, whichever entry fails. WordPress names the index
            // of the failing entry.
            return parts.All(s => int.TryParse(s, out var n) && n >= 0) ? parts.Select(int.Parse).ToArray()
                : throw Invalid(name, $"{name}[0] is not of type integer.");
        }

        private string[]? Strings(string name) => ctx.Q(name)?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        private int Int(string name, int fallback, int min, int max)
        {
            var v = ctx.Q(name);
            if (v == null) return fallback;
            if (!int.TryParse(v, out var n)) throw Invalid(name, $"{name} is not of type integer.");
            return n >= min && n <= max ? n : throw Invalid(name, max == int.MaxValue
                ? $"{name} must be greater than or equal to {min}" : $"{name} must be between {min} (inclusive) and {max} (inclusive)");
        }

        private bool? Bool(string name) => ctx.Q(name)?.ToLowerInvariant() switch
        {
            null => null, "true" or "1" => true, "false" or "0" or "" => false,
            _ => throw Invalid(name, $"{name} is not of type boolean."),
        };

        private IEnumerable<T> Order<T>(IEnumerable<T> q, Func<T, IComparable> key, string fallback, Func<T, int> id)
        {
            var order = ctx.Q("order") ?? fallback;
            return order switch
            {
                "asc" => q.OrderBy(key).ThenBy(id),
                "desc" => q.OrderByDescending(key).ThenByDescending(id),
                _ => throw Invalid("order", "order is not one of asc and desc."),
            };
        }

        private async Task List<T>(IEnumerable<T> all, Func<T, JsonObject> json, Func<T, string, JsonArray?> embed, string? pastEndCode)
        {
            var perPage = Int("per_page", 10, 1, 100);
            var page = Int("page", 1, 1, int.MaxValue);
            var list = all.ToList();
            var pages = (list.Count + perPage - 1) / perPage;
            if (page > pages && list.Count > 0 && pastEndCode != null)
                throw new WpError(400, pastEndCode, "The page number requested is larger than the number of pages available.");
            ctx.Response.Headers["X-WP-Total"] = list.Count.ToString();
            ctx.Response.Headers["X-WP-TotalPages"] = pages.ToString();
            var items = list.Skip((page - 1) * perPage).Take(perPage).Select(x => (JsonNode)Shape(json(x), rel => embed(x, rel)));
            await Http.Json(ctx, new JsonArray(items.ToArray()));
        }

        // _fields keeps the named fields (a.b names a part of a); _embed then embeds the links left in
        // _links that are embeddable (all of them, or those that _embed names).
        private JsonObject Shape(JsonObject full, Func<string, JsonArray?> embed)
        {
            var fields = ctx.Q("_fields")?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var o = fields is { Length: > 0 } ? Pick(full, fields) : full;
            var wanted = ctx.Q("_embed");
            if (wanted == null || o["_links"] is not JsonObject links) return o;
            var only = wanted is "" or "1" or "true" ? null : wanted.Split(',', StringSplitOptions.TrimEntries);
            var embedded = new JsonObject();
            foreach (var (rel, value) in links)
                if ((only == null || only.Contains(rel)) && value is JsonArray arr && arr.Any(l => l?["embeddable"]?.GetValue<bool>() == true)
                    && embed(rel) is { } e)
                    embedded[rel] = e;
            if (embedded.Count > 0) o["_embedded"] = embedded;
            return o;
        }

        private static JsonObject Pick(JsonObject src, IEnumerable<string> fields)
        {
            var dst = new JsonObject();
            foreach (var g in fields.Select(f => f.Split('.', 2)).GroupBy(p => p[0]))
            {
                if (!src.TryGetPropertyValue(g.Key, out var v)) continue;
                dst[g.Key] = g.Any(p => p.Length == 1) || v is not JsonObject o ? v?.DeepClone() : Pick(o, g.Select(p => p[1]));
            }
            return dst;
        }

        // ---------- plain pages ----------

        public Task Page(string path)
        {
            // Only the home page, ?p=, ?s=, /category/<slug> and post slugs are served. Any other
            // path is looked up as a post slug from its last segment. So a /tag/<slug>/ or
            // /author/<slug>/ link gives a 404 unless a post has that slug, where WordPress shows
            // an archive.
            var segs = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segs.FirstOrDefault() is "wp-content" or "wp-includes" or "wp-admin" or "feed")
                return Http.Html(ctx, Layout("الصفحة غير موجودة", "<p>404</p>"), 404);
            // Only the home list is cut to ten posts, and no list has further pages. Search and
            // category lists show every match at once, while WordPress pages these lists.
            var byDate = posts.OrderByDescending(p => p.Date).ThenByDescending(p => p.Id);
            if (ctx.Q("p") is { } pid)
                return posts.FirstOrDefault(p => p.Id.ToString() == pid) is { } byId ? PostPage(byId) : NotFound();
            if (ctx.Q("s") is { } s)
                return ListPage($"نتائج البحث عن: {s}", byDate.Where(p => (p.Title + " " + Http.PlainText(p.Content)).Contains(s, StringComparison.OrdinalIgnoreCase)));
            if (segs.Length == 0)
                return ListPage(site.Name, byDate.Take(10));
            if (segs is ["category", var slug])
                return site.Categories.FirstOrDefault(t => t.Slug == slug) is { } c ? ListPage(c.Name, byDate.Where(p => p.Categories.Contains(c.Id))) : NotFound();
            var last = Uri.UnescapeDataString(segs[^1]);
            return posts.FirstOrDefault(p => p.Slug == last) is { } post ? PostPage(post) : NotFound();
        }

        private Task NotFound() => Http.Html(ctx, Layout("الصفحة غير موجودة", "<h1 class=\"page-title\">عذرا، الصفحة غير موجودة</h1>"), 404);

        private Task ListPage(string title, IEnumerable<PostData> list) => Http.Html(ctx, Layout(title,
            $"<h1 class=\"page-title\">{Http.Esc(title)}</h1>\n<ul class=\"posts\">\n" + string.Concat(list.Select(p =>
                $"<li class=\"post-{p.Id}\"><a href=\"{PostLink(p)}\">{Http.Esc(p.Title)}</a> <time datetime=\"{p.Date}\">{p.Date[..10]}</time></li>\n")) + "</ul>"));

        private Task PostPage(PostData p)
        {
            var author = site.Users.FirstOrDefault(u => u.Id == p.Author);
            var cats = p.Categories.Select(c => site.Categories.FirstOrDefault(t => t.Id == c)).OfType<TermData>()
                .Select(c => $"<a href=\"{TermLink(c, "category")}\" rel=\"category tag\">{Http.Esc(c.Name)}</a>");
            var list = comments.Where(c => c.Post == p.Id).OrderBy(c => c.Date).ToList();
            var image = p.Image == null ? "" : $"<img class=\"wp-post-image\" src=\"{Home}/wp-content/uploads/{p.Image}\" alt=\"\">\n";
            return Http.Html(ctx, Layout(p.Title,
                $"<article id=\"post-{p.Id}\" class=\"post-{p.Id} post type-post status-publish\">\n" +
                $"<h1 class=\"entry-title\">{Http.Esc(p.Title)}</h1>\n" +
                $"<div class=\"entry-meta\"><time class=\"entry-date\" datetime=\"{p.Date}\">{p.Date[..10]}</time> " +
                $"<span class=\"author\"><a href=\"{Home}/author/{author?.Slug}/\">{Http.Esc(author?.Name)}</a></span> " +
                $"<span class=\"cat-links\">{string.Join("، ", cats)}</span></div>\n{image}" +
                $"<div class=\"entry-content\">\n{p.Content}\n</div>\n" +
                $"<section id=\"comments\"><h2 class=\"comments-title\">{list.Count} تعليقات</h2>\n<ol class=\"comment-list\">\n" +
                string.Concat(list.Select(c => $"<li id=\"comment-{c.Id}\" class=\"comment\"><b class=\"fn\">{Http.Esc(c.AuthorName)}</b> " +
                                               $"<time datetime=\"{c.Date}\">{c.Date[..10]}</time><p>{c.Content}</p></li>\n")) +
                "</ol></section>\n</article>"));
        }

        private string Layout(string title, string main) =>
            $"<!DOCTYPE html>\n<html dir=\"rtl\" lang=\"ar\">\n<head>\n<meta charset=\"UTF-8\">\n<title>{Http.Esc(title)} &#8211; {Http.Esc(site.Name)}</title>\n" +
            $"<link rel=\"https://api.w.org/\" href=\"{Home}/wp-json/\">\n</head>\n<body>\n" +
            $"<header class=\"site-header\"><a class=\"site-title\" href=\"{Home}/\">{Http.Esc(site.Name)}</a> " +
            $"<p class=\"site-description\">{Http.Esc(site.Description)}</p></header>\n<main id=\"main\">\n{main}\n</main>\n</body>\n</html>\n";
    }
}
