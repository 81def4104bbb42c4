namespace BeeldKist.Core;

/// <summary>Een standaardstukje: begin, afsluitstuk, tussenstuk of achtergrond.</summary>
public enum StockKind { Intro, Afsluiter, Tussendoor, Achtergrond }
