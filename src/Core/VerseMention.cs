using BeeldKist.Bible;

namespace BeeldKist.Core;

/// <summary>
/// Een bijbeltekst die in de opname genoemd wordt.
/// </summary>
public sealed class VerseMention
{
    /// <summary>Waar in de woordenlijst het citaat begint.</summary>
    public required int WordIndex { get; init; }
    /// <summary>
    /// Book numbers are 1-based, as used with BookNames below.
    /// </summary>
    public required int Book { get; init; }
    public required int Chapter { get; init; }
    public required int Verse { get; init; }
    public required int LastVerse { get; init; }

    /// <summary>
    /// A range is only shown when LastVerse exceeds Verse.
    /// </summary>
    public string Reference => $"{BookNames.Names[Book - 1]} {Chapter}:{Verse}" + (LastVerse > Verse ? $"-{LastVerse}" : "");
    public string Text { get; set; } = "";
    public string Translation { get; set; } = "";
    public bool Enabled { get; set; } = true;
}
