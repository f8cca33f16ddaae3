using System.Text.Json;
using System.Text.Json.Serialization;

namespace Wordpress.Models;

/// <summary>
/// A YouTube channel's Atom feed (`feeds/videos.xml`) in the JSON that Newtonsoft's
/// SerializeXmlNode makes of it: elements keep their prefixed names, attributes become "@name"
/// strings, and a feed of a single entry gives an object where several give an array
/// (SingleOrArrayConverter reads both and writes an array).
/// </summary>
public class YoutubeRoot
{
    [JsonPropertyName("feed")]
    public Feed feed { get; set; } = new();
}

public class Feed
{
    [JsonPropertyName("entry")]
    [JsonConverter(typeof(SingleOrArrayConverter<Entry>))]
    public List<Entry> entry { get; set; } = new();
}

public class Entry
{
    [JsonPropertyName("yt:videoId")]
    public string? YtVideoId { get; set; }

    [JsonPropertyName("title")]
    public string? title { get; set; }

    [JsonPropertyName("published")]
    public DateTime published { get; set; }

    [JsonPropertyName("media:group")]
    public MediaGroup? MediaGroup { get; set; }
}

public class MediaGroup
{
    [JsonPropertyName("media:thumbnail")]
    public MediaThumbnail? MediaThumbnail { get; set; }

    [JsonPropertyName("media:description")]
    public string? MediaDescription { get; set; }

    [JsonPropertyName("media:community")]
    public MediaCommunity? MediaCommunity { get; set; }
}

public class MediaThumbnail
{
    [JsonPropertyName("@url")]
    public string? url { get; set; }
}

public class MediaCommunity
{
    [JsonPropertyName("media:starRating")]
    public MediaStarRating? MediaStarRating { get; set; }

    [JsonPropertyName("media:statistics")]
    public MediaStatistics? MediaStatistics { get; set; }
}

public class MediaStarRating
{
    [JsonPropertyName("@count")]
    public string? count { get; set; }
}

public class MediaStatistics
{
    [JsonPropertyName("@views")]
    public string? views { get; set; }
}

public class SingleOrArrayConverter<T> : JsonConverter<List<T>>
{
    public override List<T>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.StartArray)
            return JsonSerializer.Deserialize<List<T>>(ref reader, options);

        var item = JsonSerializer.Deserialize<T>(ref reader, options);
        return item is null ? new List<T>() : new List<T> { item };
    }

    public override void Write(Utf8JsonWriter writer, List<T> value, JsonSerializerOptions options)
        => JsonSerializer.Serialize(writer, value, options);
}
