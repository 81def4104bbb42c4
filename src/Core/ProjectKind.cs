namespace BeeldKist.Core;

/// <summary>Wat voor soort project dit is.</summary>
public enum ProjectKind
{
    /// <summary>Een normaal praatvideo.</summary>
    Praatvideo,
    /// <summary>
    /// Praatvideo is zero and so the default kind.
    /// </summary>
    LangeVideo,
    Clip,
    Versvideo,
    Audiogram,
    Sjabloonvideo
}
