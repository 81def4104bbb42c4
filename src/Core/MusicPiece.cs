namespace BeeldKist.Core;

/// <summary>Een stuk muziek onder de video.</summary>
public sealed record MusicPiece(
    string Name,
    string Mood,
    string Tag,
    Instrument Instrument,
    string Pattern,
    int Key,
    bool Minor,
    int Bpm,
    int[] Progression,
    string? Sound = null)
{
    /// <summary>
    /// The file name is the piece name with an .m4a extension, so names must be valid file names.
    /// </summary>
    public string FileName => Name + ".m4a";

    /// <summary>De klank in gewone taal.</summary>
    public string SoundText => Sound ?? Instrument.ToString();
}
