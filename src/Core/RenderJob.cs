/*
 * Gathers every input for rendering one talking video into one object: the source, its transcript,
 * the cut plan, the style and the destination, all set once through init-only properties.
 */
namespace BeeldKist.Core;

/// <summary>Everything the renderer needs for one talking video.</summary>
public sealed class RenderJob
{
    public required string Input { get; init; }
    public required MediaInfo Info { get; init; }
    public required IReadOnlyList<Word> Words { get; init; }
    public required CutPlan Plan { get; init; }
    public CropTrack? Track { get; init; }
    public required VideoStyle Style { get; init; }
    public string? Title { get; init; }
    /// <summary>
    /// Verses and Inserts default to empty lists, so a job that leaves them out never holds null
    /// here.
    /// </summary>
    public IReadOnlyList<VerseMention> Verses { get; init; } = [];
    public IReadOnlyList<Insert> Inserts { get; init; } = [];
    public required string WorkDir { get; init; }
    public required string Output { get; init; }
}
