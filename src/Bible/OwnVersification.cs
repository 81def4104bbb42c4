using System;

namespace BeeldKist.Bible;

/// <summary>
/// De eigen indeling van een module in boeken, hoofdstukken en verzen.
/// Verzen worden geteld en omgerekend naar de items van de module.
/// </summary>
public sealed class OwnVersification
{
    private readonly OlbModule _module;

    public OwnVersification(OlbModule module)
    {
        if (!module.HasOwnVersification)
            throw new ArgumentException($"{module.Abbreviation} heeft geen eigen indeling.");
        _module = module;
    }

    /// <summary>Aantal boeken van deze indeling.</summary>
    public int BookCount => _module.BookNames.Count;

    /// <summary>De naam van het boek zoals deze indeling het kent.</summary>
    public string BookName(int book) => _module.BookNames[book - 1];

    /// <summary>Het aantal hoofdstukken van het boek in deze indeling.</summary>
    public int ChapterCount(int book)
    {
        // Book numbers are 1-based, and BookFirstChapter holds 1-based running chapter numbers.
        // The last book ends one past the final chapter. With first chapters 1 and 51 and 100
        // chapters, book 2 has 101 - 51 = 50.
        int first = _module.BookFirstChapter[book - 1];
        int next = book < _module.BookFirstChapter.Count
            ? _module.BookFirstChapter[book]
            : _module.ChapterVerseCounts.Count + 1;
        return Math.Max(0, next - first);
    }

    /// <summary>Het aantal verzen van het hoofdstuk in deze indeling.</summary>
    public int VerseCount(int book, int chapter)
    {
        // This is a 0-based running index into ChapterVerseCounts. A chapter outside the list
        // counts as 0 verses.
        int first = _module.BookFirstChapter[book - 1] - 1 + chapter - 1;
        if (first < 0 || first >= _module.ChapterVerseCounts.Count)
            return 0;
        return _module.ChapterVerseCounts[first];
    }

    /// <summary>
    /// Het item dat bij het <em>eigen</em> vers hoort: de index in de module.
    /// </summary>
    public int Item(int book, int chapter, int verse)
    {
        int first = _module.BookFirstItem[book - 1];
        // Adds up the verses of the earlier chapters to reach this chapter's first item. The verse
        // itself is not range-checked.
        for (int c = 1; c < chapter; c++)
            first += VerseCount(book, c);
        return first + verse - 1;
    }
}
