namespace BeeldKist.Core;

/// <summary>Omschrijving van een mediabestand: afmetingen, duur en welke stromen erin zitten.</summary>
public sealed record MediaInfo(int Width, int Height, TimeSpan Duration, bool HasVideo, bool HasAudio)
{
  /// <summary>
  /// A square frame does not count as portrait.
  /// </summary>
  public bool IsPortrait => Height > Width;
}

/// <summary>Een downloadbaar model met bestandsnaam, naam, doel, grootte en downloadadres.</summary>
public sealed record ModelInfo(string FileName, string Name, string Purpose, long Bytes, string Url)
{
    /// <summary>
    /// Sizes use decimal units, so 999,999,999 bytes shows as "1000 MB".
    /// </summary>
    public string SizeText => Bytes >= 1_000_000_000 ? $"{Bytes / 1e9:0.0} GB" : $"{Bytes / 1e6:0} MB";
}
