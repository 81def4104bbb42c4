using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BeeldKist.Bible;

/// <summary>The Dutch names of the 66 books, and references as a user types them.</summary>
public static partial class BookNames
{
    /// <summary>As a Dutch Bible prints them; a numbered book starts with its digit.</summary>
    public static readonly string[] Names =
    [
        "Genesis", "Exodus", "Leviticus", "Numeri", "Deuteronomium", "Jozua", "Richteren", "Ruth",
        "1 Samuel", "2 Samuel", "1 Koningen", "2 Koningen", "1 Kronieken", "2 Kronieken", "Ezra",
        "Nehemia", "Esther", "Job", "Psalmen", "Spreuken", "Prediker", "Hooglied", "Jesaja", "Jeremia",
        "Klaagliederen", "Ezechiël", "Daniël", "Hosea", "Joël", "Amos", "Obadja", "Jona", "Micha",
        "Nahum", "Habakuk", "Sefanja", "Haggai", "Zacharia", "Maleachi",
        "Mattheüs", "Markus", "Lukas", "Johannes", "Handelingen", "Romeinen", "1 Korinthiërs",
        "2 Korinthiërs", "Galaten", "Efeziërs", "Filippenzen", "Kolossenzen", "1 Thessalonicenzen",
        "2 Thessalonicenzen", "1 Timotheüs", "2 Timotheüs", "Titus", "Filemon", "Hebreeën", "Jakobus",
        "1 Petrus", "2 Petrus", "1 Johannes", "2 Johannes", "3 Johannes", "Judas", "Openbaring",
    ];

    /// <summary>Short forms that the start of a name would give to another book ("Jo" is not Jozua).</summary>
    private static readonly Dictionary<string, int> Short = new()
    {
        ["jo"] = 43, ["joh"] = 43, ["mt"] = 40, ["mc"] = 41, ["mk"] = 41, ["lk"] = 42, ["hnd"] = 44,
    };

    /// <summary>Lower case, without diacritics and trailing punctuation: "Hebreeën," gives "hebreeen".</summary>
    public static string Normalize(string text)
    {
        var sb = new StringBuilder();
        foreach (var c in text.Trim().Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                sb.Append(char.ToLowerInvariant(c));
        return sb.ToString().TrimEnd('.', ',', ';', ':', '!', '?', ')', '"', '\'');
    }

    /// <summary>
    /// A reference as a user types it: "Johannes 3:16", "Jo 3:16-18", "1 Kor. 13:4-7", or a range over
    /// two chapters, "Ruth 1:16-2:2". <paramref name="lastVerse"/> and <paramref name="lastChapter"/> are
    /// where the range ends (the first verse itself when there is no range).
    /// </summary>
    public static bool TryParse(string text, out VerseRef verse, out int lastVerse, out int lastChapter)
    {
        verse = default;
        lastVerse = lastChapter = 0;
        var m = Reference().Match(text);
        if (!m.Success) return false;
        var key = Normalize(m.Groups[1].Value).Replace(" ", "").Replace(".", "");
        int book = Short.GetValueOrDefault(key);
        if (book == 0 && key.Length >= 2)
            book = Array.FindIndex(Names, n => Normalize(n).Replace(" ", "").StartsWith(key)) + 1;
        int chapter = int.Parse(m.Groups[2].Value), first = int.Parse(m.Groups[3].Value);
        lastChapter = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : chapter;
        lastVerse = m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : first;
        verse = new VerseRef(book, chapter, first);
        return book > 0 && Versification.VerseNumber(book, chapter, first) > 0
               && Versification.VerseNumber(book, lastChapter, lastVerse) >= verse.Number;
    }

    [GeneratedRegex(@"^\s*(\d?\s*[^\d\s:][^\d:]*?)\s*(\d{1,3})\s*:\s*(\d{1,3})(?:\s*[-–]\s*(?:(\d{1,3})\s*:\s*)?(\d{1,3}))?\s*$")]
    private static partial Regex Reference();
}
