// Stand-in for the TimeAgo package: DateTime.TimeAgo(language) says how long ago a moment was, in Arabic ("ar", with its
// dual and plural forms: "منذ دقيقتين", "منذ 5 دقائق", "منذ 11 دقيقة") or French ("fr": "il y a 5 minutes"), else English.
namespace TimeAgo
{
    public static class DateTimeExtensions
    {
        private enum Unit { Second, Minute, Hour, Day, Month, Year }

        // singular, dual, plural (3 to 10), singular after 11 and more
        private static readonly Dictionary<Unit, string[]> Arabic = new()
        {
            [Unit.Second] = new[] { "ثانية", "ثانيتين", "ثوان", "ثانية" },
            [Unit.Minute] = new[] { "دقيقة", "دقيقتين", "دقائق", "دقيقة" },
            [Unit.Hour] = new[] { "ساعة", "ساعتين", "ساعات", "ساعة" },
            [Unit.Day] = new[] { "يوم", "يومين", "أيام", "يوما" },
            [Unit.Month] = new[] { "شهر", "شهرين", "أشهر", "شهرا" },
            [Unit.Year] = new[] { "سنة", "سنتين", "سنوات", "سنة" },
        };

        private static readonly Dictionary<Unit, string[]> French = new()
        {
            [Unit.Second] = new[] { "seconde", "secondes" },
            [Unit.Minute] = new[] { "minute", "minutes" },
            [Unit.Hour] = new[] { "heure", "heures" },
            [Unit.Day] = new[] { "jour", "jours" },
            [Unit.Month] = new[] { "mois", "mois" },
            [Unit.Year] = new[] { "an", "ans" },
        };

        public static string TimeAgo(this DateTime dateTime, string language = "en")
        {
            var now = dateTime.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now;
            var span = now - dateTime;
            if (span < TimeSpan.Zero) span = TimeSpan.Zero;
            var (count, unit) =
                span.TotalSeconds < 60 ? ((int)span.TotalSeconds, Unit.Second) :
                span.TotalMinutes < 60 ? ((int)span.TotalMinutes, Unit.Minute) :
                span.TotalHours < 24 ? ((int)span.TotalHours, Unit.Hour) :
                span.TotalDays < 30 ? ((int)span.TotalDays, Unit.Day) :
                span.TotalDays < 365 ? ((int)(span.TotalDays / 30), Unit.Month) :
                ((int)(span.TotalDays / 365), Unit.Year);
            var lang = (language ?? "en").Split('-', '_')[0].ToLowerInvariant();

            if (unit == Unit.Second && count < 2)
                return lang switch { "ar" => "الآن", "fr" => "à l'instant", _ => "just now" };

            switch (lang)
            {
                case "ar":
                    var forms = Arabic[unit];
                    return count switch
                    {
                        1 => "منذ " + forms[0],
                        2 => "منذ " + forms[1],
                        <= 10 => $"منذ {count} {forms[2]}",
                        _ => $"منذ {count} {forms[3]}",
                    };
                case "fr":
                    return $"il y a {count} {French[unit][count > 1 ? 1 : 0]}";
                default:
                    var name = unit.ToString().ToLowerInvariant();
                    return $"{count} {name}{(count > 1 ? "s" : "")} ago";
            }
        }
    }
}
