namespace BeeldKist.Core;

/// <summary>Een instrument waaruit een achtergrond kan bestaan.</summary>
public enum Instrument { Piano, Orgel, Strijkers, Gitaar, Harp, Sfeer, Klokjes, Slagwerk }
