namespace BeeldKist.Core;

/// <summary>Een beeldeffect op de achtergrond.</summary>
public enum MediaEffect
{
    /// <summary>
    /// Inserting a member shifts the numbers of all later members.
    /// </summary>
    Inzoomen,   // de achtergrond groeit
    Uitzoomen,  // de achtergrond krimpt
    Schuiven,   // de achtergrond schuift opzij
    Schudden,   // de achtergrond schudt

    OpDeMaat,   // de achtergrond beweegt op de maat
    Glitch,     // de achtergrond glitcht
    Flits,      // de achtergrond flitst
    Slowmotion, // de afspeelsnelheid wordt lager
    ZwartWit,   // de achtergrond wordt zwart-wit
    Stil,       // de achtergrond staat stil
}
