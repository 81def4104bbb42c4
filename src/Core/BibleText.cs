using System.Text.RegularExpressions;
using BeeldKist.Bible;

namespace BeeldKist.Core;

/// <summary>
/// Bible text for the editor: the installed translations, the text of a verse
/// span, and the verse references a speaker makes in a transcript.
///
/// Kept apart from the module reader because what it depends on (the
/// spelled-out numbers a speaker says, the way Dutch compounds them, the book
/// names as spoken) is about Dutch preaching, not about module files.
/// </summary>
public static partial class BibleText
{
    /// <summary>The translations a verse can come wearing, most recognisable first.</summary>
    private static readonly string[] Preferred = ["HSV", "STV", "NBV21", "NBG51", "SV"];

    private static readonly Dictionary<string, OlbModule?> cache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Where modules are found: the install, then the user's own module stores.</summary>
    private static IEnumerable<string> ModuleFolders => [Path.Combine(AppContext.BaseDirectory, "Bijbels"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mijn Bijbelstudie", "Modules"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BijbelStudie", "Modules")];

    /// <summary>The translations installed, as (abbreviation, title), in preferred order.</summary>
    public static List<(string Abbreviation, string Title)> Available()
    {
        var a = new List<(string, string)>();
        foreach (var t in Preferred)
            if (Load(t) is { } m)
                a.Add((t, m.Title));
        return a;
    }

    /// <summary>The first installed translation, or null.</summary>
    public static string? DefaultTranslation => Available().Select(a => a.Abbreviation).FirstOrDefault();

    private static OlbModule? Load(string abbreviation)
    {
        // Misses are cached as null too, so an absent translation is searched on disk only once
        // per run.
        if (cache.TryGetValue(abbreviation, out var m)) return m;
        OlbModule? found = null;
        foreach (var root in ModuleFolders)
        {
            string dir = Path.Combine(root, abbreviation);
            if (File.Exists(Path.Combine(dir, "Text.Dat")))
            {
                // A folder whose module fails to open or is not a Bible counts as absent, and the
                // next folder is tried.
                try { found = new OlbModule(dir); if (!found.IsBible) found = null; }
                catch { found = null; }
                if (found != null) break;
            }
        }
        cache[abbreviation] = found;
        return found;
    }

    /// <summary>The verse span as the module itself prints it, tidied, or null.</summary>
    public static string? Text(string translation, int book, int chapter, int verse, int lastVerse)
    {
        var olb = Load(translation);
        if (olb == null) return null;
        var parts = new List<string>();
        // A last verse before the first still yields the single first verse; verses the module
        // lacks are skipped, not ended on.
        for (int v = verse; v <= Math.Max(verse, lastVerse); v++)
        {
            int id = Versification.VerseNumber(book, chapter, v);
            if (!olb.HasItem(id)) continue;
            var raw = olb.PlainText(id, false, false);
            var text = Cleanup(raw);
            if (text.Length > 0) parts.Add(text);
        }
        return parts.Count == 0 ? null : string.Join(" ", parts);
    }

    /// <summary>
    /// A module's text for one verse, without the "## " heading lines a
    /// chapter carries and without the footnote digits stuck to a word.
    /// </summary>
    private static string Cleanup(string text)
    {
        var visible = text.Split('\n').Where(l => !l.StartsWith("## ")).Select(l => l.Trim());
        var s = string.Join(" ", visible);
        // This drops the digits glued to the end of a word (a footnote mark); a number of its own
        // keeps them.
        s = Footnote().Replace(s, "");
        return Spaces().Replace(s, " ").Trim();
    }

    /// <summary>
    /// The verses the words name. "Genesis 19 vers 17", "Ezra 3:11-13", "Ezra 3
    /// vers 11 tot 13", and what STT makes of a sermon saying them: "psalm
    /// eenennegentig vers zevenentwintig", "Handelingen 4 vers 11 tot 12". A
    /// span is clamped to at most four verses.
    /// </summary>
    public static List<VerseMention> FindMentions(IReadOnlyList<Word> words, string? translation)
    {
        var mentions = new List<VerseMention>();
        for (int i = 0; i < words.Count; i++)
        {
            // n is the normalized word and t the raw word with trailing punctuation dropped; both
            // give "" past the end, so lookahead never throws and never matches.
            static string n(int i, IReadOnlyList<Word> w) => i < w.Count ? BookNames.Normalize(w[i].Text) : "";
            static string t(int i, IReadOnlyList<Word> w) => i < w.Count ? w[i].Text.Trim().TrimEnd(',', '.', ';', '?', '!') : "";
            int book = 0, from = i + 1;
            // An ordinal is taken only when the next word is a numbered book, so a bare "1" or
            // "eerste" falls through to ExactBook and, being too short or unknown, yields nothing.
            if (Ordinals.TryGetValue(n(i, words), out var ordinal) && NumberedBooks.TryGetValue(n(i + 1, words), out int numbered))
            {
                // Only John has a third letter; every other numbered book stops at two. "3 Samuel"
                // is left with book 0 and skipped, yet the two words are still consumed.
                if (numbered == 62 ? ordinal <= 3 : ordinal <= 2) book = numbered + ordinal - 1;
                from = i + 2;
            }
            else book = ExactBook(n(i, words));
            if (book == 0) continue;
            int j = from;
            if (n(j, words) == "hoofdstuk") j++;
            int chapter, verse, last;
            // "3:11-13" or "3.11" arrives as one token, so a joined chapter and verse is tried
            // before the spoken "3 vers 11" form.
            var joined = ChapterVerse().Match(t(j, words));
            if (joined.Success)
            {
                chapter = int.Parse(joined.Groups[1].Value);
                verse = int.Parse(joined.Groups[2].Value);
                last = joined.Groups[3].Success ? int.Parse(joined.Groups[3].Value) : verse;
                j++;
            }
            else
            {
                int k = Number(j, out chapter, words);
                if (k == 0) continue;
                j += k;
                // A chapter with no "vers" after it is not a mention; a book name followed by a
                // number alone is too common in speech to cut on.
                if (n(j, words) is not ("vers" or "verzen" or "vs")) continue;
                int j2 = Number(j + 1, out verse, words);
                if (j2 == 0) continue;
                last = verse;
                j += 1 + j2;
            }
            // The "tot" range applies to both the joined and spoken forms, so "3:11 tot 13" also
            // works; j is not advanced past it, so the range words can start the next scan.
            if (n(j, words) is "tot" or "totenmet" or "tm" && Number(j + 1, out int toEnd, words) > 0)
                last = toEnd;
            if (chapter < 1 || chapter > Versification.ChapterCount(book)) continue;
            int count = Versification.VerseCountOf(book, chapter);
            if (verse < 1 || verse > count) continue;
            // The last verse is kept between the first and three past it, within the chapter:
            // "vers 5 tot 20" in a 12-verse chapter gives 5 to 8; "tot 3" gives 5 to 5.
            last = Math.Clamp(last, verse, Math.Min(count, verse + 3));
            var m = new VerseMention { WordIndex = i, Book = book, Chapter = chapter, Verse = verse, LastVerse = last };
            if (translation != null && Text(translation, book, chapter, verse, last) is { } text)
            {
                m.Text = text;
                m.Translation = translation;
            }
            else m.Enabled = false;   // nothing to show is nothing to offer
            mentions.Add(m);
            // The loop's i++ lands on j, the first word after the reference.
            i = j - 1;   // the span is spent; it is not a book, nor the start of a second one
        }
        return mentions;
    }

    /// <summary>
    /// A number as a speaker says it in one word: "zeven", "veertien",
    /// "dertig", "zevenentwintig", "honderdnegentien". STT sometimes writes
    /// the "en" of a compound as "een", so both joins count.
    /// </summary>
    private static bool DutchNumber(string key, out int value)
    {
        value = 0;
        if (key.Length == 0) return false;
        if (key.StartsWith("honderd"))
        {
            if (key == "honderd") { value = 100; return true; }
            // "honderdnegentien" is 100 plus the rest parsed recursively; the rest must be under
            // 100, so "honderdhonderd" fails.
            return DutchNumber(key[7..], out int rest) && rest < 100 && (value = 100 + rest) is var _;
        }
        int u = Array.IndexOf(Units, key);
        // Index 0 is the empty entry, so "" never counts as a unit.
        if (u > 0) { value = u; return true; }
        int t = Array.IndexOf(Teens, key);
        if (t >= 0) { value = 10 + t; return true; }
        int d = Array.IndexOf(Tens, key);
        if (d >= 2) { value = d * 10; return true; }
        // Compounds read unit first: "zevenentwintig" is zeven + en + twintig = 27, and
        // "zeveneentwintig" is accepted the same.
        for (int i = 1; i < Units.Length; i++)
            foreach (var joint in new[] { "en", "een" })
                for (int j = 2; j < Tens.Length; j++)
                    if (key == Units[i] + joint + Tens[j]) { value = j * 10 + i; return true; }
        return false;
    }

    /// <summary>A book named by one word, as the parser normalizes it: "genesis", "psalm", "efeze".</summary>
    private static int ExactBook(string key)
    {
        // Keys under three letters are never a book, which keeps "i", "1" and the like from
        // matching.
        if (key.Length < 3) return 0;
        for (int i = 0; i < BookNames.Names.Length; i++)
            if (!char.IsDigit(BookNames.Names[i][0]) && BookNames.Normalize(BookNames.Names[i]) == key)
                return i + 1;
        return SpokenAliases.GetValueOrDefault(key);
    }

    private static readonly Dictionary<string, int> SpokenAliases = new()
    {
        // bare names as spoken and as STT spells them
        ["psalm"] = 19, ["mattheus"] = 40, ["matheus"] = 40, ["markus"] = 41, ["lukas"] = 42,
        ["openbaringen"] = 66, ["richteren"] = 7, ["efeze"] = 49, ["filippensen"] = 50,
        ["kolossensen"] = 51, ["hebreeen"] = 58, ["jacobus"] = 59, ["prediker"] = 21,
        ["spreuk"] = 20, ["genesis"] = 1, ["handelingen"] = 44
    };
    private static readonly Dictionary<string, int> NumberedBooks = new()
    {
        ["samuel"] = 9, ["koningen"] = 11, ["kronieken"] = 13, ["korintiers"] = 46,
        ["corinthiers"] = 46, ["korinthiers"] = 46, ["tessalonicenzen"] = 52,
        ["thessalonicenzen"] = 52, ["timoteus"] = 54, ["timotheus"] = 54, ["petrus"] = 60,
        ["johannes"] = 62
    };
    private static readonly Dictionary<string, int> Ordinals = new()
    {
        ["1"] = 1, ["2"] = 2, ["3"] = 3, ["eerste"] = 1, ["tweede"] = 2, ["derde"] = 3, ["i"] = 1,
        ["ii"] = 2, ["iii"] = 3
    };

    /// <summary>STT writes a number said in parts as "7 en 20". Near a reference -- after
    /// "vers", "verzen", "hoofdstuk", "tot", "psalm" or a book, or two words before "vers" --
    /// merge a unit, "en" and a tens from 20 to 90 into one word, "27", keeping the trailing
    /// punctuation. Returns how many were merged.</summary>
    public static int MergeSpokenNumbers(List<Word> words)
    {
        int merged = 0;
        // i starts at 1 because the word before is read, and stops so that i + 2 still exists.
        for (int i = 1; i + 2 < words.Count; i++)
        {
            string prev = BookNames.Normalize(words[i - 1].Text);
            bool inReference = prev is "vers" or "verzen" or "hoofdstuk" or "tot" or "psalm" || ExactBook(prev) > 0
                || BookNames.Normalize(words[i + 3 < words.Count ? i + 3 : i].Text) is "vers" or "verzen";
            if (!inReference) continue;
            string unit = words[i].Text.Trim().TrimEnd(',', '.'), ten = words[i + 2].Text.Trim();
            string tail = ten.Length > 0 && !char.IsDigit(ten[^1]) ? ten[^1].ToString() : "";
            if (!int.TryParse(unit, out int u) || u < 1 || u > 9) continue;
            if (BookNames.Normalize(words[i + 1].Text) != "en") continue;
            if (!int.TryParse(ten.TrimEnd(',', '.', '?', '!', ';', ':'), out int t) || t < 20 || t > 90 || t % 10 != 0) continue;
            // The merged word spans from the unit's start to the tens' end and keeps the unit's
            // Removed flag; the removed words shift left, so the next check is on the word after.
            words[i] = new Word { Start = words[i].Start, End = words[i + 2].End, Text = (t + u) + tail, Removed = words[i].Removed };
            words.RemoveRange(i + 1, 2);
            merged++;
        }
        return merged;
    }

    /// <summary>A number at a word, as digits or spoken, or a unit, "en" and a tens said apart:
    /// "negen en vijftig". Returns how many words it took, or 0.</summary>
    private static int Number(int at, out int value, IReadOnlyList<Word> words)
    {
        static string raw(int i, IReadOnlyList<Word> w) => i < w.Count ? w[i].Text.Trim().TrimEnd(',', '.', ';', '?', '!') : "";
        static string norm(int i, IReadOnlyList<Word> w) => i < w.Count ? BookNames.Normalize(w[i].Text) : "";
        if (!int.TryParse(raw(at, words), out value) && !DutchNumber(norm(at, words), out value))
            return 0;
        // "negen en vijftig" takes three words and gives 59; a unit followed by "en" and anything
        // but a round tens takes one word.
        if (value is >= 1 and <= 9 && norm(at + 1, words) == "en"
            && (int.TryParse(raw(at + 2, words), out int t) || DutchNumber(norm(at + 2, words), out t))
            && t is >= 20 and <= 90 && t % 10 == 0)
        {
            value += t;
            return 3;
        }
        return 1;
    }

    private static readonly string[] Units = ["", "een", "twee", "drie", "vier", "vijf", "zes", "zeven", "acht", "negen"];
    private static readonly string[] Teens = ["tien", "elf", "twaalf", "dertien", "veertien", "vijftien", "zestien", "zeventien", "achttien", "negentien"];
    private static readonly string[] Tens = ["", "", "twintig", "dertig", "veertig", "vijftig", "zestig", "zeventig", "tachtig", "negentig"];

    [GeneratedRegex("^(\\d{1,3})[:.](\\d{1,3})(?:[-–](\\d{1,3}))?$")]
    private static partial Regex ChapterVerse();
    [GeneratedRegex("(?<=[^\\W\\d])\\d+(?=[\\s.,;:!?]|$)")]
    private static partial Regex Footnote();
    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();
}
