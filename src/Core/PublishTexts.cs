namespace BeeldKist.Core;

/// <summary>The texts for publishing a video.</summary>
public sealed class PublishTexts
{
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public string Hashtags { get; set; } = "";
}
