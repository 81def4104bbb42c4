using System.Globalization;
using System.Text;

namespace BeeldKist.Core;

/// <summary>
/// Writes the ASS files that ffmpeg's libass burns in (captions, title, verse, end card and cover
/// texts) and the .srt that goes beside a talking video.
/// </summary>
public static class SubtitleWriter
{
    /// <summary>How a caption look draws its letters.</summary>
    public sealed record Look(string Font, int Size, bool Bold, bool Italic, int Outline, int Shadow,
        bool Box = false, bool WhiteBox = false, bool Glow = false);

    /// <summary>The font files (in the Windows Fonts folder) of every font the looks and MotionAss name.</summary>
    public static readonly string[] FontFiles =
    [
        "georgia.ttf", "georgiab.ttf", "georgiai.ttf", "ariblk.ttf", "impact.ttf", "segoeui.ttf", "segoeuib.ttf",
        "seguisb.ttf", "segoepr.ttf", "cour.ttf", "courbd.ttf", "segmdl2.ttf", "seguisym.ttf",
    ];

    public static Look BaseLook(CaptionLook look) => look switch
    {
        CaptionLook.Krachtig => new("Arial Black", 92, true, false, 6, 2),
        CaptionLook.Klassiek => new("Segoe UI", 80, false, false, 14, 0, Box: true),
        CaptionLook.Markeerstift => new("Segoe UI Semibold", 84, true, false, 3, 0),
        CaptionLook.Minimaal => new("Segoe UI", 64, false, false, 2, 1),
        CaptionLook.Handschrift => new("Segoe Print", 80, false, false, 3, 2),
        CaptionLook.Kader => new("Segoe UI Semibold", 80, true, false, 16, 0, Box: true, WhiteBox: true),
        CaptionLook.Typemachine => new("Courier New", 80, true, false, 3, 1),
        CaptionLook.Gloed => new("Segoe UI Semibold", 84, true, false, 2, 0, Glow: true),
        CaptionLook.Sierlijk => new("Georgia", 86, false, true, 3, 2),
        CaptionLook.Stoer => new("Impact", 100, false, false, 8, 3),
        _ => new("Georgia", 84, true, false, 4, 2),
    };

    private static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary><c>h:mm:ss.cc</c>.</summary>
    public static string AssTime(TimeSpan t)
    {
        var cs = (long)Math.Round(Math.Max(0, t.TotalMilliseconds) / 10);
        return $"{cs / 360000}:{cs / 6000 % 60:00}:{cs / 100 % 60:00}.{cs % 100:00}";
    }

    /// <summary>"#RRGGBB" with a hex alpha ("00" is opaque) as <c>&amp;HAABBGGRR&amp;</c>.</summary>
    public static string AssColor(string hex, string alpha)
    {
        var c = hex.TrimStart('#');
        return $"&H{alpha}{c[4..6]}{c[2..4]}{c[0..2]}&".ToUpperInvariant();
    }

    /// <summary>Keeps <c>{ } \</c> and line breaks in a text from acting as ASS codes; a line break stays a break.</summary>
    public static string Escape(string text)
        => text.Replace("\\", "\\\u2060").Replace("{", "\\{").Replace("}", "\\}")
            .Replace("\r\n", "\\N").Replace("\n", "\\N").Replace("\r", "\\N");

    /// <summary>Script info and the style format; the caller adds style lines and the events.</summary>
    public static StringBuilder Header(int W, int H)
    {
        var sb = new StringBuilder();
        sb.AppendLine("[Script Info]");
        sb.AppendLine("ScriptType: v4.00+");
        sb.AppendLine($"PlayResX: {W}");
        sb.AppendLine($"PlayResY: {H}");
        sb.AppendLine("WrapStyle: 0");
        sb.AppendLine("ScaledBorderAndShadow: yes");
        sb.AppendLine();
        sb.AppendLine("[V4+ Styles]");
        sb.AppendLine("Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding");
        return sb;
    }

    public static string Style(string name, string font, int size, bool bold, string primary, string outlineColour,
        int outline, int shadow, int borderStyle, int alignment, int marginL, int marginR, int marginV, bool italic)
        => $"Style: {name},{font},{size},{primary.TrimEnd('&')},{primary.TrimEnd('&')},{outlineColour.TrimEnd('&')},&H64000000," +
           $"{(bold ? -1 : 0)},{(italic ? -1 : 0)},0,0,100,100,0,0,{borderStyle},{outline},{shadow},{alignment},{marginL},{marginR},{marginV},1";

    /// <summary>A caption line: its words with their times on the output clock.</summary>
    private sealed record Line(List<(Word Word, TimeSpan Start, TimeSpan End)> Words)
    {
        public TimeSpan Start => Words[0].Start;
        public TimeSpan End => Words[^1].End;
    }

    /// <summary>The kept words in short lines, on the plan's output clock.</summary>
    private static List<Line> Lines(IReadOnlyList<Word> words, CutPlan plan, VideoStyle style)
    {
        int maxChars = style.Format switch { OutputFormat.Liggend => 34, OutputFormat.Vierkant => 26, _ => 20 };
        if (style.TextSize == CaptionSize.Groot) maxChars = maxChars * 4 / 5;
        var lines = new List<Line>();
        List<(Word, TimeSpan, TimeSpan)>? current = null;
        int chars = 0;
        Word? previous = null;
        foreach (var w in words.Where(w => !w.Removed && w.Text.Trim().Length > 0))
        {
            var start = plan.ToOutputClamped(w.Start);
            var end = plan.ToOutputClamped(w.End);
            if (end <= start) continue;  // the word lies in a cut
            bool breakHere = current is null || chars + 1 + w.Text.Trim().Length > maxChars
                             || previous!.Text.TrimEnd().EndsWith('.') || previous.Text.TrimEnd().EndsWith('?')
                             || previous.Text.TrimEnd().EndsWith('!')
                             || start - current[^1].Item3 > TimeSpan.FromSeconds(0.7);
            if (breakHere)
            {
                current = [];
                lines.Add(new Line(current));
                chars = 0;
            }
            current!.Add((w, start, end));
            chars += (chars > 0 ? 1 : 0) + w.Text.Trim().Length;
            previous = w;
        }
        return lines;
    }

    /// <summary>The captions of a talking video, with the title card, verse cards and name tag.</summary>
    public static string ToAss(IReadOnlyList<Word> words, CutPlan plan, VideoStyle style, string? title,
        IReadOnlyList<VerseMention> verses, bool audioOnly)
    {
        var (W, H) = style.Size;
        var sb = MotionAss.Begin(style);
        var look = BaseLook(style.Captions);
        var y = audioOnly ? H * (style.Format == OutputFormat.Liggend ? 0.70 : 0.64) : MotionAss.YFor(style, style.Position);
        var highlight = AssColor(style.HighlightColor, "00");
        var upper = style.Uppercase ? CultureInfo.GetCultureInfo("nl-NL") : null;
        var lines = Lines(words, plan, style);
        for (int l = 0; l < lines.Count; l++)
        {
            var line = lines[l];
            // A line stays up a little after its last word, but never into the next line.
            var lineEnd = line.End + TimeSpan.FromSeconds(0.4);
            if (l + 1 < lines.Count && lineEnd > lines[l + 1].Start) lineEnd = lines[l + 1].Start;
            for (int i = 0; i < line.Words.Count; i++)
            {
                // One event per spoken word: the line with that word lit.
                var from = line.Words[i].Start;
                var to = i + 1 < line.Words.Count ? line.Words[i + 1].Start : lineEnd;
                if (i == 0) from = line.Start;
                var text = new StringBuilder($"{{\\an5\\pos({F(W / 2.0)},{F(y)})");
                if (i == 0 && style.CaptionMotion == CaptionAnimation.Opkomen)
                    text.Append($"\\move({F(W / 2.0)},{F(y + H * 0.03)},{F(W / 2.0)},{F(y)},0,300)\\fad(250,0)");
                text.Append(look.Glow ? "\\blur7}" : "}");
                for (int k = 0; k < line.Words.Count; k++)
                {
                    var word = line.Words[k].Word;
                    var content = Escape(upper is null ? word.Text.Trim() : word.Text.Trim().ToUpper(upper));
                    if (k > 0) text.Append(' ');
                    bool hidden = k > i && style.CaptionMotion is CaptionAnimation.PerWoord or CaptionAnimation.Typen;
                    if (hidden) { text.Append($"{{\\alpha&HFF&}}{content}{{\\r}}"); continue; }
                    if (k != i && !word.Emphasis) { text.Append(content); continue; }
                    var tags = style.Captions == CaptionLook.Markeerstift && k == i
                        ? $"\\3c{highlight}\\bord{look.Size / 6}"
                        : $"\\c{highlight}";
                    if (word.Emphasis) tags += "\\fscx112\\fscy112";
                    if (k == i && style.CaptionMotion == CaptionAnimation.Stuiteren)
                        tags += "\\fscx70\\fscy70\\t(0,120,\\fscx118\\fscy118)\\t(120,220,\\fscx100\\fscy100)";
                    if (k == i && style.CaptionMotion == CaptionAnimation.Typen)
                    {
                        // The spoken word is typed letter by letter.
                        text.Append($"{{{tags}}}");
                        for (int c = 0; c < content.Length; c++)
                            text.Append($"{{\\alpha&HFF&\\t({c * 40},{c * 40 + 1},\\alpha&H00&)}}").Append(content[c]);
                        text.Append("{\\r}");
                        continue;
                    }
                    text.Append($"{{{tags}}}{content}{{\\r}}");
                }
                sb.AppendLine($"Dialogue: 5,{AssTime(from)},{AssTime(to)},Tekst,,0,0,0,,{text}");
            }
        }

        if (style.TitleCard && !string.IsNullOrWhiteSpace(title))
            MotionAss.Text(sb, style, title, 0.1, 2.8, TextAnimation.Inzoomen, layer: 7,
                y: audioOnly ? H * 0.80 : H * 0.40);

        if (style.ShowVerses)
            foreach (var verse in verses.Where(v => v.Enabled && v.Text.Length > 0 && v.WordIndex < words.Count))
            {
                var at = plan.ToOutputClamped(words[verse.WordIndex].Start).TotalSeconds;
                // Long enough to read: a few seconds, more for a longer text.
                var length = Math.Clamp(2.5 + verse.Text.Length * 0.045, 4, 9);
                MotionAss.Line(sb, at, at + length, "Klein",
                    $"\\an8\\pos({F(W / 2.0)},{F(H * 0.12)})\\fad(250,250)",
                    $"{verse.Text}\n— {verse.Reference}", Layer: 6);
            }

        if (style.NameTag.Trim().Length > 0)
        {
            var parts = style.NameTag.Split('|', 2);
            var tag = Escape(parts[0].Trim()) + (parts.Length > 1 ? $"\\N{{\\fscx75\\fscy75}}{Escape(parts[1].Trim())}" : "");
            sb.AppendLine($"Dialogue: 6,{AssTime(TimeSpan.FromSeconds(0.5))},{AssTime(TimeSpan.FromSeconds(5.5))},Klein,,0,0,0,," +
                          $"{{\\an1\\pos({F(W * 0.06)},{F(H * (audioOnly ? 0.94 : 0.88))})\\fad(300,300)}}{tag}");
        }
        return sb.ToString();
    }

    /// <summary>The captions as an .srt for the finished video: the output clock sped up and after the intro.</summary>
    public static string ToSrt(IReadOnlyList<Word> words, CutPlan plan, VideoStyle style, double speed, TimeSpan offset)
    {
        static string Time(TimeSpan t) => t.ToString(@"hh\:mm\:ss\,fff", CultureInfo.InvariantCulture);
        var sb = new StringBuilder();
        int n = 0;
        foreach (var line in Lines(words, plan, style))
        {
            sb.AppendLine((++n).ToString(CultureInfo.InvariantCulture));
            sb.AppendLine($"{Time(offset + line.Start / speed)} --> {Time(offset + line.End / speed)}");
            sb.AppendLine(string.Join(" ", line.Words.Select(w => w.Word.Text.Trim())));
            sb.AppendLine();
        }
        return sb.ToString();
    }

    /// <summary>The end card's text, below the logo when there is one.</summary>
    public static string EndCardAss(VideoStyle style, TimeSpan length, bool hasLogo)
    {
        var sb = MotionAss.Begin(style);
        MotionAss.Text(sb, style, style.EndCardText, 0.15, length.TotalSeconds, TextAnimation.Opkomen,
            y: style.Size.H * (hasLogo ? 0.62 : 0.5));
        return sb.ToString();
    }

    /// <summary>The verse and its reference for a verse video; with a voice it appears as the voice starts (0.8 s in).</summary>
    public static string VerseAss(VerseVideo verse, VideoStyle style, TimeSpan length, bool voiced)
    {
        var (W, H) = style.Size;
        // A long verse gets smaller letters, so it still fits.
        var factor = verse.Text.Length > 260 ? 0.55 : verse.Text.Length > 140 ? 0.7 : 0.85;
        var sb = MotionAss.Begin(style, factor);
        var start = voiced ? 0.8 : 0.3;
        MotionAss.Text(sb, style, verse.Text, start, length.TotalSeconds, TextAnimation.Opkomen, y: H * 0.45);
        MotionAss.Line(sb, start + 0.5, length.TotalSeconds, "Klein",
            $"\\an5\\pos({F(W / 2.0)},{F(H * 0.80)})\\fad(400,250)", $"{verse.Reference} ({verse.Translation})".Replace(" ()", ""));
        return sb.ToString();
    }

    /// <summary>The title on a cover image.</summary>
    public static string CoverAss(VideoStyle style, string title)
    {
        var sb = MotionAss.Begin(style, 1.25);
        // A still image: the text stands from the first frame on, without an animation.
        MotionAss.Line(sb, 0, 3600, "Tekst", $"\\an5\\pos({F(style.Size.W / 2.0)},{F(style.Size.H * 0.72)})", title);
        return sb.ToString();
    }
}
