using System.Text.Json.Serialization;

namespace Wordpress.Models;

/// <summary>
/// A WordPress user (an embedded post author, or an entry of the users list), and the Gravatar
/// URLs keyed by pixel size that WordPress sends in `avatar_urls` and `author_avatar_urls`.
/// </summary>
public class EmbeddedAuthor
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("avatar_urls")]
    public AvatarUrls? AvatarUrls { get; set; }
}

public class AvatarUrls
{
    [JsonPropertyName("24")]
    public string? Small { get; set; }

    [JsonPropertyName("96")]
    public string? Big { get; set; }
}
