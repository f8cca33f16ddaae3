using System.Text.Json.Serialization;

namespace Wordpress.Models;

/// <summary>
/// The translate answer: its `sentences`, each with the translation and the original text.
/// </summary>
public class Sentence
{
    [JsonPropertyName("sentences")]
    public List<Sentence>? Sentences { get; set; }

    [JsonPropertyName("trans")]
    public string? Trans { get; set; }

    [JsonPropertyName("orig")]
    public string? Orig { get; set; }
}
