namespace Wordpress.Helpers;

/// <summary>
/// Prepares text for the English text-to-speech voice: Arabic-Indic and Eastern Arabic-Indic
/// digits become 0-9, and the Arabic comma, semicolon, question mark, percent sign and decimal and
/// thousands separators become their English forms, so that numbers and pauses are read. All
/// other characters are kept.
/// </summary>
public class ArabicToEnglish
{
    public string Filter(ReadOnlyMemory<char> text)
    {
        return string.Create(text.Length, text, (destination, source) =>
        {
            var chars = source.Span;
            for (var i = 0; i < chars.Length; i++)
                destination[i] = ToEnglish(chars[i]);
        });
    }

    private static char ToEnglish(char c)
    {
        return c switch
        {
            >= '\u0660' and <= '\u0669' => (char)('0' + (c - '\u0660')),
            >= '\u06F0' and <= '\u06F9' => (char)('0' + (c - '\u06F0')),
            '\u060C' or '\u066C' => ',',
            '\u061B' => ';',
            '\u061F' => '?',
            '\u066A' => '%',
            '\u066B' => '.',
            _ => c
        };
    }
}
