namespace BeeldKist.Core;

/// <summary>A picture or video shown over a part of the recording.</summary>
public sealed class Insert
{
    public string File { get; set; } = "";
    public TimeRange Range { get; set; }
}
