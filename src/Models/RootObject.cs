using System.Text.Json.Serialization;

namespace Wordpress.Models;

/// <summary>
/// A WordPress REST v2 post as the feed asks for it (`_embed`): id, date, rendered title and
/// content, category ids, and the embedded author, terms (one list per taxonomy, categories
/// first) and featured image with its sizes.
/// </summary>
public class RootObject
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("date")]
    public DateTime Date { get; set; }

    [JsonPropertyName("title")]
    public RenderedText? Title { get; set; }

    [JsonPropertyName("content")]
    public RenderedText? Content { get; set; }

    [JsonPropertyName("categories")]
    public List<int>? Categories { get; set; }

    [JsonPropertyName("_embedded")]
    public Embedded? Embedded { get; set; }
}

public class RenderedText
{
    [JsonPropertyName("rendered")]
    public string? Rendered { get; set; }
}

public class Embedded
{
    [JsonPropertyName("author")]
    public List<EmbeddedAuthor>? Author { get; set; }

    [JsonPropertyName("wp:term")]
    public List<List<EmbeddedWpTerm>>? WpTerm { get; set; }

    [JsonPropertyName("wp:featuredmedia")]
    public List<FeaturedMedia>? WpFeaturedmedia { get; set; }
}

public class FeaturedMedia
{
    [JsonPropertyName("source_url")]
    public string? SourceUrl { get; set; }

    [JsonPropertyName("media_details")]
    public MediaDetails? MediaDetails { get; set; }
}

public class MediaDetails
{
    [JsonPropertyName("sizes")]
    public MediaSizes? Sizes { get; set; }
}

public class MediaSizes
{
    [JsonPropertyName("thumbnail")]
    public MediaSize? Thumbnail { get; set; }

    [JsonPropertyName("photo-thumb")]
    public MediaSize? PhotoThumb { get; set; }

    [JsonPropertyName("medium")]
    public MediaSize? Medium { get; set; }

    [JsonPropertyName("medium_large")]
    public MediaSize? MediumLarge { get; set; }

    [JsonPropertyName("full")]
    public MediaSize? Full { get; set; }
}

public class MediaSize
{
    [JsonPropertyName("source_url")]
    public string? SourceUrl { get; set; }
}
