// Stand-in plumbing shared by the server stand-ins: the data files (read afresh on each request)
// and small helpers to write HTTP answers.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers;

public sealed class DataFiles(string dir)
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true,
    };

    public string Dir { get; } = dir;

    /// <summary>The site's host name, read once at start (the certificate is made for it).</summary>
    public string SiteHost { get; } = ReadFile<SiteData>(dir, "site.json").Host.ToLowerInvariant();

    /// <summary>Reads and parses data/<paramref name="name"/> now (so edits show at once).</summary>
    public T Read<T>(string name) => ReadFile<T>(Dir, name);

    private static T ReadFile<T>(string dir, string name)
    {
        for (var attempt = 0; ; attempt++)
        {
            try { return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dir, name)), Options)!; }
            catch (Exception e) when (attempt < 3 && e is IOException or JsonException) { Thread.Sleep(100); } // being written
        }
    }
}

/// <summary>Answers with the status and content types the real services use.</summary>
public static class Http
{
    private static readonly JsonSerializerOptions Out = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = false,
    };

    public static string Serialize(JsonNode? node) => node?.ToJsonString(Out) ?? "null";

    public static Task Json(HttpContext ctx, JsonNode? body, int status = 200, string type = "application/json; charset=UTF-8")
        => Write(ctx, status, type, Serialize(body));

    public static Task Text(HttpContext ctx, int status, string body) => Write(ctx, status, "text/plain; charset=UTF-8", body);

    public static Task Html(HttpContext ctx, string body, int status = 200) => Write(ctx, status, "text/html; charset=UTF-8", body);

    public static Task Write(HttpContext ctx, int status, string type, string body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = type;
        return ctx.Response.WriteAsync(body);
    }

    public static string? Q(this HttpContext ctx, string name)
        => ctx.Request.Query.TryGetValue(name, out var v) ? v.ToString() : null;

    public static string Esc(string? s) => System.Net.WebUtility.HtmlEncode(s ?? "");

    /// <summary>The text of an HTML fragment (tags dropped, entities decoded).</summary>
    public static string PlainText(string html) => System.Net.WebUtility.HtmlDecode(
        System.Text.RegularExpressions.Regex.Replace(html, "<[^>]*>", " ")).Trim();
}
