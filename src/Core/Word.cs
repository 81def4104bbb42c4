namespace BeeldKist.Core;

/// <summary>One spoken word with its time in the recording.</summary>
public sealed class Word
{
    public TimeSpan Start { get; set; }
    public TimeSpan End { get; set; }
    public string Text { get; set; } = "";

    /// <summary>Cut from the video (a filler, or taken out by the user).</summary>
    public bool Removed { get; set; }

    /// <summary>Shown with emphasis in the captions.</summary>
    public bool Emphasis { get; set; }
}
