/*
 * Builds an ASS subtitle script in a StringBuilder. Begin writes the header with five styles and
 * the [Events] format line, then returns the builder. Every other public method appends Dialogue
 * or drawing lines to that builder, so Begin must run first. Text positions a caption and wraps it
 * in animation tags, using Typed and PerWord for per-letter and per-word reveals. Dust, Bokeh and
 * Stars scatter "●" glyphs drawn from a seeded Random, so the same seed gives the same layout.
 */
using System.Globalization;
using System.Text;

namespace BeeldKist.Core;

/// <summary>Effecten in ASS-formaat, afgespeeld door ffmpegs libass.</summary>
public static class MotionAss
{
    #region Hulpjes

    /// <summary>
    /// Formats with at most two decimals and drops trailing zeros, for example 1.5 gives "1.5" and
    /// 540.0 gives "540". The invariant culture keeps the decimal point a '.', which ASS tags
    /// require.
    /// </summary>
    private static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Negative times are clamped to zero, so a Dust particle starting at -1.3 s is written as
    /// starting at 0.
    /// </summary>
    private static string T(double seconds) => SubtitleWriter.AssTime(TimeSpan.FromSeconds(Math.Max(0, seconds)));

    #endregion
    #region Basis

    /// <summary>De kop met alle stijlen die de animaties gebruiken.</summary>
    public static StringBuilder Begin(VideoStyle style, double sizeFactor = 1)
    {
        var (W, H) = style.Size;
        var c = SubtitleWriter.BaseLook(style.Captions);
        // Scales the markers per format: Liggend 0.78, Vierkant 0.88, and every other format 1.0.
        var markerSize = style.Format == OutputFormat.Liggend ? 0.78 : style.Format == OutputFormat.Vierkant ? 0.88 : 1.0;
        var textSize = style.TextSize == CaptionSize.Klein ? 0.85 : style.TextSize == CaptionSize.Groot ? 1.20 : 1.0;
        // Worked example: a caption size of 70 is raised to 84. Then 84 × 1.05 = 88.2, and × 0.78
        // for Liggend gives 68.796, which truncates to 68.
        var baseSize = (int)(Math.Max(c.Size, 84) * 1.05 * markerSize * textSize * sizeFactor);
        var margin = (int)(W * 0.09);
        var highlight = SubtitleWriter.AssColor(style.HighlightColor, "00");
        var neon = c.WhiteBox ? "&H00141414" : "&H00FFFFFF";
        // In ASS the secondary colour is the one karaoke text shows before its \kf fill reaches
        // it.
        var sec = c.WhiteBox ? "&H00FFFFFF" : c.Box ? SubtitleWriter.AssColor(style.CardColor, "40") : c.Glow ? highlight : "&H00141414";
        // BorderStyle 3 draws an opaque box behind the text and 1 draws outline plus shadow. With
        // a box, the shadow is set to 0 in the style lines below.
        var borderStyle = c.Box ? 3 : 1;

        var sb = SubtitleWriter.Header(W, H);
        sb.AppendLine(SubtitleWriter.Style("Tekst", c.Font, baseSize, c.Bold, neon, sec, c.Outline, c.Box ? 0 : c.Shadow, borderStyle, 5, margin, margin, 0, c.Italic));
        // Written out by hand rather than through Style. Primary is the highlight colour and
        // secondary is white, so Oplichten's \kf sweeps from white to the highlight.
        sb.AppendLine($"Style: Oplicht,{c.Font},{baseSize},{highlight.TrimEnd('&')},&H00FFFFFF,{sec.TrimEnd('&')},&H64000000,{(c.Bold ? -1 : 0)},{(c.Italic ? -1 : 0)},0,0,100,100,0,0,{borderStyle},{c.Outline},{(c.Box ? 0 : c.Shadow)},5,{margin},{margin},0,1");
        sb.AppendLine(SubtitleWriter.Style("Klein", "Segoe UI Semibold", (int)(Math.Max(c.Size, 80) * 1.05 * markerSize * textSize * 0.55), false, "&H00FFFFFF", "&H00141414", 3, 1, 1, 5, margin, margin, 0, false));
        sb.AppendLine(SubtitleWriter.Style("Icoon", "Segoe MDL2 Assets", (int)(baseSize * 0.9), false, "&H00FFFFFF", "&H00141414", 0, 0, 1, 5, 0, 0, 0, false));
        sb.AppendLine(SubtitleWriter.Style("Vorm", "Segoe UI Symbol", 40, false, "&H00FFFFFF", "&H00000000", 0, 0, 1, 7, 0, 0, 0, false));
        sb.AppendLine();
        sb.AppendLine("[Events]");
        sb.AppendLine("Format: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text");
        return sb;
    }

    /// <summary>
    /// Returns the pixel y of the caption centre. For example, Onder on a 1920-high non-Liggend
    /// frame gives 1920 × 0.72 = 1382.4.
    /// </summary>
    public static double YFor(VideoStyle style, CaptionPosition position)
    {
        var (W, H) = style.Size;
        return position switch
        {
            CaptionPosition.Onder => H * (style.Format == OutputFormat.Liggend ? 0.80 : 0.72),
            CaptionPosition.Midden => H * 0.50,
            CaptionPosition.Boven => H * (style.Format == OutputFormat.Liggend ? 0.20 : 0.24),
            _ => H * 0.50,
        };
    }

    /// <summary>Plaatst een tekst met de gekozen animatie op het beeld.</summary>
    public static void Text(StringBuilder sb, VideoStyle style, string text, double start, double end,
        TextAnimation animation, CaptionPosition position = CaptionPosition.Midden, int layer = 5, string variant = "Tekst", double? y = null)
    {
        // Blank text or a span under 0.2 s writes nothing.
        if (string.IsNullOrWhiteSpace(text) || end - start < 0.2) return;
        var (W, H) = style.Size;
        var look = SubtitleWriter.BaseLook(style.Captions);
        var content = SubtitleWriter.Escape(style.Uppercase ? text.ToUpper(CultureInfo.GetCultureInfo("nl-NL")) : text.Trim());
        // x is always the horizontal centre. An explicit y overrides the position preset.
        double x = W / 2.0, yy = y ?? YFor(style, position);
        var blur = look.Glow ? 7.0 : 0.0;
        var glow = look.Glow ? $"\\blur{F(blur)}" : "";
        var durationMs = (int)((end - start) * 1000);

        // Each case emits one override block before the text. Opkomen rises from 3.5% of H below
        // its spot over 380 ms. Invliegen enters from x = -0.4W. For Oplichten the \kf value is in
        // centiseconds: 3 s gives (3000-400)/20 = 130, clamped to 60..180. For Typen, 20
        // characters take 20 × 0.045 = 0.9 s.
        var body = animation switch
        {
            TextAnimation.Opkomen => $"{{\\move({F(x)},{F(yy + H * 0.035)},{F(x)},{F(yy)},0,380)\\fad(320,250){glow}}}{content}",
            TextAnimation.Stuiteren => $"{{\\pos({F(x)},{F(yy)})\\fad(0,220){glow}\\fscx20\\fscy20\\t(0,190,\\fscx116\\fscy116)\\t(190,330,\\fscx100\\fscy100)}}{content}",
            TextAnimation.Invliegen => $"{{\\move({F(-W * 0.40)},{F(yy)},{F(x)},{F(yy)},0,420)\\fad(0,220){glow}}}{content}",
            TextAnimation.Inzoomen => $"{{\\pos({F(x)},{F(yy)})\\fad(0,250)\\alpha&HFF&\\fscx175\\fscy175\\blur10\\t(0,420,\\alpha&H00&\\fscx100\\fscy100\\blur{F(blur)})}}{content}",
            TextAnimation.Oplichten => $"{{\\pos({F(x)},{F(yy)})\\fad(250,250){glow}\\k25\\kf{Math.Min(180, Math.Max(60, (durationMs - 400) / 20))}}}{content}",
            TextAnimation.Typen => Typed(content, $"\\pos({F(x)},{F(yy)})\\fad(0,250){glow}", Math.Min(1.6, Math.Max(0.5, content.Length * 0.045))),
            TextAnimation.PerWoord => PerWord(content, $"\\pos({F(x)},{F(yy)})\\fad(0,250){glow}", end - start),
            _ => $"{{\\pos({F(x)},{F(yy)})\\fad(250,250){glow}}}{content}",
        };

        // Oplichten always uses the Oplicht style because its \kf fill relies on that style's
        // colours, overriding variant.
        var useStyle = animation == TextAnimation.Oplichten ? "Oplicht" : variant;
        // Margins are zero because \pos or \move sets the position.
        sb.AppendLine($"Dialogue: {layer},{T(start)},{T(end)},{useStyle},,0,0,0,,{body}");
    }

    /// <summary>
    /// Every character starts fully transparent and turns opaque at i × step through a 1 ms
    /// transform. With 0.9 s over 20 characters, step is 0.045, so character 3 appears at 135 ms.
    /// </summary>
    private static string Typed(string content, string pos, double seconds)
    {
        var sb = new StringBuilder($"{{{pos}}}");
        // Math.Max avoids dividing by zero. For empty content the loop does not run and only the
        // position block remains.
        var step = seconds / Math.Max(1, content.Length);
        for (var i = 0; i < content.Length; i++)
        {
            var at = (int)(i * step * 1000);
            sb.Append($"{{\\alpha&HFF&\\t({at},{at + 1},\\alpha&H00&)}}").Append(content[i]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Spreads 55% of the duration over the words, capped at 0.38 s each. For 2 s and 4 words that
    /// is 0.275 s, so word 2 appears at 550 ms. Each word pops from 70% to 112% in 160 ms, then
    /// settles at 100% by 260 ms.
    /// </summary>
    private static string PerWord(string content, string pos, double duration)
    {
        // Runs of spaces collapse, because words are rejoined with single spaces.
        var words = content.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var perWord = Math.Min(0.38, duration * 0.55 / Math.Max(1, words.Length));
        var sb = new StringBuilder($"{{{pos}}}");
        for (var i = 0; i < words.Length; i++)
        {
            var at = (int)(i * perWord * 1000);
            if (i > 0) sb.Append(' ');
            sb.Append($"{{\\alpha&HFF&\\fscx70\\fscy70\\t({at},{at + 1},\\alpha&H00&)\\t({at},{at + 160},\\fscx112\\fscy112)\\t({at + 160},{at + 260},\\fscx100\\fscy100)}}").Append(words[i]);
        }
        return sb.ToString();
    }

    #endregion

    #region Effecten

    /// <summary>Langzaam opstijgende stof in de clip.</summary>
    public static void Dust(StringBuilder sb, int W, int H, double total, int seed = 7, double density = 1, string color = "&H00E8F4FF&")
    {
        var rng = new Random(seed);
        // Seven particles per second, scaled by density: 10 s at density 1 gives 70.
        var count = (int)(total * 7 * density);
        for (var i = 0; i < count; i++)
        {
            // Starts can be up to 2 s before zero, so particles are already drifting when the clip
            // begins.
            var start = rng.NextDouble() * total - 2;
            var life = 3 + rng.NextDouble() * 4;
            double x = rng.NextDouble() * W, y = rng.NextDouble() * H;
            var drift = (rng.NextDouble() - 0.5) * W * 0.08;
            var rise = -H * (0.04 + rng.NextDouble() * 0.08);
            var size = 10 + rng.Next(26);
            var alpha = 48 + rng.Next(112);
            // Layer 1 with \an5 centres each glyph on its moving point. Alpha is written as two
            // hex digits, 48..159.
            sb.AppendLine($"Dialogue: 1,{T(start)},{T(start + life)},Vorm,,0,0,0,,{{\\an5\\move({F(x)},{F(y)},{F(x + drift)},{F(y + rise)})\\fs{size}\\blur{F(size / 6.0)}\\c{color}\\alpha&H{alpha:X2}&\\fad(900,900)}}●");
        }
    }

    /// <summary>Zachte bokehvlekken op de achtergrond.</summary>
    public static void Bokeh(StringBuilder sb, int W, int H, double total, string[] colors, int count, int seed,
        double radiusMin = 0.12, double radiusMax = 0.35, int alphaMin = 80, int alphaMax = 160)
    {
        var rng = new Random(seed);
        for (var i = 0; i < count; i++)
        {
            double x = rng.NextDouble() * W, y = rng.NextDouble() * H;
            var dx = (rng.NextDouble() - 0.5) * W * 0.25;
            var dy = (rng.NextDouble() - 0.5) * H * 0.15;
            // Sized as a fraction of the shorter side. On 1080×1920 with the defaults this is
            // 129..377 px.
            var size = (int)(Math.Min(W, H) * (radiusMin + rng.NextDouble() * (radiusMax - radiusMin)));
            // When alphaMax ≤ alphaMin, Next(1) returns 0 and alpha equals alphaMin.
            var alpha = alphaMin + rng.Next(Math.Max(1, alphaMax - alphaMin));
            // colors needs at least one entry. With an empty array the index is out of range.
            var color = colors[rng.Next(colors.Length)];
            sb.AppendLine($"Dialogue: 0,{T(0)},{T(total)},Vorm,,0,0,0,,{{\\an5\\move({F(x)},{F(y)},{F(x + dx)},{F(y + dy)})\\fs{size}\\blur{F(size / 7.0)}\\c{SubtitleWriter.AssColor(color, "00")}\\alpha&H{alpha:X2}&\\fad(600,600)}}●");
        }
    }

    /// <summary>Zachtjes twinklende sterren.</summary>
    public static void Stars(StringBuilder sb, int W, int H, double total, int count, int seed)
    {
        var rng = new Random(seed);
        for (var i = 0; i < count; i++)
        {
            // Stars stay in the top 90% of the frame.
            double x = rng.NextDouble() * W, y = rng.NextDouble() * H * 0.9;
            var size = 4 + rng.Next(9);
            var period = 900 + rng.Next(1600);
            var phase = rng.Next(period);
            var blink = new StringBuilder();
            // One fade-down/fade-up pair per period, starting at phase. Period 1200 ms with phase
            // 500 over 10 s gives pairs at 500, 1700, … 9900, which is nine cycles.
            for (var t = phase; t < total * 1000; t += period)
            {
                blink.Append($"\\t({t},{t + period / 2},\\alpha&HB0&)\\t({t + period / 2},{t + period},\\alpha&H10&)");
            }
            sb.AppendLine($"Dialogue: 0,{T(0)},{T(total)},Vorm,,0,0,0,,{{\\an5\\pos({F(x)},{F(y)})\\fs{size}\\blur1\\c&H00FFF4E8&\\alpha&H10&{blink}}}●");
        }
    }

    #endregion

    #region Vormen

    /// <summary>Een rechthoek als ASS-tekencommando's.</summary>
    public static string Rect(double w, double h) => $"m 0 0 l {F(w)} 0 l {F(w)} {F(h)} l 0 {F(h)}";

    /// <summary>Een rechthoek met afgeronde hoeken, met bezier-bogen.</summary>
    public static string RoundRect(double w, double h, double r)
    {
        // The radius is clamped to half the shorter side, so opposite corner arcs never overlap.
        r = Math.Min(r, Math.Min(w, h) / 2);
        // This is the usual Bézier control-point factor for approximating a quarter circle.
        const double k = 0.5523;
        var ar = r * k;
        // The path starts at (r,0) and runs clockwise on screen (y down). Each straight edge is
        // followed by one corner curve, ending back at the start.
        return $"m {F(r)} 0 l {F(w - r)} 0 b {F(w - r + ar)} 0 {F(w)} {F(r - ar)} {F(w)} {F(r)} l {F(w)} {F(h - r)} " +
               $"b {F(w)} {F(h - r + ar)} {F(w - r + ar)} {F(h)} {F(w - r)} {F(h)} l {F(r)} {F(h)} b {F(r - ar)} {F(h)} 0 {F(h - r + ar)} 0 {F(h - r)} " +
               $"l 0 {F(r)} b 0 {F(r - ar)} {F(r - ar)} 0 {F(r)} 0";
    }

    /// <summary>Plaatst een tekencommando met de stijl "Vorm".</summary>
    public static void Drawing(StringBuilder sb, double start, double end, string tags, string drawing, int Layer = 2)
        => sb.AppendLine($"Dialogue: {Layer},{T(start)},{T(end)},Vorm,,0,0,0,,{{{tags}\\p1}}{drawing}{{\\p0}}");

    /// <summary>Plaatst een tekstregel in de gegeven stijl.</summary>
    public static void Line(StringBuilder sb, double start, double end, string styleName, string tags, string text, int Layer = 5)
        => sb.AppendLine($"Dialogue: {Layer},{T(start)},{T(end)},{styleName},,0,0,0,,{{{tags}}}{SubtitleWriter.Escape(text)}");

    #endregion
}
