using System.Text;
using BeeldKist.Bible;

namespace BeeldKist.Tests;

/// <summary>Writes a small 8-bit Bible module in the module format (../shared/OLB-FORMAT.md) for the tests.</summary>
static class TestModule
{
    /// <summary>Codes 5.. : punctuation first, then the common words.</summary>
    static readonly string[] Common = [".", ",", ":", "!", "de", "het", "God", "en", "is", "van", "een"];

    /// <summary>The verses it holds, as (book, chapter, verse, coded text). In the text "##" opens and
    /// closes a heading, "^" opens and closes a footnote and "*" capitalises the next word.</summary>
    static readonly (int Book, int Chapter, int Verse, string Text)[] Verses =
    [
        (19, 23, 1, "## *een psalm *van *david ## *de HEERE is mijn Herder ^ of Hoeder ^ , mij zal niets ontbreken ."),
        (43, 3, 16, "*want zo lief heeft God de wereld gehad ,"),
        (43, 3, 18, "*wie in *hem gelooft , wordt niet veroordeeld ."),
        (43, 6, 13, "*zij vulden 12 korven ."),
        (66, 22, 21, "*de genade van onze Heere Jezus Christus zij met u allen . *amen ."),
    ];

    public static void Write(string folder)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Version.Ext"), "HSV\nStandaard\nHerziene Statenvertaling (proef)\nProefmodule\n");

        var version = new byte[0x590];
        BitConverter.TryWriteBytes(version.AsSpan(8), (ushort)23146);
        for (int i = 0; i < Common.Length; i++)
        {
            version[13 + i * 10] = (byte)Common[i].Length;
            Encoding.ASCII.GetBytes(Common[i]).CopyTo(version, 14 + i * 10);
        }
        BitConverter.TryWriteBytes(version.AsSpan(0x579), (ushort)0xFFFF);
        BitConverter.TryWriteBytes(version.AsSpan(0x57E), (ushort)66);
        BitConverter.TryWriteBytes(version.AsSpan(0x582), (ushort)1189);
        BitConverter.TryWriteBytes(version.AsSpan(0x58A), (ushort)31102);
        File.WriteAllBytes(Path.Combine(folder, "Version.Dat"), version);

        // The rare words, front-coded over Tokens.Dat, in blocks of 32 in XrefNdx.Dat; each block
        // starts with where its words start in the tokens.
        var rare = Verses.SelectMany(v => v.Text.Split(' ')).Where(w => w is not ("##" or "^") && !Common.Contains(w.TrimStart('*')))
            .Select(w => w.TrimStart('*')).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).ToList();
        var tokens = new StringBuilder("  ");
        var xref = new byte[102 * (2 + rare.Count / 32)];
        xref[1] = 35; xref[2] = 67; xref[3] = (byte)rare.Count;
        string previous = "";
        for (int k = 0; k < rare.Count; k++)
        {
            int block = 102 * (1 + k / 32);
            if (k % 32 == 0) xref[block] = (byte)tokens.Length;
            int keep = 0;
            while (keep < Math.Min(7, Math.Min(previous.Length, rare[k].Length)) && previous[keep] == rare[k][keep]) keep++;
            xref[block + 3 + k % 32] = (byte)(keep << 5 | rare[k].Length - keep);
            tokens.Append(rare[k][keep..]);
            previous = rare[k];
        }
        File.WriteAllBytes(Path.Combine(folder, "XrefNdx.Dat"), xref);
        File.WriteAllText(Path.Combine(folder, "Tokens.Dat"), tokens.ToString(), Encoding.ASCII);

        // The verse index in the old layout: one 4-byte offset per item boundary.
        var text = new List<byte>();
        var index = new List<byte>(BitConverter.GetBytes(0));
        var items = Verses.ToDictionary(v => Versification.VerseNumber(v.Book, v.Chapter, v.Verse), v => v.Text);
        for (int item = 1; item <= 31102; item++)
        {
            if (items.TryGetValue(item, out var coded))
                foreach (var word in coded.Split(' '))
                    text.AddRange(word switch
                    {
                        "##" => [2],
                        "^" => [0],
                        _ => Code(word, rare),
                    });
            index.AddRange(BitConverter.GetBytes(text.Count));
        }
        File.WriteAllBytes(Path.Combine(folder, "TextNdx.Dat"), index.ToArray());
        File.WriteAllBytes(Path.Combine(folder, "Text.Dat"), text.ToArray());
    }

    static byte[] Code(string word, List<string> rare)
    {
        var capital = word.StartsWith('*') ? new byte[] { 1 } : [];
        word = word.TrimStart('*');
        int common = Array.IndexOf(Common, word);
        if (common >= 0) return [.. capital, (byte)(5 + common)];
        int code = 257 + rare.IndexOf(word);
        return [.. capital, (byte)(0x80 | code & 0x7F), (byte)(code >> 7)];
    }
}
