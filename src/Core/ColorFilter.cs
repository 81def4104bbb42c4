namespace BeeldKist.Core;

/// <summary>Een kleurfilter over de hele video.</summary>
public enum ColorFilter
{
    /// <summary>
    /// Geen is zero, so it is the default when nothing is set.
    /// </summary>
    Geen,
    Warm,
    Koel,
    ZwartWit,
    Film,
    Helder,
}
