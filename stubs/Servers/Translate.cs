// Stand-in for Google's translate endpoint (translate.googleapis.com/translate_a/single: client,
// sl, tl, dt, q, dj=1). A plain word-by-word translation from data/glossary.json (phrases of up to
// four words first); unknown words, HTML tags and punctuation pass through unchanged.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servers;

public sealed partial class Translate(DataFiles data)
{
    [GeneratedRegex(@"<[^>]*>|&#?\w+;|[\p{L}\p{M}\p{N}]+|\s+|.", RegexOptions.Singleline)]
    private static partial Regex Tokens();

    [GeneratedRegex(@"\p{IsArabic}")]
    private static partial Regex Arabic();

    private static readonly Dictionary<string, string> And = new() { ["fr"] = "et", ["en"] = "and", ["ar"] = "و" };

    public async Task Handle(HttpContext ctx)
    {
        if (ctx.Request.Path != "/translate_a/single") { await Http.Text(ctx, 404, "Not Found\n"); return; }
        var (q, tl) = (ctx.Q("q"), ctx.Q("tl"));
        if (q == null || string.IsNullOrEmpty(tl)) { await Http.Text(ctx, 400, "Bad Request: q and tl are required\n"); return; }
        var glossary = data.Read<List<Dictionary<string, string>>>("glossary.json");
        var sl = ctx.Q("sl") is { Length: > 0 } s && s != "auto" ? s : Detect(q, glossary);

        var words = glossary.Where(e => e.ContainsKey(sl) && e.ContainsKey(tl))
            .GroupBy(e => Key(e[sl])).ToDictionary(g => g.Key, g => g.First()[tl]);
        var tokens = Tokens().Matches(q).Select(m => m.Value).ToList();
        var sentences = new List<(string Orig, string Trans)>();
        var (orig, trans) = (new System.Text.StringBuilder(), new System.Text.StringBuilder());
        for (var i = 0; i < tokens.Count;)
        {
            var (used, text) = sl == tl || !IsWord(tokens[i]) ? (1, tokens[i]) : Lookup(tokens, i, words, tl);
            for (var k = 0; k < used; k++) orig.Append(tokens[i + k]);
            trans.Append(text);
            i += used;
            // A sentence ends at . ! ? or ؟ followed by white space (which stays with it), or at the end.
            var ends = tokens[i - 1] is "." or "!" or "?" or "؟" && i < tokens.Count && string.IsNullOrWhiteSpace(tokens[i]);
            if (ends) { orig.Append(tokens[i]); trans.Append(tokens[i]); i++; }
            if (ends || i >= tokens.Count) { sentences.Add((orig.ToString(), trans.ToString())); orig.Clear(); trans.Clear(); }
        }

        if (ctx.Q("dj") == "1")
            await Http.Json(ctx, new JsonObject
            {
                ["sentences"] = new JsonArray(sentences.Select(x => (JsonNode)new JsonObject { ["trans"] = x.Trans, ["orig"] = x.Orig, ["backend"] = 10 }).ToArray()),
                ["src"] = sl, ["confidence"] = 1, ["spell"] = new JsonObject(),
                ["ld_result"] = new JsonObject { ["srclangs"] = new JsonArray(sl), ["srclangs_confidences"] = new JsonArray(1), ["extended_srclangs"] = new JsonArray(sl) },
            });
        else
            await Http.Json(ctx, new JsonArray(
                new JsonArray(sentences.Select(x => (JsonNode)new JsonArray(x.Trans, x.Orig, null, null, 10)).ToArray()),
                null, sl, null, null, null, 1, new JsonArray(),
                new JsonArray(new JsonArray(sl), null, new JsonArray(1), new JsonArray(sl))));
    }

    private static bool IsWord(string t) => t.Length > 0 && char.IsLetterOrDigit(t, 0) || char.GetUnicodeCategory(t, 0) is System.Globalization.UnicodeCategory.NonSpacingMark;

    private static string Key(string s) => s.Trim().ToLowerInvariant();

    // Longest glossary phrase starting at token i (words joined by single spaces), else the word alone,
    // else the word without a leading Arabic "و" (and).
    private static (int Used, string Text) Lookup(List<string> tokens, int i, Dictionary<string, string> words, string tl)
    {
        for (var n = 4; n >= 1; n--)
        {
            var parts = new List<string>();
            var j = i;
            for (; j < tokens.Count && parts.Count < n; j++)
            {
                if (IsWord(tokens[j])) parts.Add(tokens[j]);
                else if (tokens[j] != " " || parts.Count == 0) break;
            }
            if (parts.Count < n) continue;
            if (words.TryGetValue(Key(string.Join(' ', parts)), out var t)) return (j - i, Case(tokens[i], t));
        }
        var w = tokens[i];
        if (w.Length > 2 && w[0] == 'و' && words.TryGetValue(Key(w[1..]), out var rest))
            return (1, (And.GetValueOrDefault(tl) ?? "و") + (tl == "ar" ? "" : " ") + rest);
        return (1, w);
    }

    private static string Case(string orig, string t) =>
        char.IsUpper(orig[0]) && t.Length > 0 && char.IsLower(t[0]) ? char.ToUpperInvariant(t[0]) + t[1..] : t;

    private static string Detect(string q, List<Dictionary<string, string>> glossary)
    {
        // Detection here knows only three languages. Any Arabic letter gives ar; otherwise fr or
        // en is chosen by which matches more glossary words, and a tie goes to en. The real
        // service detects many more languages and reports a real confidence instead of the fixed 1
        // sent below.
        if (Arabic().IsMatch(q)) return "ar";
        var words = Tokens().Matches(q).Select(m => m.Value).Where(IsWord).Select(Key).ToHashSet();
        int Hits(string lang) => glossary.Count(e => e.TryGetValue(lang, out var v) && words.Contains(Key(v)));
        return Hits("fr") > Hits("en") ? "fr" : "en";
    }
}
