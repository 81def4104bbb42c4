namespace BeeldKist.Core;

/// <summary>
/// Where the preacher's face is, over time, for the Shorts crop: the crop
/// centre from each move on.
/// </summary>
public sealed class CropTrack
{
    /// <summary>When the preacher moved, and to where.</summary>
    public required IReadOnlyList<(TimeSpan Start, int Center)> Moves { get; init; }
    public required int FramesChecked { get; init; }
    public required int FramesWithFace { get; init; }

    public int CenterAt(TimeSpan t)
    {
        // Before the first move the first centre holds; with no moves the centre is 0.
        int c = Moves.Count > 0 ? Moves[0].Center : 0;
        foreach (var (start, center) in Moves)
        {
            // Moves are read in order and the walk stops at the first one still ahead, so they
            // must be sorted by Start.
            if (start > t) break;
            c = center;
        }
        return c;
    }
}
