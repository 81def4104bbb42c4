/*
 * Builds a fixed catalogue of stock clips (intros, closers, interstitial cards and backgrounds)
 * entirely from generated material: an ffmpeg video source string, an ASS script written through
 * MotionAss, and an ffmpeg audio source chain. Each entry in All pairs a name, kind, description
 * and length with a factory that takes width, height and a StockIdentity and returns a
 * StockRecipe. FileForAsync asks that factory for a recipe at the format's size and renders it
 * with VideoRenderer.RenderStockAsync. It then caches the file per format folder, next to a hidden
 * key file. Numbers go into filter strings through F, so the decimal separator is a dot whatever
 * the current culture is.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace BeeldKist.Core;

/// Vaste stukken (intro's, afsluiters, tussenkaarten en achtergronden), opgebouwd uit
/// ffmpeg-bronnen en een ASS-overlay, zodat ze niets importeren.
public static class StockClips
{
    /// <summary>
    /// Part of every cache key in FileForAsync, so changing it makes each existing key file
    /// mismatch and every clip is rendered again on next use.
    /// </summary>
    private const string Version = "3";

    /// <summary>
    /// Appended to the end of each generated audio chain so every sound leaves as float planar 48
    /// kHz stereo, the same rate that Quiet's anullsrc uses.
    /// </summary>
    private const string Stereo = "aformat=sample_fmts=fltp:sample_rates=48000:channel_layouts=stereo";
    /// <summary>
    /// Rounds to at most two decimals with invariant culture: 3.2 gives "3.2", 1.0 gives "1", 1.0/3
    /// gives "0.33" and 0.004 gives "0", which is why Grad formats its speed without F.
    /// </summary>
    private static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Derives the OutputFormat from the aspect alone: 1920x1080 gives Liggend, 1080x1080 Vierkant
    /// and 1080x1920 Staand; captions are not upper-cased unless the caller asks.
    /// </summary>
    private static VideoStyle Look(int W, int H, CaptionLook font, string accent = "#E6C27A", bool upper = false) =>
        new() { Format = W > H ? OutputFormat.Liggend : W == H ? OutputFormat.Vierkant : OutputFormat.Staand, Captions = font, HighlightColor = accent, Uppercase = upper };

    /// <summary>
    /// A vertical gradient from the top centre to the bottom centre; with a fourth colour nb_colors
    /// becomes 4. Speeds are written in full: at two decimals 0.004 would become "0", a still picture.
    /// </summary>
    private static string Grad(int W, int H, double d, string c0, string c1, string c2, double speed,
        string type = "linear", string? c3 = null) =>
        $"gradients=s={W}x{H}:r={VideoRenderer.Fps}:d={F(d)}:c0=0x{c0}:c1=0x{c1}:c2=0x{c2}" +
        (c3 is null ? "" : $":c3=0x{c3}") + $":nb_colors={(c3 is null ? 3 : 4)}:speed={speed.ToString(CultureInfo.InvariantCulture)}:type={type}" +
        $":x0={W / 2}:y0=0:x1={W / 2}:y1={H}";

    /// <summary>
    /// A flat ffmpeg color source; the colour is passed as six hex digits without '#', and 0x is
    /// prefixed here.
    /// </summary>
    private static string Solid(int W, int H, double d, string color) =>
        $"color=c=0x{color}:s={W}x{H}:r={VideoRenderer.Fps}:d={F(d)}";

    /// Stilte met precies dezelfde lengte als het beeld, zodat lussen netjes kloppen.
    private static string Quiet(double d) => "anullsrc=r=48000:cl=stereo:d=" + F(d);

    /// Een gefilterde ruis-stootwolk: de luchtstroom van een draaibeweging.
    private static string Whoosh(double d) =>
        "anoisesrc=d=" + F(d) + ":c=pink:a=0.6,bandpass=f=1100:width_type=o:w=2.2,"
        + "afade=t=in:st=0:d=0.3,afade=t=out:st=0.32:d=0.5,volume=1.3," + Stereo;

    /// Twee korte tingels, die rijpen als een belletje.
    private static string Pling(double d) =>
        "aevalsrc='(0.32*sin(2*PI*1318.5*t)*exp(-3.2*t)+0.18*sin(2*PI*1975.5*t)*exp(-4.5*t))"
        + "*gte(t,0.35)':d=" + F(d) + ":s=48000,pan=stereo|c0=c0|c1=c0," + Stereo;

    /// Trommelslagen om de tel heen, met de toonhoogte die omlaag snelt.
    private static string Kicks(double d, double every, int count) =>
        $"aevalsrc='0.7*sin(2*PI*(55+90*exp(-28*mod(t,{F(every)})))*mod(t,{F(every)}))"
        + $"*exp(-9*mod(t,{F(every)}))*lt(t,{F(every * count)})':d={F(d)}:s=48000,"
        + "pan=stereo|c0=c0|c1=c0," + Stereo;

    /// Het klikken van een typemachine terwijl de beweging bezig is.
    private static string Typing(double d, double until) =>
        $"aevalsrc='0.5*(random(1)-0.5)*lt(mod(t,0.075),0.006)*lt(t,{F(until)})':d={F(d)}:s=48000,"
        + "highpass=f=900,pan=stereo|c0=c0|c1=c0," + Stereo;

    /// Zoekt het vaste stuk met deze naam op in <see cref="All"/>.
    public static StockClip? Find(string name) => All.FirstOrDefault(c => c.Name == name);

    /// De kaarten met alleen een tekst erop: een korte titel, een vraag, een waarschuwing.
    private static StockClip Card(string text, string description, TextAnimation animation,
        CaptionLook font, string c0, string c1) => new(text, StockKind.Tussendoor, description, 2.2,
            (W, H, id) =>
            {
                // Only the Krachtig and Stoer looks upper-case the card text; the card length 2.2
                // s is reused below for the text end, the gradient and the whoosh so all three end
                // together.
                var s = Look(W, H, font, upper: font is CaptionLook.Krachtig or CaptionLook.Stoer);
                var c = MotionAss.Begin(s, 1.1);
                MotionAss.Text(c, s, text, 0.15, 2.2, animation);
                // The first colour is repeated as the third, so a radial gradient goes from c0 to
                // c1 and back to c0.
                return new StockRecipe(Grad(W, H, 2.2, c0, c1, c0, 0.015, "radial"),
                    c.ToString(), Whoosh(2.2));
            });

    /// Stralen die uit het midden draaien, de klassieke manier om aandacht naar je naam te trekken.
    private static void Rays(StringBuilder sb, int W, int H, double length, int count, string color, double? cy = null)
    {
        // Without cy the rays turn around the vertical centre; the cross background passes H*0.45
        // so they sit behind the cross.
        var y = cy ?? H / 2.0;
        // The radius is 1.1 times the longer side, which is more than the distance from any point
        // in the frame to a corner, so ray tips never show inside the picture; for 1920x1080 r is
        // 2112.
        double r = Math.Max(W, H) * 1.1;
        // Half the angular width of one ray: with 14 rays step is about 0.094 rad, so each ray
        // covers 2*step, roughly 42% of its 2π/14 slot, and the rest is gap.
        double step = Math.PI / count / 2.4;
        var shape = new StringBuilder();
        for (int i = 0; i < count; i++)
        {
            // Rays are spread evenly around the full circle, each a triangle from the origin to
            // two far points at a-step and a+step.
            double a = 2 * Math.PI * i / count;
            shape.Append(
                $"m 0 0 l {F(r * Math.Cos(a - step))} {F(r * Math.Sin(a - step))} " +
                $"l {F(r * Math.Cos(a + step))} {F(r * Math.Sin(a + step))} ");
        }
        // \org is set to the same point as \pos, so \frz turns the fan around its centre; the fan
        // turns length*6 degrees in total, 19.2° over 3.2 s. Alpha C8 keeps it mostly transparent,
        // and the blur is the shorter side / 40, which is 27 px at 1080.
        MotionAss.Drawing(sb, 0, length,
            $"\\an7\\pos({W / 2},{F(y)})\\org({W / 2},{F(y)})\\c{color}\\alpha&HC8&\\blur{F(Math.Min(W, H) / 40.0)}" +
            $"\\t(0,{(int)(length * 1000)},\\frz{F(length * 6.0)})", shape.ToString(), 1);
    }

    /// Een rechthoek met ronde hoeken, getekend met de drawing-ronde uit MotionAss.RoundRect.
    private static void Pill(StringBuilder sb, double start, double end,
        double cx, double cy, double w, double h, string color) =>
        MotionAss.Drawing(sb, start, end,
            $"\\an5\\pos({F(cx)},{F(cy)})\\c{color}\\bord0\\shad0\\fscx20\\fscy20" +
            $"\\t(0,180,\\fscx100\\fscy100)", MotionAss.RoundRect(w, h, h / 2), 4);

    /// Het typemachine-effect op één regel: elke letter verschijnt even laat.
    private static string TypedTags(string text, double seconds)
    {
        // Opens with a closing brace and ends with an opening one, so the string is spliced where
        // override tags go: it ends the caller's tag block, adds one tag block per letter, and
        // leaves a block open for the caller to close.
        var sb = new StringBuilder("}");
        // Spreads the letters evenly over the given seconds; Math.Max guards against dividing by
        // zero on empty text. "Woord voor vandaag" (18 characters) over 1.1 s gives about 0.061 s
        // per letter.
        double each = seconds / Math.Max(1, text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            // Reveal time of letter i in milliseconds; at 0.061 s per letter, letter 5 appears at
            // 305 ms.
            int at = (int)(i * each * 1000);
            // Every letter starts fully transparent (FF), and a 1 ms transform switches it to
            // opaque (00), so letters pop in rather than fade.
            sb.Append($"{{\\alpha&HFF&\\t({at},{at + 1},\\alpha&H00&)}}").Append(text[i]);
        }
        // TrimEnd only drops whitespace that would sit just before the reopening brace.
        return sb.ToString().TrimEnd() + "{";
    }
    /// Het pad is vast, zodat de filmpjes verderop ze terugvinden zonder een instelling.
    public static string FolderFor(OutputFormat format) =>
        Path.Combine(Paths.OutputFolder, "Filmpjes", VideoStyle.Suffix(format));
    /// De bestandsnaam zegt wat het stuk doet en wat erop staat, dan zie je het in de map.
    public static string FileName(StockClip clip) => $"{clip.Kind} - {clip.Name.TrimEnd('…', '?', '!', '.')}.mp4";

    /// Maakt een stuk alleen als het er nog niet ligt, anders levert het het kant-en-klare bestand.
    /// Een sleutelbestand naast het stuk bewaart naam en merk, zodat een ander merk een nieuw stuk oplevert.
    public static async Task<string> FileForAsync(StockClip clip, OutputFormat format, StockIdentity id, CancellationToken ct = default)
    {
        // The folder is created on every call, so the first render into a new format folder does
        // not fail.
        string dir = FolderFor(format);
        Directory.CreateDirectory(dir);
        // FileName strips a trailing ellipsis, '?', '!' or '.', so "Maar dan…" becomes "Tussendoor
        // - Maar dan.mp4".
        string file = Path.Combine(dir, FileName(clip));
        // The key file sits beside the clip with a leading dot and a .sleutel extension, e.g.
        // ".Intro - Lichtstralen.sleutel".
        string keyFile = Path.Combine(dir, "." + Path.GetFileNameWithoutExtension(file) + ".sleutel");
        // Het sleutelbestand bewaart versie, naam en merk; een bestand zonder passende sleutel
        // wordt opnieuw gemaakt.
        string key = $"{Version}|{clip.Name}|{id.Channel}|{id.Handle}|{id.Website}";
        // The cached file is reused only when both files exist and the stored key matches exactly;
        // a different Version, clip name, channel, handle or website causes a new render. The
        // format is not in the key because each format has its own folder.
        if (File.Exists(file) && File.Exists(keyFile) && await File.ReadAllTextAsync(keyFile, ct) == key)
            return file;
        // Width and height come from the format, and the factory lays everything out in those
        // pixels.
        var (W, H) = VideoStyle.SizeOf(format);
        // The clip's own Length is the render length; each factory uses the same number for its
        // background and audio sources.
        await VideoRenderer.RenderStockAsync(clip.Make(W, H, id), W, H, clip.Length, file, ct);
        // Het sleutelbestand wordt verborgen; een verborgen bestand moet eerst weer normaal
        // worden voordat het overschreven kan worden.
        if (File.Exists(keyFile)) File.SetAttributes(keyFile, FileAttributes.Normal);
        // The key is written only after the render call completes, so a clip is paired with a key
        // only after a render has finished.
        await File.WriteAllTextAsync(keyFile, key, ct);
        // Hidden again after every write; the next write has to clear this attribute first, as the
        // line above does.
        File.SetAttributes(keyFile, FileAttributes.Hidden);
        return file;
    }
    /// De naam, handle en website die op de stukken verschijnen, per kanaal in te vullen.
    public static StockIdentity Identity { get; set; } =
        new("Mijn Kanaal", "@mijnkanaal", "mijnkanaal.example");

    /// <summary>
    /// Static field initializers run in text order; Card is a method and Identity is initialized
    /// above, so building this list depends on nothing that is still unset. The names are all
    /// distinct, so Find's first match is the only match.
    /// </summary>
    public static readonly IReadOnlyList<StockClip> All = [
        new("Lichtstralen", StockKind.Intro,
            "Warme lichtstralen die draaien, je naam groot in het midden.", 3.2,
            (W, H, id) =>
            {
                // Every intro uses the clip length 3.2 s for its rays, dust, text end, gradient
                // and whoosh alike.
                var s = Look(W, H, CaptionLook.Sierlijk, "#F2C14E");
                var c = MotionAss.Begin(s, 1.15);
                // 14 faint warm rays that turn 19.2° in total over the clip.
                Rays(c, W, H, 3.2, 14, "&H0060D8FF&");
                MotionAss.Dust(c, W, H, 3.2, 3, 1.4, "&H00E8F4FF&");
                // The channel name zooms in from 0.3 s, and the handle follows at 0.9 s.
                MotionAss.Text(c, s, id.Channel, 0.3, 3.2, TextAnimation.Inzoomen);
                // The handle sits below centre by 14% of the shorter side: at 1080x1920 that is
                // 960 + 151.2 = 1111.2.
                MotionAss.Text(c, s, id.Handle, 0.9, 3.2, TextAnimation.Opkomen, variant: "Klein",
                    y: H * 0.5 + Math.Min(W, H) * 0.14);
                // A radial gradient from dark brown to gold, with a slow speed of 0.012.
                return new StockRecipe(Grad(W, H, 3.2, "3A1E0E", "C26A2A", "F2C14E", 0.012, "radial"),
                    c.ToString(), Whoosh(3.2));
            }),

        new("Onthulling", StockKind.Intro,
            "Een witte lijn trekt open en je naam komt eruit omhoog.", 3.0,
            (W, H, id) =>
            {
                // Accent white and upper-case, on the Krachtig look.
                var s = Look(W, H, CaptionLook.Krachtig, "#FFFFFF", true);
                var c = MotionAss.Begin(s, 0.9);
                // The line spans 62% of the width at mid-height; at 1920 wide it is 1190.4 px and
                // starts at x = 364.8.
                double y = H * 0.5, len = W * 0.62;
                // With \an7 the line is anchored at its left end, so growing \fscx from 0 to 100
                // in 450 ms draws it open from left to right.
                MotionAss.Drawing(c, 0, 3.0, $"\\an7\\pos({F((W - len) / 2)},{F(y)})" +
                    $"\\c&H00FFFFFF&\\fscx0\\t(0,450,\\fscx100)\\fad(0,300)", MotionAss.Rect(len, 5), Layer: 2);
                // The name is upper-cased with Dutch casing rules. It rises in 500 ms from below
                // the line to just above it, and the clip rectangle hides everything below y, so
                // it seems to come out of the line.
                MotionAss.Line(c, 0.35, 3.0, "Tekst", $"\\an2\\move({F(W / 2.0)},{F(y + H * 0.10)},{F(W / 2.0)},{F(y - 14)},0,500)\\clip(0,0,{W},{F(y)})\\fad(0,300)", id.Channel.ToUpper(CultureInfo.GetCultureInfo("nl-NL")));
                // The handle does the mirror move: it drops from above to below the line and is
                // clipped to the area from y+5 down, so it appears only beneath the line.
                MotionAss.Line(c, 0.6, 3.0, "Klein", $"\\an8\\move({F(W / 2.0)},{F(y - H * 0.06)},{F(W / 2.0)},{F(y + 22)},0,500)\\clip(0,{F(y + 5)},{W},{H})\\fad(0,300)", id.Handle);
                // Whoosh fades in over 0.3 s and out from 0.32 s for 0.5 s, so it is silent after
                // about 0.82 s of any clip.
                return new StockRecipe(Solid(W, H, 3.0, "0E0D0C"), c.ToString(), Whoosh(3.0));
            }),

        new("Aftellen", StockKind.Intro,
            "3, 2, 1 in een gouden cirkel, met een tik op elke tel, en dan je naam.", 3.4,
            (W, H, id) =>
            {
                // Stoer look, upper-cased, with a gold accent.
                var s = Look(W, H, CaptionLook.Stoer, "#F2C14E", true);
                var c = MotionAss.Begin(s, 1.6);
                // The disc glyph size is 55% of the shorter side: 594 px at 1080.
                double size = Math.Min(W, H) * 0.55;
                for (int t = 0; t < 3; t++)
                {
                    // Each count gets 0.6 s: "3" shows from 0 to 0.6, "2" from 0.6 to 1.2 and "1"
                    // from 1.2 to 1.8.
                    double a = t * 0.6, b = a + 0.6;
                    // The outer gold disc on layer 1 pops from 80% to 100% in 150 ms at each
                    // count.
                    MotionAss.Line(c, a, b, "Vorm", $"\\an5\\pos({W / 2},{H / 2})\\fs{F(size)}" +
                        $"\\c&H004EC1F2&\\alpha&H40&\\fscx80\\fscy80\\t(0,150,\\fscx100\\fscy100)", "●", Layer: 1);
                    // A dark disc at 86% size on layer 2 covers the middle, leaving a gold ring.
                    MotionAss.Line(c, a, b, "Vorm", $"\\an5\\pos({W / 2},{H / 2})\\fs{F(size * 0.86)}" +
                        $"\\c&H00191412&", "●", Layer: 2);
                    MotionAss.Text(c, s, (3 - t).ToString(), a, b, TextAnimation.Stuiteren);
                }
                // The name starts at 1.85 s, just after the last count ends at 1.8 s.
                MotionAss.Text(c, s, id.Channel, 1.85, 3.4, TextAnimation.Inzoomen);
                // One kick every 0.6 s, cut off after three by lt(t,1.8), so each kick lands on a
                // number. Each kick's pitch falls from 145 Hz (55+90) towards 55 Hz.
                return new StockRecipe(Grad(W, H, 3.4, "141210", "2A2825", "1C1B19", 0.01, "radial"),
                    c.ToString(), Kicks(3.4, 0.6, 3));
            }),

        new("Glitch", StockKind.Intro,
            "Je naam hapert in rood en blauw en staat dan stil, met een neongloed.", 2.8,
            (W, H, id) =>
            {
                // The neon Gloed look with a light-blue accent, upper-cased.
                var s = Look(W, H, CaptionLook.Gloed, "#5CC8FF", true);
                var c = MotionAss.Begin(s, 1.0);
                // A fixed seed makes the jitter pattern the same on every render.
                var rnd = new Random(3);
                double y = H * 0.5;
                // Steps of 0.1 s until about 1.3 s, each step drawing a new pair of offset copies.
                for (double t = 0; t < 1.3; t += 0.1)
                {
                    // Horizontal jitter is up to ±3% of the width and vertical jitter up to ±1% of
                    // the height.
                    double dx = (rnd.NextDouble() - 0.5) * W * 0.06, dy = (rnd.NextDouble() - 0.5) * H * 0.02;
                    // ASS colours are &HAABBGGRR, so &H003030FF& is red; this copy sits 10 px left
                    // of centre plus dx.
                    MotionAss.Line(c, t, t + 0.1, "Tekst", $"\\an5\\pos({F(W / 2.0 + dx - 10)},{F(y + dy)})" +
                        $"\\c&H003030FF&\\3c&H003030FF&\\alpha&H40&", id.Channel.ToUpperInvariant(), Layer: 3);
                    // &H00FFFF30& is cyan; this copy takes the opposite offset (-dx, -dy, +10 px),
                    // so the two colours split apart.
                    MotionAss.Line(c, t, t + 0.1, "Tekst", $"\\an5\\pos({F(W / 2.0 - dx + 10)},{F(y - dy)})" +
                        $"\\c&H00FFFF30&\\3c&H00FFFF30&\\alpha&H40&", id.Channel.ToUpperInvariant(), Layer: 4);
                    // About half of the steps also flash a white horizontal bar for 0.05 s at a
                    // random height, 1–4% of the frame tall.
                    if (rnd.NextDouble() < 0.5)
                        MotionAss.Drawing(c, t, t + 0.05, $"\\an7\\pos(0,{F(rnd.NextDouble() * H)})" +
                            $"\\c&H00FFFFFF&\\alpha&HA0&", MotionAss.Rect(W, H * 0.01 + rnd.NextDouble() * H * 0.03), Layer: 6);
                }
                // The steady name arrives at 1.3 s, when the jitter stops.
                MotionAss.Text(c, s, id.Channel, 1.3, 2.8, TextAnimation.Stuiteren);
                MotionAss.Text(c, s, id.Handle, 1.6, 2.8, TextAnimation.Opkomen, variant: "Klein",
                    y: y + Math.Min(W, H) * 0.12);
                // Per-frame noise (allf=t) on the dark solid adds grain that moves.
                return new StockRecipe(Solid(W, H, 2.8, "0A0F18") + ",noise=alls=18:allf=t",
                    c.ToString(), Whoosh(2.8));
            }),

        new("Woord voor vandaag", StockKind.Intro,
            "Op oud papier typt zich \"Woord voor vandaag\", met het geluid van een typemachine.", 3.2,
            (W, H, id) =>
            {
                // Typemachine look with a brown accent; the ink colour below overrides the text
                // colour.
                var s = Look(W, H, CaptionLook.Typemachine, "#8A5A2B");
                var c = MotionAss.Begin(s, 0.95);
                // Op licht papier is donkere inkt nodig; gele of oranje tekst valt weg.
                string ink = "\\c&H00203040&\\3c&H00D8E6F0&\\bord0\\shad0";
                string title = "Woord voor vandaag";
                // Elke letter begint onzichtbaar en wordt met \alpha zichtbaar als hij aan de beurt is.
                var opener = new StringBuilder($"\\an5\\pos({W / 2},{F(H * 0.47)}){ink}\\fad(0,250)");
                // The text argument is empty because the letters travel inside the tag string
                // built by TypedTags; they type out from 0.2 s over 1.1 s.
                MotionAss.Line(c, 0.2, 3.2, "Tekst", opener + TypedTags(title, 1.1), "");
                // The handle fades in at 1.5 s, after typing ends at about 1.3 s.
                MotionAss.Line(c, 1.5, 3.2, "Klein", $"\\an5\\pos({W / 2},{F(H * 0.47 + Math.Min(W, H) * 0.10)})" +
                    $"\\c&H00305A8A&\\bord0\\shad0\\fad(300,250)", id.Handle);
                // Clicks stop at 1.35 s, just after the last letter; each click is a 6 ms burst
                // every 75 ms. Paper is the same colour as the Papier background, with a stronger
                // vignette and more noise.
                return new StockRecipe(Solid(W, H, 3.2, "EFE6D6") + ",noise=alls=9:allf=t,vignette=PI/4",
                    c.ToString(), Typing(3.2, 1.35));
            }),

        new("Volg voor meer", StockKind.Afsluiter,
            "\"Volg voor meer\" met je account, een stuiterende pijl en een volg-knop.", 3.2,
            (W, H, id) =>
            {
                // Krachtig look with a yellow accent, upper-cased.
                var s = Look(W, H, CaptionLook.Krachtig, "#FFD54A", true);
                var c = MotionAss.Begin(s, 0.85);
                // The block is set above centre, at 40% of the height, to leave room for the
                // button and arrow below.
                double y = H * 0.40;
                MotionAss.Text(c, s, "Volg voor meer", 0.1, 3.2, TextAnimation.PerWoord, y: y);
                MotionAss.Text(c, s, id.Handle, 0.7, 3.2, TextAnimation.Stuiteren, variant: "Klein",
                    y: y + Math.Min(W, H) * 0.13);
                // On a 1080 shorter side, the button centre is 345.6 px below y and the button is
                // 453.6 x 118.8 px.
                double by = y + Math.Min(W, H) * 0.32, bw = Math.Min(W, H) * 0.42, bh = Math.Min(W, H) * 0.11;
                // Pill pops from 20% to 100% scale in 180 ms.
                Pill(c, 1.2, 3.2, W / 2.0, by, bw, bh, "&H00393FE5&");
                // The label uses the same 180 ms pop and layer 7, above the pill's layer 4, so the
                // text grows with the button.
                MotionAss.Line(c, 1.2, 3.2, "Klein", $"\\an5\\pos({F(W / 2.0)},{F(by)})\\bord0\\shad0" +
                    $"\\fscx20\\fscy20\\t(0,180,\\fscx100\\fscy100)", "VOLGEN", Layer: 7);
                // The arrow sits 1.2 button heights below the button centre.
                double arrowY = by + bh * 1.2;
                // The icon glyph drops 0.4 button heights in 350 ms from 1.5 s.
                MotionAss.Line(c, 1.5, 3.2, "Icoon", $"\\an5\\move({F(W / 2.0)},{F(arrowY)},{F(W / 2.0)},{F(arrowY + bh * 0.4)}" +
                    $",0,350)\\fad(200,200)", "\uE74B", Layer: 6);
                // Default linear gradient; Pling stays silent until 0.35 s because of gte(t,0.35).
                return new StockRecipe(Grad(W, H, 3.2, "1C1B19", "3A2414", "2A2825", 0.012), c.ToString(), Pling(3.2));
            }),

        new("Abonneren", StockKind.Afsluiter,
            "Een rode Abonneren-knop die wordt aangeklikt, met een rinkelend belletje.", 3.4,
            (W, H, id) =>
            {
                // Krachtig look, upper-cased, with a white accent.
                var s = Look(W, H, CaptionLook.Krachtig, "#FFFFFF", true);
                var c = MotionAss.Begin(s, 0.75);
                // The button is 62% of the shorter side wide and 13% tall.
                double y = H * 0.5, w = Math.Min(W, H) * 0.62, h = Math.Min(W, H) * 0.13;
                // The channel name sits above the button by 20% of the shorter side.
                MotionAss.Text(c, s, id.Channel, 0.1, 3.4, TextAnimation.Opkomen, y: y - Math.Min(W, H) * 0.20);
                // The red button with ABONNEREN shows until 1.75 s; at that moment the grey
                // GEABONNEERD button replaces it in the same place.
                Pill(c, 0.3, 1.75, W / 2.0, y, w, h, "&H003539E5&");
                MotionAss.Line(c, 0.3, 1.75, "Klein", $"\\an5\\pos({F(W / 2.0)},{F(y)})\\bord0\\shad0\\fs{F(h * 0.42)}", "ABONNEREN", Layer: 6);
                Pill(c, 1.75, 3.4, W / 2.0, y, w, h, "&H00606060&");
                MotionAss.Line(c, 1.75, 3.4, "Klein", $"\\an5\\pos({F(W / 2.0)},{F(y)})\\bord0\\shad0\\fs{F(h * 0.42)}", "GEABONNEERD", Layer: 6);
                // De aanwijzer komt van rechtsonder en klikt met een korte krimp.
                MotionAss.Line(c, 0.8, 2.3, "Icoon", $"\\an7\\move({F(W * 0.9)},{F(H * 0.85)},{F(W / 2.0 + w * 0.2)},{F(y + h * 0.1)},0,800)" +
                    $"\\fs{F(h * 0.7)}\\t(900,1000,\\fscx80\\fscy80)\\t(1000,1100,\\fscx100\\fscy100)\\fad(150,200)", "\uE7C9", Layer: 7);
                // Het belletje schudt zes keer heen en weer.
                var bell = new StringBuilder();
                // t runs 0, 200 … 1000: six swings of +18° then -18°, 200 ms each, 1.2 s in total,
                // from 1.9 s until 3.1 s.
                for (int t = 0; t < 1200; t += 200)
                    bell.Append($"\\t({t},{t + 100},\\frz18)\\t({t + 100},{t + 200},\\frz-18)");
                // The bell sits 0.62 button widths right of centre, just outside the button's
                // right edge at 0.5.
                MotionAss.Line(c, 1.9, 3.4, "Icoon", $"\\an5\\pos({F(W / 2.0 + w * 0.62)},{F(y)})\\fs{F(h * 0.8)}" +
                    bell + "\\fad(150,200)", "\uEA8F", Layer: 6);
                return new StockRecipe(Grad(W, H, 3.4, "141210", "222222", "1C1B19", 0.01), c.ToString(), Pling(3.4));
            }),

        new("Amen", StockKind.Afsluiter,
            "\"Amen\" in sierlijke letters, met warme lichtvlekken en stofjes.", 3.0,
            (W, H, id) =>
            {
                // Sierlijk look with a gold accent.
                var s = Look(W, H, CaptionLook.Sierlijk, "#E6C27A");
                var c = MotionAss.Begin(s, 1.5);
                MotionAss.Bokeh(c, W, H, 3.0, ["#E6A85C", "#F2C14E", "#C26A2A"], count: 14, seed: 5, radiusMin: 0.10, radiusMax: 0.3, 112, 176);
                MotionAss.Dust(c, W, H, 3.0, 9, 1.2, "&H00E8F4FF&");
                // The only text is "Amen"; the bokeh and dust layers around it are background.
                MotionAss.Text(c, s, "Amen", 0.2, 3.0, TextAnimation.Oplichten);
                return new StockRecipe(Grad(W, H, 3.0, "140C0A", "2A1A12", "3A2418", 0.008, "radial"),
                    c.ToString(), Pling(3.0));
            }),

        new("Website", StockKind.Afsluiter,
            "\"Meer op\" en je website, die zich uittypt met een streep eronder.", 3.0,
            (W, H, id) =>
            {
                // Rustig look, with the accent repeated as the underline colour.
                var s = Look(W, H, CaptionLook.Rustig, "#D9A46A");
                var c = MotionAss.Begin(s, 0.95);
                double y = H * 0.5;
                // "Meer op" sits above the website by 10% of the shorter side.
                MotionAss.Line(c, 0.1, 3.0, "Klein", $"\\an5\\pos({W / 2},{F(y - Math.Min(W, H) * 0.10)})\\fad(300,250)", "Meer op");
                MotionAss.Text(c, s, id.Website, 0.4, 3.0, TextAnimation.Typen, y: y);
                // The underline is 55% of the width and centred.
                double len = W * 0.55;
                // It grows from its left end from 1.2 s over 500 ms. SubtitleWriter.AssColor turns
                // the accent hex into an ASS colour, so the line matches the style's accent.
                MotionAss.Drawing(c, 1.2, 3.0, $"\\an7\\pos({F((W - len) / 2)},{F(y + Math.Min(W, H) * 0.06)})" +
                    $"\\c{SubtitleWriter.AssColor("#D9A46A", "00")}\\fscx0\\t(0,500,\\fscx100)\\fad(0,250)", MotionAss.Rect(len, 6), Layer: 2);
                return new StockRecipe(Grad(W, H, 3.0, "1C1B19", "2A2825", "3A2414", 0.01), c.ToString(), Pling(3.0));
            }),

        new("Gods zegen", StockKind.Afsluiter,
            "\"Gods zegen\" tegen een zachte hemel, met \"tot de volgende keer\".", 3.2,
            (W, H, id) =>
            {
                // Sierlijk look with a gold accent.
                var s = Look(W, H, CaptionLook.Sierlijk, "#F2C14E", false);
                var c = MotionAss.Begin(s, 1.2);
                MotionAss.Bokeh(c, W, H, 3.2, new[] { "#FFFFFF" }, count: 16, seed: 11, radiusMin: 0.25, radiusMax: 0.5, 144, 200);
                MotionAss.Text(c, s, "Gods zegen", 0.2, 3.2, TextAnimation.Inzoomen);
                // The subline appears at 0.9 s, 13% of the shorter side below centre.
                MotionAss.Line(c, 0.9, 3.2, "Klein", $"\\an5\\pos({W / 2},{F(H * 0.5 + Math.Min(W, H) * 0.13)})\\fad(300,250)", "tot de volgende keer");
                // The same sky gradient colours as Wolken, but a little slower.
                return new StockRecipe(Grad(W, H, 3.2, "5B8FD1", "A8C8EE", "E8F0FA", 0.006),
                    c.ToString(), Pling(3.2));
            }),

        // De kaarten die het stuk verder mee tussendoor kan zetten.
        Card("Maar dan…", "Spanning: \"Maar dan…\" typt zich uit.",
            TextAnimation.Typen, CaptionLook.Typemachine, "1C1B19", "3A2414"),
        Card("Wat zegt de Bijbel?", "Een vraag die woord voor woord verschijnt.",
            TextAnimation.PerWoord, CaptionLook.Rustig, "26352A", "1C1B19"),
        Card("Let op!", "Kort en krachtig, met een stuiterende tekst.",
            TextAnimation.Stuiteren, CaptionLook.Stoer, "6E1F14", "2A1A14"),
        Card("Even stil…", "Een rustpunt: kleine letters die opkomen.",
            TextAnimation.Opkomen, CaptionLook.Minimaal, "1F2A44", "141210"),
        Card("Deel 2", "Voor een vervolg of een nieuw hoofdstuk.",
            TextAnimation.Inzoomen, CaptionLook.Krachtig, "3E2A55", "1C1B19"),
        Card("Hoe zit dat?", "Een vraag met een neongloed.",
            TextAnimation.Stuiteren, CaptionLook.Gloed, "101A2A", "1C1430"),

        // De achtergronden.
        // Een zon, met zijn schijn en stofjes.
        new("Zonsopkomst", StockKind.Achtergrond,
            "Een zon die opkomt in een warme lucht.", 6.0,
            (W, H, id) =>
            {
                // Backgrounds call Begin without a second argument, and each one runs 6 s with
                // Quiet audio of the same length.
                var s = Look(W, H, CaptionLook.Rustig, "#E6C27A");
                var c = MotionAss.Begin(s);
                double size = Math.Min(W, H) * 0.55;
                // \move without times spans the whole line, so the blurred glow rises from 82% to
                // 60% of the height over 6 s.
                MotionAss.Line(c, 0, 6.0, "Vorm", $"\\an5\\move({W / 2},{F(H * 0.82)},{W / 2},{F(H * 0.60)})" +
                    $"\\fs{F(size)}\\blur{F(size / 5)}\\c&H0080D8FF&\\alpha&H30&", "●", Layer: 1);
                // The core disc is 45% of the glow's size and much less blurred, moving on the
                // same path.
                MotionAss.Line(c, 0, 6.0, "Vorm", $"\\an5\\move({W / 2},{F(H * 0.82)},{W / 2},{F(H * 0.60)})" +
                    $"\\fs{F(size * 0.45)}\\blur{F(size / 30)}\\c&H00B0F0FF&", "●", Layer: 2);
                MotionAss.Dust(c, W, H, 6.0, 21, 0.6, "&H00E8F4FF&");
                // Speed 0.0005 reaches ffmpeg as written only because Grad does not round it.
                return new StockRecipe(Grad(W, H, 6.0, "2A1B4A", "E8743B", "F6C36A", 0.0005),
                    c.ToString(), Quiet(6.0));
            }),

        new("Sterrenhemel", StockKind.Achtergrond,
            "Een donkerblauwe nacht vol twinkelende sterren.", 6.0,
            (W, H, id) =>
            {
                var s = Look(W, H, CaptionLook.Rustig, "#E6C27A");
                var c = MotionAss.Begin(s);
                MotionAss.Stars(c, W, H, 6.0, 150, 4);
                // A dark-blue gradient behind the stars, moving slowly at speed 0.004.
                return new StockRecipe(Grad(W, H, 6.0, "070B1E", "16224A", "0B1028", 0.004),
                    c.ToString(), Quiet(6.0));
            }),

        new("Lichtvlekken", StockKind.Achtergrond,
            "Warme, wazige lichtjes die langzaam bewegen (bokeh).", 6.0,
            (W, H, id) =>
            {
                var s = Look(W, H, CaptionLook.Rustig, "#E6C27A");
                var c = MotionAss.Begin(s);
                // Four warm colours, with seed 6 fixing the layout.
                MotionAss.Bokeh(c, W, H, 6.0, ["#E6A85C", "#F2C14E", "#C26A2A", "#F28C8C"], count: 26, seed: 6, radiusMin: 0.12, radiusMax: 0.35, 80, 160);
                return new StockRecipe(Grad(W, H, 6.0, "140C0A", "2A1A12", "3A2418", 0.008, "radial"),
                    c.ToString(), Quiet(6.0));
            }),

        new("Wolken", StockKind.Achtergrond,
            "Zachte witte wolken in een blauwe lucht.", 6.0,
            (W, H, id) =>
            {
                var s = Look(W, H, CaptionLook.Rustig, "#E6C27A");
                var c = MotionAss.Begin(s);
                // The bokeh only draws the white cloud shapes; the blue sky comes from the
                // gradient below.
                MotionAss.Bokeh(c, W, H, 6.0, ["#FFFFFF", "#F2F6FC"], count: 22, seed: 8, radiusMin: 0.30, radiusMax: 0.6, 136, 192);
                return new StockRecipe(Grad(W, H, 6.0, "5B8FD1", "A8C8EE", "E8F0FA", 0.005),
                    c.ToString(), Quiet(6.0));
            }),

        new("Licht in het donker", StockKind.Achtergrond,
            "Een bundel licht van boven in een donkere ruimte, met stofjes.", 6.0,
            (W, H, id) =>
            {
                var s = Look(W, H, CaptionLook.Rustig, "#E6C27A");
                var c = MotionAss.Begin(s);
                // A trapezoid beam: 45–62% of the width at the top, widening to 25–90% at the
                // bottom.
                string beam = $"m {F(W * 0.45)} 0 l {F(W * 0.62)} 0 l {F(W * 0.9)} {F(H)} l {F(W * 0.25)} {F(H)}";
                // Alpha goes from B0 to C0 in the first 3 s and then to A8 by 6 s, so the beam
                // dims and then brightens.
                MotionAss.Drawing(c, 0, 6.0, $"\\an7\\pos(0,0)\\c&H0090D0F0&\\alpha&HB0&\\blur{F(W / 12.0)}" +
                    $"\\t(0,3000,\\alpha&HC0&)\\t(3000,6000,\\alpha&HA8&)", beam, 1);
                MotionAss.Dust(c, W, H, 6.0, 12, 1.6, "&H00E8F4FF&");
                return new StockRecipe(Grad(W, H, 6.0, "0E0B09", "1C1612", "120E0B", 0.004), c.ToString(), Quiet(6.0));
            }),

        new("Kruis in het licht", StockKind.Achtergrond,
            "Een donker kruis tegen een gouden gloed.", 6.0,
            (W, H, id) =>
            {
                var s = Look(W, H, CaptionLook.Rustig, "#E6C27A");
                var c = MotionAss.Begin(s);
                // All cross sizes scale with the shorter side.
                double m = Math.Min(W, H);
                // The gold halo behind the cross grows to 115% over the full 6 s.
                MotionAss.Line(c, 0, 6.0, "Vorm", $"\\an5\\pos({W / 2},{F(H * 0.45)})\\fs{F(m * 0.9)}" +
                    $"\\blur{F(m / 6)}\\c&H0060C0F0&\\alpha&H50&\\t(0,6000,\\fscx115\\fscy115)", "●", Layer: 1);
                Rays(c, W, H, 6.0, 10, "&H0070C8F0&", cy: H * 0.45);
                // With m = 1080, the bar is 75.6 x 669.6 px and the arm is 388.8 px wide, with the
                // same thickness as the bar.
                double barW = m * 0.07, barH = m * 0.62, armW = m * 0.36;
                // The bar top sits 35% of its height above H*0.45, and the arm top 17% above, so
                // the arm crosses in the upper part of the bar near the ray centre.
                MotionAss.Drawing(c, 0, 6.0, $"\\an7\\pos({F(W / 2.0 - barW / 2)},{F(H * 0.45 - barH * 0.35)})" +
                    $"\\c&H00100C0A&", MotionAss.Rect(barW, barH), Layer: 3);
                MotionAss.Drawing(c, 0, 6.0, $"\\an7\\pos({F(W / 2.0 - armW / 2)},{F(H * 0.45 - barH * 0.17)})" +
                    $"\\c&H00100C0A&", MotionAss.Rect(armW, barW), Layer: 3);
                return new StockRecipe(Grad(W, H, 6.0, "1A120C", "3A2414", "120E0B", 0.004, "radial"),
                    c.ToString(), Quiet(6.0));
            }),

        new("Golven", StockKind.Achtergrond,
            "Rustig golvende kleuren in blauw en groen.", 6.0,
            (W, H, id) =>
            {
                var s = Look(W, H, CaptionLook.Rustig, "#E6C27A");
                var c = MotionAss.Begin(s);
                MotionAss.Bokeh(c, W, H, 6.0, ["#7FD4FF", "#AFC8E8", "#5CC8FF"], count: 12, seed: 9, radiusMin: 0.20, radiusMax: 0.45, 168, 208);
                // The only entry passing a fourth colour, so Grad emits c3 and nb_colors=4; its
                // speed of 0.03 is also the fastest.
                return new StockRecipe(Grad(W, H, 6.0, "0E3B4A", "2E8C9A", "2E5E8C", 0.03,
                    "radial", "123047"), c.ToString(), Quiet(6.0));
            }),

        new("Vuur", StockKind.Achtergrond,
            "Gloeiend oranje en rood met opstijgende vonken (Pinksteren).", 6.0,
            (W, H, id) =>
            {
                var s = Look(W, H, CaptionLook.Rustig, "#E6C27A");
                var c = MotionAss.Begin(s);
                // &H0040A0FF& is orange in ASS BGR order, used for the sparks.
                MotionAss.Dust(c, W, H, 6.0, 13, 2.2, "&H0040A0FF&");
                return new StockRecipe(Grad(W, H, 6.0, "2A0A04", "C2410C", "FF8A3D", 0.025,
                    "radial"), c.ToString(), Quiet(6.0));
            }),

        new("Papier", StockKind.Achtergrond,
            "Oud, warm papier: rustig voor tekst.", 6.0,
            (W, H, id) =>
            {
                var s = Look(W, H, CaptionLook.Rustig, "#E6C27A");
                var c = MotionAss.Begin(s);
                // The ASS script holds only what Begin writes; the picture is the paper colour
                // with light noise and a gentler vignette than the PI/4 used behind Woord voor
                // vandaag.
                return new StockRecipe(Solid(W, H, 6.0, "EFE6D6") + ",noise=alls=6:allf=t,vignette=PI/7",
                    c.ToString(), Quiet(6.0));
            }),
    ];
}
