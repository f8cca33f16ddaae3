// Stand-in for the live-scores site timekora.com: https://timekora.com/<country>/<league>/matches
// (one div.match_item per match) and each match's details page https://timekora.com/match/<id>
// (stats, possession bar, events), with the elements and classes the app's scrapers select,
// from data/matches.json.
using System.Text;

namespace Servers;

public record MatchesData(List<LeagueData> Leagues);
public record LeagueData(string Path, string Name, List<MatchData> Matches);
public record MatchData(int Id, string Home, string HomeLogo, string Away, string? AwayLogo, string Date, string Time, string? Stadium,
    string Status, string? Score, List<string[]>? Stats, List<EventData>? Events);
public record EventData(string Minute, string? Type, string[] Players);

public sealed class LiveScores(DataFiles data)
{
    private const string Site = "https://timekora.com";

    public Task Handle(HttpContext ctx)
    {
        var leagues = data.Read<MatchesData>("matches.json").Leagues;
        var segs = (ctx.Request.Path.Value ?? "/").Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segs.Length == 0)
            return Http.Html(ctx, Layout("تايم كورة", "<ul class=\"leagues\">" + string.Concat(leagues.Select(l =>
                $"<li><a href=\"{Site}/{l.Path}/matches\">{Http.Esc(l.Name)}</a></li>")) + "</ul>"));
        if (segs[^1] == "matches" && leagues.FirstOrDefault(l => l.Path == string.Join('/', segs[..^1])) is { } league)
            return Http.Html(ctx, MatchesPage(league));
        if (segs.Length >= 2 && segs[0] == "match" && int.TryParse(segs[1], out var id)
            && leagues.SelectMany(l => l.Matches.Select(m => (l, m))).FirstOrDefault(x => x.m.Id == id) is { m: not null } found)
            return Http.Html(ctx, DetailsPage(found.l, found.m));
        return Http.Html(ctx, Layout("الصفحة غير موجودة", "<h1>404 - الصفحة غير موجودة</h1>"), 404);
    }

    private static string Logo(string slug) => $"{Site}/images/teams/{slug}.png";

    private static bool Started(MatchData m) => m.Score != null && m.Status != "تأجلت";

    // A block lacks the away logo or the stadium when the data has none; otherwise it has one of every selected element.
    private static string MatchesPage(LeagueData league) => Layout($"مباريات {league.Name}",
        $"<h1 class=\"league_title\">{Http.Esc(league.Name)}</h1>\n<div class=\"matches_list\">\n" + string.Concat(league.Matches.Select(m =>
            $"<div class=\"match_item {(m.Status == "انتهت" ? "finished" : Started(m) ? "live" : "upcoming")}\" data-id=\"{m.Id}\">\n" +
            "<table class=\"match_table\"><tr>\n" +
            $"<td class=\"homeTeam\"><a href=\"{Site}/team/{m.HomeLogo}\"><img class=\"team_logo\" src=\"{Logo(m.HomeLogo)}\" alt=\"\">{Http.Esc(m.Home)}</a></td>\n" +
            $"<td class=\"match_result\"><div class=\"small_display_box\">{Http.Esc(Started(m) ? m.Score : m.Time)}</div>" +
            $"<span class=\"eventStatus match_time\">{Http.Esc(m.Status)}</span></td>\n" +
            $"<td class=\"awayTeam\"><a href=\"{Site}/match/{m.Id}\">{(m.AwayLogo == null ? "" : $"<img class=\"visible-xs\" src=\"{Logo(m.AwayLogo)}\" alt=\"\">")}{Http.Esc(m.Away)}</a></td>\n" +
            "</tr></table>\n" +
            $"<div class=\"match_info\"><span class=\"startDate\">{Http.Esc(m.Date)}</span>{(m.Stadium == null ? "" : $" <span class=\"Location\">{Http.Esc(m.Stadium)}</span>")}</div>\n" +
            "</div>\n")) + "</div>");

    // Left-hand values are the home team's, right-hand the away team's; the first stat is possession. Each later
    // stat given in percent has a progress bar of its own too; an event without a type has no symbol.
    private static string DetailsPage(LeagueData league, MatchData m)
    {
        var b = new StringBuilder();
        b.Append($"<div class=\"match_header\"><span class=\"league\">{Http.Esc(league.Name)}</span>\n")
         .Append($"<span class=\"team home\"><img src=\"{Logo(m.HomeLogo)}\" alt=\"\">{Http.Esc(m.Home)}</span> ")
         .Append($"<span class=\"score\">{Http.Esc(Started(m) ? m.Score : m.Time)}</span> ")
         .Append($"<span class=\"team away\">{(m.AwayLogo == null ? "" : $"<img src=\"{Logo(m.AwayLogo)}\" alt=\"\">")}{Http.Esc(m.Away)}</span>\n")
         .Append($"<span class=\"status\">{Http.Esc(m.Status)}</span> <span class=\"date\">{Http.Esc(m.Date)} {Http.Esc(m.Time)}</span> ")
         .Append($"<span class=\"stadium\">{Http.Esc(m.Stadium)}</span></div>\n");
        if (m.Stats is { Count: > 0 } stats)
        {
            b.Append($"<div class=\"possession\"><h3>الاستحواذ</h3><div class=\"progressbar\"><b class=\"pull-left\">{Http.Esc(stats[0][1])}</b>")
             .Append($"<b class=\"pull-right\">{Http.Esc(stats[0][2])}</b></div></div>\n")
             .Append(string.Concat(stats.Skip(1).Where(s => s[1].EndsWith('%')).Select(s =>
                 $"<div class=\"progressbar\"><b class=\"pull-left\">{Http.Esc(s[1])}</b><b class=\"pull-right\">{Http.Esc(s[2])}</b></div>\n")))
             .Append("<ul class=\"match_stats\">\n");
            foreach (var s in stats)
                b.Append($"<li class=\"stats_item\"><b class=\"pull-left\">{Http.Esc(s[1])}</b><span class=\"stat_name\">{Http.Esc(s[0])}</span><b class=\"pull-right\">{Http.Esc(s[2])}</b></li>\n");
            b.Append("</ul>\n");
        }
        else b.Append("<p class=\"no_stats\">لا توجد إحصائيات لهذه المباراة</p>\n");
        if (m.Events is { Count: > 0 } events)
        {
            b.Append("<div class=\"match_events\">\n");
            foreach (var e in events)
                b.Append($"<div class=\"cards {e.Type}\"><div class=\"number_circle\">{Http.Esc(e.Minute)}</div>")
                 .Append(e.Type == null ? "" : $"<div class=\"symbol\"><img src=\"{Site}/images/events/{e.Type}.png\" alt=\"{e.Type}\"></div>")
                 .Append("<div class=\"player_name\">")
                 .Append(string.Concat(e.Players.Select(p => $"<a class=\"player\">{Http.Esc(p)}</a>")))
                 .Append("</div></div>\n");
            b.Append("</div>\n");
        }
        return Layout($"{m.Home} ضد {m.Away}", b.ToString());
    }

    private static string Layout(string title, string body) =>
        $"<!DOCTYPE html>\n<html lang=\"ar\" dir=\"rtl\">\n<head>\n<meta charset=\"utf-8\">\n<title>{Http.Esc(title)} - تايم كورة</title>\n</head>\n<body>\n{body}\n</body>\n</html>\n";
}
