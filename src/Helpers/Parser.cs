/*
 * Rewrites post HTML for display. It strips scripts, turns Instagram blockquotes and YouTube,
 * Vimeo and Giphy links into 960 by 700 embedded frames, wraps bare URLs in anchors that open a
 * new window, and rebuilds img tags from the best source attribute. ParseLinks runs these passes
 * in a fixed order on a worker thread, each re-reading the text the last one produced. Markers the
 * passes write (the 960 by 700 frame size, the target='_blank' anchor, the fixed img prefix) let
 * later passes skip what is already handled. An uncaught failure, including a regex timeout,
 * returns the input unchanged.
 */
using System.Text.RegularExpressions;

namespace Wordpress.Helpers;

public static class Parser
{
    /// <summary>
    /// Every pattern uses the non-backtracking engine with a 30 ms timeout. A timeout throws, which
    /// outside the inner try blocks sends ParseLinks back to the original text. Group 1 is the
    /// numeric id: "vimeo.com/123456" gives "123456".
    /// </summary>
    private static readonly Regex VimeoVideoRegex = new("vimeo\\.com/(?:.*#|.*/videos/)?([0-9]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    /// <summary>
    /// Without ExplicitCapture the numbered groups are kept; group 4 is the id. For
    /// "youtu.be/abc123" it is "abc123"; for "youtube.com/watch?v=abc123" group 1 is "watch?",
    /// group 2 is "=" and group 4 is "abc123".
    /// </summary>
    private static readonly Regex YoutubeVideoRegex = new("youtu(?:\\.be|be\\.com)/(?:(.*)v(/|=)|(.*/)?)([a-zA-Z0-9-_]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    private static readonly Regex HyperlinkRegex = new("\\b(?:https?://|www\\.)[^\\s\"'<>]+\\b", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    /// <summary>
    /// Only the whole tag is used; ExplicitCapture drops the unnamed group.
    /// </summary>
    private static readonly Regex ImageTag = new("<img.*?src=\"(.*?)\"[^\\>]+>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    /// <summary>
    /// Lazy, so it yields the shortest run from "http:" or "https:" to the first .jpg, .gif or
    /// .png.
    /// </summary>
    private static readonly Regex ImageLink = new("(http(s?):)([/|.|\\w|\\s|-]).*?\\.(?:jpg|gif|png)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    /// <summary>
    /// Like the next two, this only cuts an attribute off at its first image extension. ImageLink
    /// then pulls the URL out of that piece.
    /// </summary>
    private static readonly Regex Datasrc = new("data-src=.*?\\.(?:jpg|gif|png)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    private static readonly Regex OrigFilesrc = new("data-orig-file=.*?\\.(?:jpg|gif|png)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    private static readonly Regex SrcSet = new("srcset=.*?\\.(?:jpg|gif|png)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    /// <summary>
    /// The match runs from "giphy" to the next double quote. The caller cuts it at that quote to
    /// get the frame source.
    /// </summary>
    private static readonly Regex GiphyRegex = new("giphy(?:.com)(.*\\/)(.*?)\\\"", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    private static readonly Regex FrameRegex = new("(?:<iframe[^>]*)(?:(?:\\/>)|(?:>.*?<\\/iframe>))", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    private static readonly Regex ScriptRegex = new("(?:<script(.*?)>)(?:.*?<\\/script>)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    private static readonly Regex HrefRegex = new("(<a.*?>.*?</a>)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    private static readonly Regex InstagramRegex = new("(https?:\\/\\/www\\.)?instagram\\.com(\\/p\\/\\w+\\/?)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
    private static readonly Regex BlockquoteRegex = new("(<blockquote(.*?)>(.*?)<(.*?)blockquote>)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));

    /// <summary>
    /// Awaitable; the result is the rewritten text, or the input itself when it is empty or a pass
    /// throws.
    /// </summary>
    public static async Task<ReadOnlyMemory<char>> ParseLinks(ReadOnlyMemory<char> str)
    {
        // Kept untouched for the outer catch.
        var oldstr = str;

        try
        {
            var cts = new CancellationTokenSource();
            // The lambda's return value is discarded. The result reaches the caller because the
            // lambda reassigns the captured str, so an early return inside merely stops the
            // remaining passes.
            await Task.Run(() =>
            {
                if (string.IsNullOrEmpty(str.ToString()))
                    return str;

                // Scripts go first so their contents are never taken for links. String.Replace
                // removes every copy of each block, so repeated blocks cost nothing extra.
                if (Regex.IsMatch(str.ToString(), "(?:<script(.*?)>)(?:.*?<\\/script>)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)))
                {
                    var script = ScriptRegex.Matches(str.ToString());

                    foreach (Match match in script.Cast<Match>())
                    {
                        str = str.ToString().Replace(match.Value, string.Empty).AsMemory();
                    }
                }

                // Only blockquotes containing an Instagram post path are swapped. Others stay as
                // they are.
                if (Regex.IsMatch(str.ToString(), "<blockquote(.*?)>(.*?)<\\/blockquote>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)))
                {
                    var blockquote = BlockquoteRegex.Matches(str.ToString());

                    foreach (Match match in blockquote.Cast<Match>())
                    {
                        var instagramLink = InstagramRegex.Match(match.Value);

                        if (instagramLink.Success)
                        {
                            // The frame points at the post link plus "embed", e.g. ".../p/abc/"
                            // becomes ".../p/abc/embed". Its 960/700/frameborder attributes are
                            // the marker the frame pass checks.
                            str = str.ToString().Replace(match.Value, "<center><iframe src=\" " + instagramLink.Value + "embed\" scrolling=\"no\" allowtransparency=\"true\" width=\"960\" height=\"700\" frameborder=\"0\"></iframe></center>").AsMemory();
                        }
                    }
                }

                // A frame is either self-closing or runs to its closing iframe tag.
                if (Regex.IsMatch(str.ToString(), "(?:<iframe[^>]*)(?:(?:\\/>)|(?:>.*?<\\/iframe>))", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)))
                {
                    var frame = FrameRegex.Matches(str.ToString());

                    foreach (Match match in frame.Cast<Match>())
                    {
                        // Frames already carrying the 960/700 marker, such as the Instagram ones
                        // above, are left untouched.
                        if (!match.Value.Contains("width=\"960\" height=\"700\" frameborder=\"0\""))
                        {
                            var giphyLink = GiphyRegex.Match(match.Value);
                            var youtubeLink = YoutubeVideoRegex.Match(match.Value);
                            var vimeoLink = VimeoVideoRegex.Match(match.Value);

                            // YouTube is tried before Vimeo, then Giphy. Any other frame only has
                            // its size normalized.
                            if (youtubeLink.Success)
                            {
                                try
                                {
                                    ReadOnlyMemory<char> id = null;

                                    // IndexOf finds the "w" of "watch?v="; adding 8 skips those
                                    // eight characters and Substring takes the next 11 as the
                                    // video id.
                                    if (youtubeLink.Value.Contains("watch?v="))
                                    {
                                        var youtubeUrl = youtubeLink.ToString();
                                        id = youtubeUrl.Substring(youtubeUrl.IndexOf("watch?v=", StringComparison.Ordinal) + 8, 11).AsMemory();
                                    }
                                    else if (Regex.IsMatch(youtubeLink.ToString(), "youtu(?:\\.be|be\\.com\\/embed)(.*?)(feature=oembed)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)))
                                    {
                                        var youtubeUrl = youtubeLink.ToString();
                                        id = youtubeUrl.Substring(youtubeUrl.IndexOf("/embed/", StringComparison.Ordinal) + 7, 11).AsMemory();
                                    }
                                    else
                                    {
                                        // This rewrites every width and height attribute in the
                                        // whole text, not only those of this frame.
                                        str = Regex.Replace(str.ToString(), "width=\"([^\"]+)\"", "width=\"960\"", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)).AsMemory();
                                        str = Regex.Replace(str.ToString(), "height=\"([^\"]+)\"", "height=\"700\"", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)).AsMemory();
                                    }

                                    // Function.ShowVidsDate picks the output: after it the video
                                    // is embedded, before it only a link is written.
                                    if (DateTime.Now.Date > Function.ShowVidsDate)
                                    {
                                        str = str.ToString().Replace(match.Value, "<center><iframe src=\"https://www.youtube.com/embed/" + id + "\" width=\"960\" height=\"700\" frameborder=\"0\" allow=\"accelerometer; autoplay; encrypted-media; gyroscope; picture-in-picture\" allowfullscreen></iframe></center>").AsMemory();
                                    }

                                    if (DateTime.Now.Date < Function.ShowVidsDate)
                                    {
                                        str = str.ToString().Replace(match.Value, "<center><a href=\"https://www.youtube.com/ " + id + "\" target=\"_blank\"></a></center>").AsMemory();
                                    }
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                            else if (vimeoLink.Success)
                            {
                                // Protocol-relative source, so the frame loads over the page's own
                                // scheme.
                                var id = vimeoLink.Groups[1].Value.AsMemory();

                                str = str.ToString().Replace(match.Value, "<center><iframe src=\"//player.vimeo.com/video/" + id + "\" width=\"960\" height=\"700\" frameborder=\"0\" webkitallowfullscreen mozallowfullscreen allowfullscreen></iframe></center>").AsMemory();
                            }
                            else if (giphyLink.Success)
                            {
                                str = str.ToString().Replace(match.Value, "<center><iframe src=\"https://" + giphyLink.Value.Remove(giphyLink.Value.IndexOf('\"')) + "\" width=\"960\" height=\"700\" frameborder=\"0\" allowfullscreen=\"allowfullscreen\"></iframe></center>").AsMemory();
                            }
                            else
                            {
                                str = Regex.Replace(str.ToString(), "width=\"([^\"]+)\"", "width=\"960\"", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)).AsMemory();
                                str = Regex.Replace(str.ToString(), "height=\"([^\"]+)\"", "height=\"700\"", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)).AsMemory();
                            }
                        }
                    }

                    // The plain-link wrapping below would also wrap the URLs in the frames' src, so a
                    // post with frames stops here unless it has anchors or images left to process.
                    if (!Regex.IsMatch(str.ToString(), "(<a.*?>.*?</a>)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20))
                        && !Regex.IsMatch(str.ToString(), "<img.*?src=\"(.*?)\"[^\\>]+>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)))
                        return str;
                }

                // Bare URLs are wrapped only when the text holds no anchors and no img tags at
                // all. URLs already inside such markup are therefore never wrapped twice.
                if (!Regex.IsMatch(str.ToString(), "(<a.*?>.*?</a>)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20))
                    && !Regex.IsMatch(str.ToString(), "<img.*?src=\"(.*?)\"[^\\>]+>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)))
                {
                    var link = HyperlinkRegex.Matches(str.ToString());

                    // Each distinct URL is handled once. String.Replace already rewrites every
                    // copy, and a second round on the same value would wrap the new anchor's href
                    // and text again.
                    foreach (Match match in link.Cast<Match>().DistinctBy(m => m.Value))
                    {
                        var youtubeLink = YoutubeVideoRegex.Match(match.Value);
                        var vimeoLink = VimeoVideoRegex.Match(match.Value);

                        if (youtubeLink.Success)
                        {
                            string id;

                            try
                            {
                                // Group 4 of YoutubeVideoRegex holds the id.
                                id = youtubeLink.Groups[4].Value;
                            }
                            catch (Exception)
                            {
                                var youtubeUrl = youtubeLink.ToString();
                                id = youtubeUrl.Substring(youtubeUrl.IndexOf("watch?v=", StringComparison.Ordinal) + 8, 11);
                            }

                            // Bare YouTube URLs are always embedded here; no date check applies.
                            str = str.ToString().Replace(match.Value, "<center><iframe width=\"960\" height=\"700\" src=\"https://www.youtube.com/embed/" + id + "\" frameborder=\"0\" allow=\"accelerometer; autoplay; encrypted-media; gyroscope; picture-in-picture\" allowfullscreen></iframe></center>").AsMemory();
                        }
                        else if (vimeoLink.Success)
                        {
                            var id = vimeoLink.Groups[1].Value.AsMemory();

                            str = str.ToString().Replace(match.Value, "<center><iframe src=\"//player.vimeo.com/video/" + id + "\" width=\"960\" height=\"700\" frameborder=\"0\" webkitallowfullscreen mozallowfullscreen allowfullscreen></iframe></center>").AsMemory();
                        }
                        else
                        {
                            try
                            {
                                // As written, && binds tighter than ||. The URL is wrapped when it
                                // lacks ".jpg", is not already a wrapped anchor and the text has
                                // no anchor yet, or else whenever the text has no img tag.
                                if (!match.Value.Contains(".jpg") && !match.Value.Contains("<a target='_blank' href=") && !Regex.IsMatch(str.ToString(), "(<a.*?>.*?</a>)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)) || !Regex.IsMatch(str.ToString(), "<img.*?src=\"(.*?)\"[^\\>]+>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)))
                                {
                                    // The target='_blank' form written here is what the anchor
                                    // pass below uses to recognize anchors it must skip.
                                    str = str.ToString().Replace(match.Value, "<a target='_blank' href='" + match.Value + "'>" + match.Value + "</a>").AsMemory();
                                }
                            }
                            catch (Exception)
                            {
                                return str;
                            }
                        }
                    }
                }

                // Anchors from the source, as opposed to those written above, have their URLs
                // turned into embeds or into new-window links.
                if (Regex.IsMatch(str.ToString(), "(<a.*?>.*?</a>)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)))
                {

                    var hrefs = HrefRegex.Matches(str.ToString());

                    foreach (Match match in hrefs.Cast<Match>())
                    {
                        if (!match.Value.Contains("<a target='_blank' href="))
                        {
                            // Every URL in the anchor, href and text alike, is examined. Once one
                            // replacement removes the anchor's text, later URLs from it find
                            // nothing to replace.
                            foreach (Match linkMatch in HyperlinkRegex.Matches(match.Value).Cast<Match>())
                            {
                                var youtubeLink = YoutubeVideoRegex.Match(linkMatch.Value);
                                var vimeoLink = VimeoVideoRegex.Match(linkMatch.Value);

                                if (youtubeLink.Success)
                                {
                                    ReadOnlyMemory<char> id;

                                    try
                                    {
                                        id = youtubeLink.Groups[4].Value.AsMemory();
                                    }
                                    catch (Exception)
                                    {
                                        var youtubeUrl = youtubeLink.ToString();
                                        id = youtubeUrl.Substring(youtubeUrl.IndexOf("watch?v=", StringComparison.Ordinal) + 8, 11).AsMemory();
                                    }


                                    // Same date rule as in the frame pass: an embed after the
                                    // date, a link before it.
                                    if (DateTime.Now.Date > Function.ShowVidsDate)
                                    {
                                        str = str.ToString().Replace(match.Value, "<center><iframe width=\"960\" height=\"700\" src=\"https://www.youtube.com/embed/" + id + "\" frameborder=\"0\" allow=\"accelerometer; autoplay; encrypted-media; gyroscope; picture-in-picture\" allowfullscreen></iframe></center>").AsMemory();
                                    }

                                    if (DateTime.Now.Date < Function.ShowVidsDate)
                                    {
                                        str = str.ToString().Replace(match.Value, "<center><a href=\"https://www.youtube.com/ " + id + "\" target=\"_blank\"></a></center>").AsMemory();
                                    }
                                }
                                else if (vimeoLink.Success)
                                {
                                    var id = vimeoLink.Groups[1].Value.AsMemory();

                                    str = str.ToString().Replace(match.Value, "<center><iframe src=\"//player.vimeo.com/video/" + id + "\" width=\"960\" height=\"700\" frameborder=\"0\" webkitallowfullscreen mozallowfullscreen allowfullscreen></iframe></center>").AsMemory();
                                }
                                else
                                {
                                    try
                                    {
                                        // Group 1 is the anchor's inner text; this pattern keeps
                                        // numbered groups. The new anchor keeps that text but
                                        // points at the URL found.
                                        var linkText = Regex.Match(match.Value, "<a [^>]*>(.*?)</a>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(20)).Groups[1].Value.AsMemory();

                                        str = str.ToString().Replace(match.Value, "<center><a target='_blank' href='" + linkMatch.Value + "'>" + linkText + "</a></center>").AsMemory();
                                    }
                                    catch (Exception)
                                    {
                                        return str;
                                    }
                                }
                            }
                        }
                    }
                }

                // Each img tag is rebuilt from one source. Since every attempt replaces the same
                // original tag, the first success wins: srcset, then data-src when the plain link
                // is a "blank." placeholder, then data-orig-file, then the plain link.
                if (ImageTag.IsMatch(str.ToString()))
                {
                    var imgs = ImageTag.Matches(str.ToString());

                    foreach (Match match in imgs.Cast<Match>())
                    {
                        // Tags already rebuilt start with this exact prefix and are skipped.
                        if (!match.Value.Contains("<img height=\"700\" width=\"960\" src=\""))
                        {
                            var link = ImageLink.Match(match.Value);

                            // Tags without an http(s) .jpg, .gif or .png URL are left as they are.
                            if (!string.IsNullOrEmpty(link.Value))
                            {
                                if (match.Value.Contains("srcset="))
                                {
                                    var cLink = ImageLink.Match(SrcSet.Match(match.Value).Value);

                                    if (!string.IsNullOrEmpty(cLink.Value))
                                    {
                                        str = str.ToString().Replace(match.Value, "<center><img height=\"700\" width=\"960\" src=\"" + cLink + "\" /></center><br>").AsMemory();
                                    }
                                }

                                if (match.Value.Contains("data-src") && link.Value.Contains("blank."))
                                {
                                    var dLink = ImageLink.Match(Datasrc.Match(match.Value).Value);

                                    if (!string.IsNullOrEmpty(dLink.Value))
                                    {
                                        str = str.ToString().Replace(match.Value, "<center><img height=\"700\" width=\"960\" src=\"" + dLink + "\" /></center><br>").AsMemory();
                                    }
                                }

                                if (match.Value.Contains("data-orig-file"))
                                {
                                    var oLink = ImageLink.Match(OrigFilesrc.Match(match.Value).Value);

                                    if (!string.IsNullOrEmpty(oLink.Value))
                                    {
                                        str = str.ToString().Replace(match.Value, "<center><img height=\"700\" width=\"960\" src=\"" + oLink + "\" /></center><br>").AsMemory();
                                    }
                                }
                                else
                                {
                                    str = str.ToString().Replace(match.Value, "<center><img height=\"700\" width=\"960\" src=\"" + link + "\" /></center><br>").AsMemory();
                                }
                            }
                        }
                    }
                }

                if (Regex.IsMatch(str.ToString(), "\\<\\s*br\\s*\\/?\\s*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30)))
                {
                    Regex.Replace(str.ToString(), "\\<\\s*br\\s*\\/?\\s*\\>", "<br>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
                }

                return str;

            }, cts.Token).ConfigureAwait(false);

            if (Regex.IsMatch(str.ToString(), "\\<\\s*br\\s*\\/?\\s*\\>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30)))
            {
                Regex.Replace(str.ToString(), "\\<\\s*br\\s*\\/?\\s*\\>", "<br>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(30));
            }

            // str holds everything the lambda rewrote, because the lambda reassigned the captured
            // variable.
            return str;

        }
        catch (Exception)
        {
            // Any failure that escapes the passes hands back the original, unprocessed text.
            return oldstr;
        }
    }
}
