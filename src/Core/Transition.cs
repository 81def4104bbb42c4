/*
 * Fourteen transitions between image cards; Knip comes first, so it is the default, value zero.
 */
namespace BeeldKist.Core;

/// <summary>Een beeldovergang tussen twee beeldkaarten.</summary>
public enum Transition
{
    Knip,
    Vervagen,
    Wit,
    Zwart,
    Schuiven,
    Omhoog,
    Cirkel,
    Inzoomen,
    Draaien,
    Pixels,
    Vegen,
    Wazig,
    Knijpen,
    Dekken,
}
