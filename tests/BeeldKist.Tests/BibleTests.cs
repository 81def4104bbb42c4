/*
 * Checks Bible verse text from the installed "HSV" test module under Bijbels in the build output.
 * It covers the module reader's raw output, spotting references in transcribed spoken Dutch, the
 * standard numbering of verses across all 66 books, and parsing references as typed. Spoken turns
 * a sentence into one-second Word entries, so FindMentions and MergeSpokenNumbers see the same
 * input a transcript would give.
 */
using BeeldKist.Bible;
using BeeldKist.Core;

namespace BeeldKist.Tests;

/// <summary>Bible modules, verse text and the verses a preacher names (--vers, the verse cards, --versvideo).</summary>
public class BibleTests
{
    /// <summary>
    /// Words are split on single spaces and given consecutive one-second spans.
    /// </summary>
    static List<Word> Spoken(string text)
        => text.Split(' ').Select((w, i) => new Word { Start = TimeSpan.FromSeconds(i), End = TimeSpan.FromSeconds(i + 1), Text = w }).ToList();

    [Fact]
    public void The_installed_module_gives_verse_text()
    {
        Assert.Contains(("HSV", "Herziene Statenvertaling (proef)"), BibleText.Available());
        Assert.Equal("HSV", BibleText.DefaultTranslation);
        // Heading and footnote gone; the module's capitals and punctuation kept.
        Assert.Equal("De HEERE is mijn Herder, mij zal niets ontbreken.", BibleText.Text("HSV", 19, 23, 1, 1));
        // Verse 17 is not in the module and is skipped.
        Assert.Equal("Want zo lief heeft God de wereld gehad, Wie in Hem gelooft, wordt niet veroordeeld.",
            BibleText.Text("HSV", 43, 3, 16, 18));
        // A number of its own keeps its digits; only a footnote mark glued to a word goes.
        Assert.Equal("Zij vulden 12 korven.", BibleText.Text("HSV", 43, 6, 13, 13));
        // Both calls return null: Genesis 1:1 is not in the test module, and "NBV21" is not
        // installed.
        Assert.Null(BibleText.Text("HSV", 1, 1, 1, 1));
        Assert.Null(BibleText.Text("NBV21", 43, 3, 16, 16));
    }

    [Fact]
    public void The_module_reader_keeps_headings_notes_and_the_last_verse()
    {
        var module = new OlbModule(Path.Combine(AppContext.BaseDirectory, "Bijbels", "HSV"));
        // Unlike BibleText.Text, the reader with both flags false keeps the heading as a "##" line
        // and the footnote mark glued to "Herder".
        Assert.Equal("## Een psalm Van David\nDe HEERE is mijn Herder1, mij zal niets ontbreken.",
            module.PlainText(Versification.VerseNumber(19, 23, 1), false, false));
        // 31102 is the last verse in the standard numbering (Revelation 22:21), so the reader must
        // not drop the module's final item.
        Assert.True(module.HasItem(31102));
        Assert.Equal("De genade van onze Heere Jezus Christus zij met u allen. Amen.", module.PlainText(31102, false, false));
        Assert.False(module.HasItem(31103));
    }

    [Theory]
    [InlineData("johannes drie vers zestien tot achttien", "Johannes 3:16-18", true)]
    [InlineData("zoals in Psalm 23:1 staat", "Psalmen 23:1", true)]
    [InlineData("lees eerste Korintiërs 13 vers 4 maar", "1 Korinthiërs 13:4", false)]
    [InlineData("Judas 2 vers 1", null, false)]
    [InlineData("in Genesis 3 lezen we", null, false)]
    public void Mentions_in_spoken_Dutch(string spoken, string? reference, bool withText)
    {
        var found = BibleText.FindMentions(Spoken(spoken), "HSV");
        // "Judas 2 vers 1" yields nothing because Jude has a single chapter. "Genesis 3" without a
        // verse yields nothing either.
        Assert.Equal(reference, found.SingleOrDefault()?.Reference);
        if (reference is null) return;
        // Whether a mention is enabled goes together with whether its text was found.
        Assert.Equal(withText, found[0].Enabled);
        Assert.Equal(withText, found[0].Text.Length > 0);
    }

    [Fact]
    public void Mentions_without_a_translation_are_found_but_off()
    {
        var m = Assert.Single(BibleText.FindMentions(Spoken("Psalm 23:1"), null));
        Assert.False(m.Enabled);
        Assert.Equal("", m.Text);
    }

    [Fact]
    public void Spoken_numbers_in_parts_are_merged_near_a_reference()
    {
        // Dutch says 89 as "nine and eighty", so a transcript can split it into "9 en 80". The
        // merge joins them because "psalm" and "vers" are near.
        var words = Spoken("psalm 9 en 80 vers 1");
        Assert.Equal(1, BibleText.MergeSpokenNumbers(words));
        Assert.Equal("89", words[1].Text);
    }

    [Fact]
    public void The_standard_numbering()
    {
        // Verses are numbered consecutively from Genesis 1:1 = 1. A verse past the end of a book
        // gives 0, as does an unknown book number in ChapterCount.
        Assert.Equal(1, Versification.VerseNumber(1, 1, 1));
        Assert.Equal(23146, Versification.VerseNumber(40, 1, 1));
        Assert.Equal(31102, Versification.VerseNumber(66, 22, 21));
        Assert.Equal(0, Versification.VerseNumber(66, 22, 22));
        Assert.Equal(150, Versification.ChapterCount(19));
        Assert.Equal(176, Versification.VerseCountOf(19, 119));
        Assert.Equal(0, Versification.ChapterCount(67));
    }

    [Theory]
    [InlineData("Johannes 3:16", 43, 3, 16, 16)]
    [InlineData("Jo 3:16-18", 43, 3, 16, 18)]
    [InlineData("1 Kor. 13:4-7", 46, 13, 4, 7)]
    [InlineData("Openbaring 22:21", 66, 22, 21, 21)]
    [InlineData("Ruth 1:16-2:2", 8, 1, 16, 2)]
    public void References_as_a_user_types_them(string text, int book, int chapter, int verse, int last)
    {
        // In "Ruth 1:16-2:2" the last verse is 2 of the end chapter, so a range may cross
        // chapters.
        Assert.True(BookNames.TryParse(text, out var v, out int lastVerse, out _));
        Assert.Equal((book, chapter, verse, last), (v.Book, v.Chapter, v.Verse, lastVerse));
    }

    [Theory]
    [InlineData("Openbaring 22:22")]
    [InlineData("Onbekend 1:1")]
    [InlineData("Johannes 3:18-16")]
    [InlineData("Johannes")]
    public void References_that_do_not_exist(string text)
        => Assert.False(BookNames.TryParse(text, out _, out _, out _));

    [Fact]
    public void Names_are_normalized_as_the_alias_tables_are_written()
        => Assert.Equal("hebreeen", BookNames.Normalize("Hebreeën,"));
}
