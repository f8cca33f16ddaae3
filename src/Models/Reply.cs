/*
 * Maps one comment from the WordPress REST API's JSON through the snake_case names in the
 * attributes, keeping the avatar URLs and the rendered content in their own types.
 */
using System.Text.Json.Serialization;

namespace Wordpress.Models;

/// <summary>
/// A WordPress comment on a post.
/// </summary>
public class Reply
{
    [JsonPropertyName("author_name")]
    public string? AuthorName { get; set; }

    [JsonPropertyName("author_avatar_urls")]
    public AvatarUrls? AvatarUrls { get; set; }

    [JsonPropertyName("date")]
    public DateTime Date { get; set; }

    [JsonPropertyName("content")]
    public RenderedText? Content { get; set; }
}
