namespace BeeldKist.Core;

/// <summary>Een stem waarmee de tekst wordt gelezen.</summary>
public enum VoiceMode
{
    /// <summary>
    /// Geen is zero, so the default is no voice.
    /// </summary>
    Geen,

    /// <summary>De stem van deze computer.</summary>
    Windows,

    Eigen
}
