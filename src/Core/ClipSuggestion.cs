namespace BeeldKist.Core;

/// <summary>A suggested short clip from a long recording.</summary>
public sealed class ClipSuggestion
{
    public string Title { get; set; } = "";
    public TimeRange Range { get; set; }
    public string Why { get; set; } = "";

    /// <summary>The project made of this clip, once there is one.</summary>
    public Guid? ProjectId { get; set; }
}
