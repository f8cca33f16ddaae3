/*
 * Holds one match's fields as read-only character memory, and the adapter turns each field into a
 * string with ToString before decoding or display.
 */
namespace Wordpress.Fragments;

public class LiveScoreModel
{
    public ReadOnlyMemory<char> TeamOne { get; set; }
    public ReadOnlyMemory<char> TeamTwo { get; set; }
    public ReadOnlyMemory<char> MatchTime { get; set; }
    public ReadOnlyMemory<char> MatchDate { get; set; }
    public ReadOnlyMemory<char> MatchStadium { get; set; }
    public ReadOnlyMemory<char> OutCome { get; set; }
    public ReadOnlyMemory<char> TeamOnePic { get; set; }
    public ReadOnlyMemory<char> TeamTwoPic { get; set; }
    /// <summary>
    /// Passed to the details sheet under the "DetailsLink" key.
    /// </summary>
    public ReadOnlyMemory<char> DetailsLink { get; set; }
}
