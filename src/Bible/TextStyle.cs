using System;

namespace BeeldKist.Bible;
/// <summary>De door de Bible reader ondersteunde tekststijlen.</summary>
[Flags]
public enum TextStyle
{
    /// <summary>
    /// Each style is its own bit, so styles combine; None means no bits set.
    /// </summary>
    None = 0,
    Italic = 0x1,   // cursief
    Small = 0x2,    // klein
    Big = 0x4,      // groot
    Bold = 0x8,     // vet
    Underline = 0x10, // onderstreept
}
