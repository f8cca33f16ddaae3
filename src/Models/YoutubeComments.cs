/*
 * Deserialization shapes for both answers. Each page carries the token for the next page, which is
 * null on the last one. The item lists start empty, so a page without an items field gives an
 * empty list rather than null.
 */
using System.Text.Json.Serialization;

namespace Wordpress.Models;

/// <summary>
/// YouTube Data API v3 answers: a page of `commentThreads` (CommentsRoot of CommentItem) and a
/// page of a thread's replies from `comments` (SubCommentsRoot of TopLevelComment).
/// </summary>
public class CommentsRoot
{
    [JsonPropertyName("nextPageToken")]
    public string? NextPageToken { get; set; }

    [JsonPropertyName("items")]
    public List<CommentItem> Items { get; set; } = new();
}

public class CommentItem
{
    /// <summary>
    /// The thread's JSON id is read into ParentId; its replies belong to that id.
    /// </summary>
    [JsonPropertyName("id")]
    public string? ParentId { get; set; }

    [JsonPropertyName("snippet")]
    public CommentThreadSnippet? Snippet { get; set; }
}

public class CommentThreadSnippet
{
    /// <summary>
    /// Counts all replies to the thread, so zero means there are none to fetch.
    /// </summary>
    [JsonPropertyName("totalReplyCount")]
    public int TotalReplyCount { get; set; }

    [JsonPropertyName("topLevelComment")]
    public TopLevelComment? TopLevelComment { get; set; }
}

public class TopLevelComment
{
    [JsonPropertyName("snippet")]
    public CommentSnippet? Snippet { get; set; }
}

public class CommentSnippet
{
    [JsonPropertyName("authorDisplayName")]
    public string? AuthorDisplayName { get; set; }

    [JsonPropertyName("authorProfileImageUrl")]
    public string? AuthorProfileImageUrl { get; set; }

    [JsonPropertyName("textOriginal")]
    public string? TextOriginal { get; set; }

    [JsonPropertyName("likeCount")]
    public long LikeCount { get; set; }

    [JsonPropertyName("publishedAt")]
    public DateTime PublishedAt { get; set; }
}

public class SubCommentsRoot
{
    [JsonPropertyName("nextPageToken")]
    public string? NextPageToken { get; set; }

    /// <summary>
    /// Replies reuse TopLevelComment because each reply item holds its text under snippet, the same
    /// way a top-level comment does.
    /// </summary>
    [JsonPropertyName("items")]
    public List<TopLevelComment> Items { get; set; } = new();
}
