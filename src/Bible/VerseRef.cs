namespace BeeldKist.Bible;
/// <summary>Een bijbelvers: boek, hoofdstuk, vers.</summary>
public readonly record struct VerseRef(int Book, int Chapter, int Verse)
{
    /// <summary>Het nummer van het vers.</summary>
    public int Number => Versification.VerseNumber(Book, Chapter, Verse);
}
