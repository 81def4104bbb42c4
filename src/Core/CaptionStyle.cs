namespace BeeldKist.Core;

/// <summary>Waar op het scherm de ondertiteling staat.</summary>
public enum CaptionPosition { Onder, Midden, Boven }

/// <summary>Hoe groot het lettertype van de ondertiteling is.</summary>
public enum CaptionSize { Klein, Normaal, Groot }

/// <summary>Hoe de ondertiteling verschijnt in beeld.</summary>
public enum CaptionAnimation { Geen, PerWoord, Opkomen, Stuiteren, Typen }

/// <summary>Hoe de ondertiteling eruitziet.</summary>
public enum CaptionLook
{
    /// <summary>
    /// Values follow declaration order from zero, so reordering changes any stored number.
    /// </summary>
    Rustig,
    Krachtig,
    Klassiek,
    Markeerstift,
    Minimaal,
    Handschrift,
    Kader,
    Typemachine,
    Gloed,
    Sierlijk,
    Stoer,
}
