namespace BeeldKist.Core;

/// <summary>Een beeldovergang waarmee een beeldkaart in en uit beeld komt.</summary>
public enum TextAnimation
{
    /// <summary>
    /// Opkomen is zero, so it is the default animation.
    /// </summary>
    Opkomen,
    Typen,
    Stuiteren,
    Invliegen,
    PerWoord,
    Oplichten,
    Inzoomen
}
