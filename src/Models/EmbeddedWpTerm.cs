using System.Text.Json.Serialization;

namespace Wordpress.Models;

/// <summary>
/// A WordPress term: an embedded post category or tag, or an entry of the categories list
/// (only that list sends `count`).
/// </summary>
public class EmbeddedWpTerm
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("count")]
    public int Count { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}
