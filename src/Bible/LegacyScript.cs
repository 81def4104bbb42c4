namespace BeeldKist.Bible;

/// <summary>
/// Puts the transliterated ASCII text of a module back into the Greek or Hebrew script.
/// Words that are not transliterated are left alone.
/// </summary>
public static class LegacyScript
{
    public const int CodePageGreek = 4;
    public const int CodePageHebrew = 5;

    /// <summary>Converts one word that the module says is Greek (4) or Hebrew (5).</summary>
    public static string Convert(string word, int codePage)
    {
        if (word.Length == 0) return word;
        char first = word[0];

        if (codePage == CodePageHebrew)
        {
            // A Hebrew word also counts as transliterated when it starts with one of these
            // capitals or with the maqeph dash.
            const string hebrewMarks = "KMNPSUV–";

            if (!(char.IsLower(first) || hebrewMarks.Contains(first)))
                return word;

            var h = word.ToCharArray();
            for (int i = 0; i < h.Length; i++)
                if (h[i] == '–') h[i] = '-';                    // maqeph
                else if (h[i] >= 'A' && h[i] <= 'z') h[i] = Hebrew[h[i] - 'A'];
            return new string(h);
        }

        if (codePage == CodePageGreek)
        {
            // Words starting with a capital, a digit or punctuation are passed through as they
            // are.
            if (!char.IsLower(first)) return word;              // not a transliterated word

            var g = word.ToCharArray();
            for (int i = 0; i < g.Length; i++)
            {
                // Accents are checked first because '\\', '^' and '`' also fall inside the letter
                // range and would otherwise go through the letter table.
                int accent = GreekAccents.IndexOf(g[i]);
                if (accent >= 0) g[i] = GreekAccentsUnicode[accent];
                else if (g[i] >= 'A' && g[i] <= 'z') g[i] = Greek[g[i] - 'A'];
            }
            return new string(g);
        }

        // Any other code page leaves the word unchanged.
        return word;
    }

    // Indexed from 'A' to 'z'; the characters between 'Z' and 'a' map to themselves.
    static readonly char[] Greek =
    {
        'Α','Β','Χ','Δ','Ε','Φ','Γ','Η','Ι','J','Κ','Λ','Μ','Ν','Ο','Π','Ψ','Ρ','Σ','Τ','Υ','V','Ω','Ξ','Θ','Ζ','[','\\',']','^','_','`',
        'α','β','χ','δ','ε','φ','γ','η','ι','j','κ','λ','μ','ν','ο','π','ψ','ρ','σ','τ','υ','ς','ω','ξ','θ','ζ'
    };

    static readonly char[] Hebrew =
    {
        'ָ','ַ','ִ','ֵ','ֶ','ּ','ֻ','ֹ','I','J','ך','L','ם','ן',' ','ף','Q','R','ש','T','ץ','V','ְ','ֱ','ֲ','ֳ','[','\\',']','^','_','`',
        'א','ב','ש','ד','ע','f','ג','ה','i','ט','כ','ל','מ','נ','ס','פ','ק','ר','ש','ת','צ','ש','ו','ח','י','ז'
    };

    // ASCII accent marks and their Unicode counterparts, position by position.
    const string GreekAccents     = ")(/\\=|^><'`";
    /// <summary>
    /// Must keep the same length and order as GreekAccents; index i of one maps to index i of the
    /// other.
    /// </summary>
    const string GreekAccentsUnicode = "̓̔́̀͂̈ͅʼʽ᾿ˋ";
}
