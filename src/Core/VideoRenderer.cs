using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace BeeldKist.Core;

/// <summary>Assembles the render: speaker frame, media, inserts, subtitles,
/// effects, intro/outro/end card, and one fast ffmpeg pass.</summary>
public static class VideoRenderer
{
    public const int Fps = 30;
    private const double ZoomIn = 1.12;

    /// <summary>Welke H.264-encoder werkt. AMD op voorkeur: veel sneller.</summary>
    private static string? encoder;

    /// <summary>Elk geluidsspoor naar één vast formaat, zodat de plakken
    /// samengevoegd kunnen worden. Het formaat is wat de eindkaart ook gebruikt.</summary>
    private const string AudioFormat =
        "aresample=48000,aformat=sample_fmts=fltp:channel_layouts=stereo";
    public static readonly TimeSpan EndCardLength = TimeSpan.FromSeconds(2.5);

    /// <summary>Eén filtergraaf die naar ffmpeg gaat via een bestand.</summary>
    private sealed class Graph
    {
        private int next;

        /// <summary>Voegt een invoerbestand toe en geeft het nummer terug.</summary>
        public int AddInput(params string[] args)
        {
            Inputs.AddRange(args);
            // The returned index is the ffmpeg input number used in labels such as "[2:v]", and it
            // counts calls, not arguments. Every call must therefore add exactly one "-i".
            return next++;
        }

        public List<string> Inputs { get; } = [];
        public StringBuilder F { get; } = new();
    }

    /// <summary>Kiest de encoder één keer, niet per onderdeel.</summary>
    public static async Task<string> PickEncoderAsync(CancellationToken ct)
    {
        // The result is cached for the whole process, so the hardware probe runs at most once
        // unless a later render falls back.
        if (encoder is not null) return encoder;
        try
        {
            // Encoding a short black test clip to the null muxer shows whether h264_amf works on
            // this machine; any failure falls back to libx264.
            await Tools.RunAsync(Tools.Ffmpeg,
            [
                "-hide_banner", "-nostdin", "-f", "lavfi",
                "-i", "color=black:s=256x256:d=0.2", "-c:v", "h264_amf", "-f", "null", "-",
            ], ct);
            encoder = "h264_amf";
        }
        catch (ToolException)
        {
            encoder = "libx264";
        }

        return encoder;
    }

    /// <summary>De totale looptijd van de film, zoals hij wordt gemaakt: intro en
    /// onderdelen overlappen bij een overgang.</summary>
    public static async Task<TimeSpan> TotalDurationAsync(
        VideoStyle style, CutPlan plan, CancellationToken ct)
    {
        // The main part plays at the style's speed, as AssembleAsync gets it.
        var total = plan.OutputDuration / Math.Clamp(style.Speed, 0.5, 2);
        var parts = 1;
        if (Exists(style.IntroFile))
        {
            total += (await MediaProbe.ProbeAsync(style.IntroFile, ct)).Duration;
            parts++;
        }

        if (style.EndCard)
        {
            total += EndCardLength;
            parts++;
        }

        if (Exists(style.OutroFile))
        {
            total += (await MediaProbe.ProbeAsync(style.OutroFile, ct)).Duration;
            parts++;
        }

        // Elke overgang kost een halve seconde; de opnamen vallen over elkaar heen.
        return total - PartOverlap(style) * (parts - 1);
    }

    /// <summary>Hoe lang de intro is minus de overgang, zodat het zoeklabel klopt.</summary>
    public static async Task<TimeSpan> IntroDurationAsync(
        VideoStyle style, CancellationToken ct)
        => Exists(style.IntroFile)
            ? (await MediaProbe.ProbeAsync(style.IntroFile, ct)).Duration - PartOverlap(style)
            : TimeSpan.Zero;

    /// <summary>Hoe lang de overgang duurt; intro en hoofddeel lopen over elkaar heen.</summary>
    public static TimeSpan PartOverlap(VideoStyle style)
        => style.PartTransition == Transition.Knip
            ? TimeSpan.Zero
            : TimeSpan.FromSeconds(0.5);

    /// <summary>Renders the finished video to <see cref="RenderJob.Output"/>.</summary>
    public static async Task<string> RenderAsync(
        RenderJob job, Action<double>? onProgress, CancellationToken ct)
    {
        // Een eigen kopie van de lettertypen in de werkmap.
        CopyFonts(Path.Combine(job.WorkDir, "fonts"));
        await File.WriteAllTextAsync(Path.Combine(job.WorkDir, "ondertitels.ass"),
            SubtitleWriter.ToAss(job.Words, job.Plan, job.Style, job.Title,
                job.Verses, !job.Info.HasVideo), ct);
        if (job.Style.EndCard)
        {
            await File.WriteAllTextAsync(Path.Combine(job.WorkDir, "eindkaart.ass"),
                SubtitleWriter.EndCardAss(
                    job.Style, EndCardLength, Exists(job.Style.LogoFile)), ct);
        }

        // Dust particles run over the main part after speed change, so their length is divided by
        // the clamped speed. For example, 60 s at speed 1.5 gives 40 s.
        await WriteDustAsync(job.Style, job.Plan.OutputDuration / Math.Clamp(job.Style.Speed, 0.5, 2),
            job.WorkDir, ct);

        var (inputs, filter, total) = await BuildAsync(job, ct);
        var filterFile = Path.Combine(job.WorkDir, "filter.txt");
        await File.WriteAllTextAsync(filterFile, filter, ct);

        var enc = await PickEncoderAsync(ct);
        try
        {
            await RunAsync(inputs, filterFile, job.Output, enc, total, job.WorkDir, onProgress, ct);
        }
        catch (ToolException) when (enc != "libx264")
        {
            // Build has no hardware encoder: fall back, and remember.
            enc = encoder = "libx264";
            await RunAsync(inputs, filterFile, job.Output, enc, total, job.WorkDir, onProgress, ct);
        }

        return enc;
    }

    /// <summary>ffmpeg met watchdog en voortgang.</summary>
    private static async Task RunAsync(
        List<string> inputs, string filterFile, string output, string enc,
        TimeSpan duration, string workDir, Action<double>? onProgress,
        CancellationToken ct)
    {
        var args = new List<string> { "-y", "-hide_banner", "-nostdin" };
        args.AddRange(inputs);
        args.AddRange(["-/filter_complex", filterFile,
            "-map", "[v]", "-map", "[a]"]);
        args.AddRange(enc == "h264_amf"
            ? ["-c:v", "h264_amf", "-quality", "quality", "-rc", "vbr_peak",
               "-b:v", "10M", "-maxrate", "14M", "-bufsize", "20M"]
            : ["-c:v", "libx264", "-preset", "medium", "-crf", "20"]);
        args.AddRange(["-pix_fmt", "yuv420p", "-r", $"{Fps}",
            "-c:a", "aac", "-b:a", "192k", "-t", Sec(duration),
            "-movflags", "+faststart", "-progress", "pipe:1", "-nostats", output]);

        // Komt er anderhalve minuut geen regel meer van ffmpeg, dan loopt hij
        // vast en wordt hij afgebroken.
        using var stall = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var quiet = Stopwatch.StartNew();
        // The timer checks every 5 s; each stdout line from ffmpeg restarts the stopwatch, so only
        // 90 s without any line cancels the linked token.
        var watchdog = new Timer(_ =>
        {
            if (quiet.Elapsed > TimeSpan.FromSeconds(90)) stall.Cancel();
        }, null, 5000, 5000);
        try
        {
            await Tools.RunAsync(Tools.Ffmpeg, args, stall.Token, workDir, line =>
            {
                quiet.Restart();
                if (onProgress is null || !line.StartsWith("out_time_us=")) return;
                // out_time_us is in microseconds; the fraction is clamped to 0..1 because ffmpeg
                // can report past -t or a negative value at the start.
                if (long.TryParse(line.AsSpan(12), out var us) && duration.TotalSeconds > 0)
                    onProgress(Math.Clamp(us / 1e6 / duration.TotalSeconds, 0, 1));
            });
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new ToolException(
                "Het maken van de video liep vast. Staat er misschien een kapot bestand in de video?",
                "Anderhalve minuut geen voortgang.");
        }
        finally
        {
            watchdog.Dispose();
        }
    }

    /// <summary>Bouwt het hoofddeel; <see cref="AssembleAsync"/> plakt intro,
    /// eindkaart en outro eraan.</summary>
    private static async Task<(
        List<string> Inputs, string Filter, TimeSpan Total)> BuildAsync(
        RenderJob job, CancellationToken ct)
    {
        var style = job.Style;
        var (W, H) = style.Size;
        var speed = Math.Clamp(style.Speed, 0.5, 2);
        // The main part's length after atempo/setpts: e.g. 60 s of kept footage at speed 2 becomes
        // 30 s.
        var main = job.Plan.OutputDuration / speed;
        // The same between() sum selects frames and audio samples, so picture and sound are cut at
        // identical times.
        var keep = string.Join("+", job.Plan.Keep
            .Select(k => $"between(t,{Sec(k.Start)},{Sec(k.End)})"));

        var cropCmds = Path.Combine(job.WorkDir, "crop.cmd");
        await File.WriteAllLinesAsync(cropCmds, CropCommands(job), ct);

        // ---- the main clip ---------------------------------------------

        return await AssembleAsync(style, main, g =>
        {
            var sp = g.AddInput("-i", job.Input);
            var mf = g.F;

        // Voice and video come from the same recording: cut them together.
        var voice = style.VoiceEnhance
            ? "highpass=f=80,afftdn=nr=10:nf=-40,"
              + "acompressor=threshold=-21dB:ratio=3:attack=15:release=250:makeup=2,"
            : "";
        var tempo = speed == 1 ? "" : $",atempo={speed.ToString("0.###", CultureInfo.InvariantCulture)}";

        var a = $"[{sp}:a]";
        if (job.Info.HasVideo)
        {
            // setpts=N/Fps/TB renumbers the selected frames back to back at the fixed rate,
            // closing the gaps the select left. The frame rate is fixed after the crop: ffmpeg 7.1
            // aborts when fps comes before a crop whose size changes (punch-in).
            mf.Append($"[{sp}:v]{Frame(job, $"{sp}:v")},fps={Fps},"
                 + $"select='{keep}',setpts=N/{Fps}/TB"
                 + $"{Grade(style)}[vbase];\n");
        }
        else
        {
            // An audio recording has no picture: make one from its colours and
            // its own sound waveform.
            var len = Sec(job.Plan.OutputDuration);
            var hex = style.CardColor.TrimStart('#');
            mf.Append($"gradients=s={W}x{H}:r={Fps}:d={len}:c0=0x{hex}:"
                 + $"c1=0x{Darker(hex)}:c2=0x{hex}:nb_colors=3:speed=0.004"
                 + $"{Grade(style)}[agbg];\n");
            // The waveform and the words are taken from the SAME copy of the
            // audio, split in two, so they stay in step.
            mf.Append($"[{sp}:a]aselect='{keep}',asetpts=N/SR/TB,{voice}"
                 + "loudnorm=I=-14:TP=-1.5:LRA=11,asplit=2[agwave][agvoice];\n");

            var waveH = H / 5;
            mf.Append($"[agwave]showwaves=s={W * 8 / 10}x{waveH}:mode=cline:draw=full:"
                 + $"rate={Fps}:scale=sqrt:colors=0x{style.HighlightColor.TrimStart('#')}@0.9[agw];\n");
            var waveY = style.Format == OutputFormat.Liggend ? H * 0.42 : H * 0.36;
            // shortest: the wave belongs to the cuts, so it stops with the picture.
            mf.Append($"[agbg][agw]overlay=x=(W-w)/2:y={(int)waveY}-h/2:shortest=1");
            if (Exists(job.Style.LogoFile))
            {
                var l = g.AddInput("-loop", "1", "-i", job.Style.LogoFile);
                mf.Append($"[agwl];\n[{l}:v]format=rgba,scale={(int)(Math.Min(W, H) * 0.22)}:-1[aglogo];\n"
                     + "[agwl][aglogo]overlay=x=(W-w)/2:y="
                     + $"{(int)(H * 0.14)}:shortest=1");
            }

            mf.Append($"[vbase];\n");
            a = "[agvoice]";
            // Cleared so the voice processing is not applied a second time in the audio chain
            // below.
            voice = ""; // already applied above
        }

        // ---- timed inserts (video on top of speaker, image with a slow push)

        var v = "vbase";
        for (var i = 0; i < job.Inserts.Count; i++)
        {
            var ins = job.Inserts[i];
            if (!Exists(ins.File)) continue;

            var start = job.Plan.ToOutputClamped(ins.Range.Start);
            var end = job.Plan.ToOutputClamped(ins.Range.End);
            // Inserts shorter than 0.8 s are stretched to 1.5 s from their start, so very short
            // ranges still show.
            if (end - start < TimeSpan.FromSeconds(0.8))
                end = start + TimeSpan.FromSeconds(1.5);
            var from = Sec(start);
            var to = Sec(end);
            var span = Sec(end - start);

            var in2 = IsImage(ins.File)
                ? g.AddInput("-loop", "1", "-framerate", $"{Fps}", "-i", ins.File)
                : g.AddInput("-stream_loop", "-1", "-i", ins.File);

            // Een beeld schuift langzaam opzij over de duur van het inlassel.
            var pan = IsImage(ins.File)
                ? $"scale={W * 11 / 10}:{H * 11 / 10}:force_original_aspect_ratio=increase,"
                + $"crop={W}:{H}:x='(iw-{W})*min(1,max(0,(t-{from})/{span}))':y='(ih-{H})/2'"
                : $"scale={W}:{H}:force_original_aspect_ratio=increase,crop={W}:{H}";
            // The insert's timestamps are shifted to start at its output time, so the overlay
            // lines up with the between() window and the pan starts from 0 there.
            mf.Append($"[{in2}:v]fps={Fps},setpts=PTS-STARTPTS+{from}/TB,{pan},"
                 + $"setsar=1,format=yuv420p{Grade(style)}[ins{i}];\n");
            mf.Append($"[{v}][ins{i}]overlay=enable='between(t,{from},{to})':"
                 + $"eof_action=pass:shortest=1[vins{i}];\n");
            v = $"vins{i}";
        }

        // Effecten op het beeld, vóór de ondertitels.
        var fx = Effects(job);
        if (fx.Length > 0)
        {
            mf.Append($"[{v}]{fx}[vfx];\n");
            v = "vfx";
        }

        // Subtitles are burned in before the speed change, so their times follow the plan's output
        // clock; setpts then speeds the picture to match atempo.
        mf.Append($"[{v}]subtitles=ondertitels.ass:fontsdir=fonts"
             + $"{(speed == 1 ? "" : $",setpts=PTS/{speed.ToString("0.###", CultureInfo.InvariantCulture)}")}"
             + $"[vsub];\n");
        mf.Append(job.Info.HasVideo
            ? $"{a}aselect='{keep}',asetpts=N/SR/TB,{voice}loudnorm=I=-14:TP=-1.5:LRA=11{tempo},"
              + $"{AudioFormat}[amain];\n"
            : $"{a}anull{tempo},{AudioFormat}[amain];\n");
            return "vsub";
        }, ct);
    }

    /// <summary>Een donkerder tint van de kaartkleur, voor de achtergrond van
    /// een opname zonder beeld.</summary>
    private static string Darker(string hex)
    {
        var n = Convert.ToInt32(hex, 16);
        var r = ((n >> 16) & 0xFF) * 55 / 100;
        var g = ((n >> 8) & 0xFF) * 55 / 100;
        var b = (n & 0xFF) * 55 / 100;
        return $"{r:X2}{g:X2}{b:X2}";
    }

    /// <summary>De kleurfilter (warm, koel, zwart-wit, film) voor één plak.</summary>
    private static string Grade(VideoStyle style)
    {
        var g = style.Filter switch
        {
            ColorFilter.Warm => "colorbalance=rs=0.06:gs=0.01:bs=-0.06:rm=0.04:bm=-0.04,eq=saturation=1.08",
            ColorFilter.Koel => "colorbalance=rs=-0.05:bs=0.06:rm=-0.03:bm=0.04,eq=saturation=0.95",
            ColorFilter.ZwartWit => "hue=s=0,eq=contrast=1.12,noise=alls=7:allf=t",
            ColorFilter.Film => "eq=contrast=1.06:saturation=0.85,colorbalance=rs=0.03:bs=-0.03:rh=0.02,noise=alls=5:allf=t",
            ColorFilter.Helder => "eq=brightness=0.03:contrast=1.08:saturation=1.15",
            _ => "",
        };
        if (style.Vignette) g += (g.Length > 0 ? "," : "") + "vignette=PI/5";
        return g.Length > 0 ? "," + g : "";
    }

    /// <summary>Intro, doel en outro als één tijdlijn. De opnamen overlappen bij
    /// een overgang, zodat ze ergens kunnen opgaan; de overlap wordt van de
    /// totale tijd afgehaald.</summary>
    private static async Task<(List<string> Inputs, string Filter, TimeSpan Total)>
        AssembleAsync(
        VideoStyle style, TimeSpan main, Func<Graph, string> mainPart,
        CancellationToken ct, (int W, int H)? size = null)
    {
        var (W, H) = size ?? style.Size;
        var g = new Graph();
        var f = g.F;
        // mainPart runs first and writes its chains into the shared graph, so its input indices
        // start at 0 (RenderCoverAsync and the ":v" labels rely on that for the main recording).
        var mainLabel = mainPart(g);

        var intro = Exists(style.IntroFile)
            ? await MediaProbe.ProbeAsync(style.IntroFile, ct)
            : null;
        var outro = Exists(style.OutroFile)
            ? await MediaProbe.ProbeAsync(style.OutroFile, ct)
            : null;

        // Input numbers are handed out in the order AddInput is called; the main part has already
        // registered its inputs, so these come after it.
        var ii = intro is not null ? g.AddInput("-i", style.IntroFile) : -1;
        var oi = outro is not null ? g.AddInput("-i", style.OutroFile) : -1;
        var hasLogo = Exists(style.LogoFile);
        var logo = hasLogo
            ? g.AddInput("-loop", "1", "-i", style.LogoFile) : -1;
        // Loopt de muziek korter dan de film, dan herhaalt ze van voren af aan.
        var music = Exists(style.MusicFile)
            ? style.MusicStart > 0
                ? g.AddInput("-ss", style.MusicStart.ToString("0.###", CultureInfo.InvariantCulture),
                    "-stream_loop", "-1", "-i", style.MusicFile)
                : g.AddInput("-stream_loop", "-1", "-i", style.MusicFile)
            : -1;

        // n counts the parts joined together; there are n - 1 transitions, and each one removes
        // one overlap from the total. TotalDurationAsync must apply the same arithmetic so its
        // estimate matches this.
        var n = 1 + (intro is not null ? 1 : 0) + (style.EndCard ? 1 : 0) + (outro is not null ? 1 : 0);
        var overlap = PartOverlap(style);
        // total feeds -t and the progress fraction. If it came out too long, the output would be
        // padded by the last filter; if too short, it would be cut off.
        var total = main + (intro?.Duration ?? TimeSpan.Zero)
            + (style.EndCard ? EndCardLength : TimeSpan.Zero)
            + (outro?.Duration ?? TimeSpan.Zero) - overlap * (n - 1);

        if (logo >= 0)
        {
            // Het logo klein voor in de hoek, groot voor de eindkaart.
            var small = (int)(W * (style.Format == OutputFormat.Liggend ? 0.13 : 0.08)) / 2 * 2;
            // "/ 2 * 2" rounds down to an even width for the scale that follows.
            var large = (int)(Math.Min(W, H) * 0.34) / 2 * 2;
            // The large logo is made only when the end card uses it; ffmpeg refuses an unused output.
            f.Append($"[{logo}:v]format=rgba" + (style.EndCard ? ",split=2[logo1][logo2];\n" : "[logo1];\n"));
            f.Append($"[logo1]scale={small}:-1,"
                + $"colorchannelmixer=aa=0.9[logosmall];\n");
            if (style.EndCard) f.Append($"[logo2]scale={large}:-1[logolarge];\n");
        }

        // Lichtlek: een warm, langzaam bewegend verloop, met screen over het
        // beeld gelegd.
        if (style.LightLeak)
        {
            f.Append($"gradients=s={W}x{H}:r={Fps}:d={Sec(main)}:"
                + $"c0=0xFF9A4A:c1=0x000000:nb_colors=2:speed=0.008:type=radial,format=gbrp[leak];\n");
            f.Append($"[{mainLabel}]format=gbrp[gbm];\n"
                + $"[gbm][leak]blend=all_mode=screen:all_opacity=0.4,format=yuv420p[vleak];\n");
            mainLabel = "vleak";
        }

        // Korrel: een lichte filmkorrel over het beeld.
        if (style.Grain)
        {
            f.Append($"[{mainLabel}]noise=alls=10:allf=t[vgrain];\n");
            mainLabel = "vgrain";
        }

        // Stof: zwevende deeltjes uit stof.ass.
        if (style.Dust)
        {
            f.Append($"[{mainLabel}]subtitles=stof.ass:fontsdir=fonts[vdust];\n");
            mainLabel = "vdust";
        }

        // Voortgangsbalk: een dunne strook in de accentkleur bovenin, die over
        // de duur van het hoofddeel de breedte vult.
        if (style.ProgressBar)
        {
            var barH = style.Format == OutputFormat.Liggend ? 10 : 8;
            f.Append($"color=c=0x{style.HighlightColor.TrimStart('#')}:s={W}x{barH}:r={Fps}[bar];\n");
            // The bar slides in from x = -w and reaches x = 0 at the end of the main part, so it
            // fills the width over exactly main seconds.
            f.Append($"[{mainLabel}][bar]overlay=x='-w+w*t/{Sec(main)}':y=0:shortest=1[vbar];\n");
            mainLabel = "vbar";
        }

        // Logo rechtsboven, klein.
        if (logo >= 0)
        {
            // The corner logo's top offset depends on the format: 150 px when Liggend, 40 px
            // otherwise.
            var ty = style.Format == OutputFormat.Liggend ? 150 : 40;
            f.Append($"[{mainLabel}][logosmall]overlay=x=W-w-48:y={ty}:shortest=1[vlogo];\n");
            mainLabel = "vlogo";
        }

        f.Append($"[{mainLabel}]format=yuv420p[vmain];\n");

        var plans = new List<(string V, string A)>();
        var durations = new List<TimeSpan>();
        if (intro is not null)
        {
            plans.Add(Clip(f, style, "intro", ii, intro, W, H));
            durations.Add(intro.Duration);
        }

        plans.Add(("vmain", "amain"));
        durations.Add(main);

        if (style.EndCard)
        {
            // De eindkaart: kaartkleur, groot logo en de tekst uit eindkaart.ass,
            // met stilte eronder.
            f.Append($"color=c=0x{style.CardColor.TrimStart('#')}:s={W}x{H}:r={Fps}:"
                + $"d={Sec(EndCardLength)}[endbg];\n");
            var card = "endbg";
            if (hasLogo)
            {
                f.Append("[endbg][logolarge]overlay=x=(W-w)/2:y=H*0.36-h/2"
                    + ":shortest=1[endlogo];\n");
                card = "endlogo";
            }

            f.Append($"[{card}]subtitles=eindkaart.ass:fontsdir=fonts,setsar=1,"
                + $"format=yuv420p[vend];\n");
            f.Append($"{Silence(EndCardLength)}[aend];\n");
            plans.Add(("vend", "aend"));
            durations.Add(EndCardLength);
        }

        if (outro is not null)
        {
            plans.Add(Clip(f, style, "outro", oi, outro, W, H));
            durations.Add(outro.Duration);
        }

        var audio = "aall";
        if (plans.Count > 1 && overlap > TimeSpan.Zero)
        {
            // De overgang _loopt_ over het begin van de opname
            // heen, in plaats van erachter te worden gezet: zo wordt de tijdlijn
            // een overlap korter.
            var v = plans[0].V;
            var a = plans[0].A;
            var len = durations[0];
            for (var i = 1; i < plans.Count; i++)
            {
                // Each next part starts one overlap before the running length ends. For example,
                // with an intro of 3 s, a main part of 20 s and a 0.5 s overlap, the main part
                // starts at 2.5 and the timeline becomes 22.5 s long.
                var at = len - overlap;
                // xfade needs both inputs on the same timebase and frame rate, so both sides are
                // normalised here first.
                f.Append($"[{v}]settb=AVTB,fps={Fps}[pv{i}];\n"
                    + $"[{plans[i].V}]settb=AVTB,fps={Fps}[pn{i}];\n");
                f.Append($"[pv{i}][pn{i}]xfade=transition="
                    + $"{XfadeName(style.PartTransition)}:duration={Sec(overlap)}:"
                    + $"offset={Sec(at)}[px{i}];\n");
                // acrossfade consumes the same overlap from the audio, so sound and picture stay
                // the same length as the xfade timeline.
                f.Append($"[{a}][{plans[i].A}]acrossfade=d={Sec(overlap)}[pa{i}];\n");
                v = $"px{i}";
                a = $"pa{i}";
                len = at + durations[i];
            }

            f.Append($"[{v}]null[v];\n[{a}]anull[aall];\n");
        }
        else if (plans.Count > 1)
        {
            // With the Knip transition there is no overlap, so the parts are simply concatenated
            // end to end; concat expects v/a pairs in order.
            f.Append($"{string.Concat(plans.Select(p => $"[{p.V}][{p.A}]"))}concat=n="
                + $"{plans.Count}:v=1:a=1[v][aall];\n");
        }
        else
        {
            f.Append("[vmain]null[v];\n[amain]anull[aall];\n");
        }

        // ---- muziek: vaste toon, ingefaad, en onder het praten zachter ---------
        //
        // De stem stuurt via sidechaincompress de muziek omlaag zodra er
        // gesproken wordt. De instelling bepaalt hoeveel.

        if (music >= 0)
        {
            // De muziek faadt in, en faadt anderhalve seconde voor het einde uit.
            var fadeoutAt = Math.Max(0, total.TotalSeconds - 1.5);
            f.Append($"[{music}:a]{AudioFormat},"
                + $"volume={Math.Clamp(style.MusicVolume, 0, 1).ToString("0.###", CultureInfo.InvariantCulture)},"
                + $"afade=t=in:d=0.6,afade=t=out:st={fadeoutAt.ToString("0.###", CultureInfo.InvariantCulture)}:d=1.5,"
                + $"atrim=duration={Sec(total)}[music];\n");
            // De mate waarin de muziek onder het praten omlaagkomt; 0 is niet.
            var duck = Math.Clamp(style.MusicDucking, 0, 3) switch
            {
                0 => (string?)null,
                1 => "threshold=0.03:ratio=3",
                2 => "threshold=0.02:ratio=8",
                _ => "threshold=0.015:ratio=14",
            };
            if (duck is not null)
            {
                // The mixed voice is split: one copy is heard, and the other only drives the
                // sidechain that lowers the music.
                f.Append($"[{audio}]asplit=2[voice][voicekey];\n"
                    + $"[music][voicekey]sidechaincompress={duck}:"
                    + $"attack=20:release=400[ducked];\n");
            }
            else
            {
                f.Append($"[{audio}]anull[voice];\n[music]anull[ducked];\n");
            }

            // duration=first ends the mix with the voice track; normalize=0 keeps the voice level
            // as loudnorm set it, and the limiter catches peaks from the summed signals.
            f.Append("[voice][ducked]amix=inputs=2:duration=first:"
                + "normalize=0,alimiter=limit=0.95[a]");
        }
        else
        {
            f.Append($"[{audio}]anull[a]");
        }

        return (g.Inputs, f.ToString(), total);
    }

    /// <summary>De naam van de overgang voor ffmpegs xfade.</summary>
    private static string XfadeName(Transition t)
        => t switch
        {
            Transition.Wit => "fadewhite",
            Transition.Zwart => "fadeblack",
            Transition.Schuiven => "slideleft",
            Transition.Omhoog => "slideup",
            Transition.Cirkel => "circleopen",
            Transition.Inzoomen => "zoomin",
            Transition.Draaien => "radial",
            Transition.Pixels => "pixelize",
            Transition.Vegen => "wipeleft",
            Transition.Wazig => "hblur",
            Transition.Knijpen => "squeezeh",
            Transition.Dekken => "coverleft",
            _ => "fade",
        };

    /// <summary>Hoe lang elke overgang duurt, per overgang net wat anders.</summary>
    private static double TransitionLength(Transition t, double beat)
        => t switch
        {
            Transition.Knip => 0.04,
            Transition.Wit or Transition.Schuiven or Transition.Omhoog
                or Transition.Pixels or Transition.Dekken => Math.Min(0.35, beat * 0.45),
            _ => Math.Min(0.6, beat * 0.6),
        };

    /// <summary>Zoom en positie als zoompan-uitdrukkingen, per media-effect.</summary>
    private static (string Zoom, string X, string Y) Motion(
        MediaEffect effect, string L, string pre, string beat)
        => effect switch
        {
            MediaEffect.Uitzoomen => ("1.16-0.14*it/" + L, "iw/2-(iw/zoom/2)", "ih/2-(ih/zoom/2)"),
            MediaEffect.Schuiven => ("1.18", "(iw-iw/zoom)*it/" + L, "ih/2-(ih/zoom/2)"),
            MediaEffect.Schudden => ("1.1", "iw/2-(iw/zoom/2)+iw*0.012*sin(it*43)",
                "ih/2-(ih/zoom/2)+ih*0.008*cos(it*37)"),
            MediaEffect.OpDeMaat => ($"1.03+0.09*exp(-9*mod(max(0,it-{pre}),{beat}))",
                "iw/2-(iw/zoom/2)", "ih/2-(ih/zoom/2)"),
            MediaEffect.Glitch => ("1.06", "iw/2-(iw/zoom/2)+iw*0.025*lt(mod(it,0.9),0.08)*sin(it*97)",
                "ih/2-(ih/zoom/2)"),
            MediaEffect.Flits => ("1.02+0.1*it/" + L, "iw/2-(iw/zoom/2)", "ih/2-(ih/zoom/2)"),
            MediaEffect.Slowmotion => ("1+0.06*it/" + L, "iw/2-(iw/zoom/2)", "ih/2-(ih/zoom/2)"),
            _ => ("1+0.14*it/" + L, "iw/2-(iw/zoom/2)", "ih/2-(ih/zoom/2)"),
        };

    /// <summary>De lengte van het hoofddeel van een bewegingsfilm: de vakjes op
    /// de maat, min de overgangen ertussen.</summary>
    public static double MotionLength(IReadOnlyList<MotionSlot> slots, double bpm)
    {
        var beat = 60.0 / bpm;
        return slots.Sum(s => s.Beats * beat) - slots.SkipLast(1).Sum(s => TransitionLength(s.Next, beat));
    }

    /// <summary>Rendert een bewegingsfilm: elk beeld of filmpje bewogen op de
    /// maat, met overgangen aan elkaar, met de tekst van elk vakje.</summary>
    public static async Task<string> RenderMotionAsync(
        MotionJob job, Action<double>? onProgress, CancellationToken ct)
    {
        var style = job.Style.Clone();
        style.IntroFile = job.IntroFile;
        style.OutroFile = job.OutroFile;
        // A preview is made smaller; the ASS files scale along with their PlayRes.
        var W = Even(style.Size.W * job.Scale);
        var H = Even(style.Size.H * job.Scale);
        var beat = 60.0 / job.Bpm;
        var main = TimeSpan.FromSeconds(MotionLength(job.Slots, job.Bpm));

        // Slot i starts where the previous one starts its transition into it.
        var starts = new List<double>();
        var texts = MotionAss.Begin(style);
        var at = 0.0;
        for (var i = 0; i < job.Slots.Count; i++)
        {
            var slot = job.Slots[i];
            var next = i + 1 < job.Slots.Count ? TransitionLength(slot.Next, beat) : 0;
            starts.Add(at);
            if (i < job.Texts.Count)
                MotionAss.Text(texts, style, job.Texts[i], at + 0.1, at + slot.Beats * beat - next,
                    slot.Animation, slot.Position);
            at += slot.Beats * beat - next;
        }
        CopyFonts(Path.Combine(job.WorkDir, "fonts"));
        await File.WriteAllTextAsync(Path.Combine(job.WorkDir, "teksten.ass"), texts.ToString(), ct);
        await WriteDustAsync(style, main, job.WorkDir, ct);

        var (inputs, filter, total) = await AssembleAsync(style, main, g =>
        {
            var f = g.F;
            var v = "m0";
            for (var i = 0; i < job.Slots.Count; i++)
            {
                var slot = job.Slots[i];
                var length = slot.Beats * beat;
                var file = job.Media[i];
                var k = IsImage(file)
                    ? g.AddInput("-loop", "1", "-framerate", $"{Fps}", "-t", N(length + 0.2), "-i", file)
                    : g.AddInput("-stream_loop", "-1", "-t", N(length + 0.2), "-i", file);
                // pre is the time from the slot's start to the first beat in it, so a pulse falls
                // on the music's beat.
                var (zoom, x, y) = Motion(slot.Effect, N(length), N((beat - starts[i] % beat) % beat), N(beat));
                f.Append($"[{k}:v]fps={Fps},scale={W}:{H}:force_original_aspect_ratio=increase,crop={W}:{H},setsar=1,"
                    + $"zoompan=z='{zoom}':x='{x}':y='{y}':d=1:s={W}x{H}:fps={Fps}"
                    + (slot.Effect == MediaEffect.ZwartWit ? ",hue=s=0" : "")
                    + $",trim=duration={N(length)},setpts=PTS-STARTPTS,format=yuv420p,settb=AVTB,fps={Fps}[m{i}];\n");
                if (i == 0) continue;
                var into = job.Slots[i - 1].Next;
                f.Append($"[{v}][m{i}]xfade=transition={XfadeName(into)}:"
                    + $"duration={N(TransitionLength(into, beat))}:offset={N(starts[i])}[x{i}];\n");
                v = $"x{i}";
            }
            f.Append($"[{v}]format=yuv420p{Grade(style)},subtitles=teksten.ass:fontsdir=fonts[vmotion];\n");
            f.Append($"{Silence(main)}[amain];\n");
            return "vmotion";
        }, ct, (W, H));

        var filterFile = Path.Combine(job.WorkDir, "filter.txt");
        await File.WriteAllTextAsync(filterFile, filter, ct);
        var enc = await PickEncoderAsync(ct);
        try
        {
            await RunAsync(inputs, filterFile, job.Output, enc, total, job.WorkDir, onProgress, ct);
        }
        catch (ToolException) when (enc != "libx264")
        {
            enc = encoder = "libx264";
            await RunAsync(inputs, filterFile, job.Output, enc, total, job.WorkDir, onProgress, ct);
        }

        return enc;
    }

    /// <summary>
    /// Alles voor een versfilm: de achtergrond, de tekst en, als die er is,
    /// de ingesproken stem.
    /// </summary>
    public sealed class VerseJob
    {
        public required VerseVideo Verse { get; init; }
        public required VideoStyle Style { get; init; }
        /// <summary>De ingesproken tekst op schijf. Mag ontbreken.</summary>
        public required string? VoiceFile { get; init; }
        /// <summary>De lengte van de film.</summary>
        public required TimeSpan Length { get; init; }
        public required string WorkDir { get; init; }
        public required string Output { get; init; }
    }

    /// <summary>Rendert een vers als film: een achtergrondbeeld, -video of
    /// kleurverloop, de tekst uit vers.ass en eventueel de stem.</summary>
    public static async Task<string> RenderVerseAsync(
        VerseJob job, Action<double>? onProgress, CancellationToken ct)
    {
        var style = job.Style;
        CopyFonts(Path.Combine(job.WorkDir, "fonts"));
        await File.WriteAllTextAsync(Path.Combine(job.WorkDir, "vers.ass"),
            SubtitleWriter.VerseAss(job.Verse, style, job.Length, job.VoiceFile is not null), ct);
        if (style.EndCard)
        {
            await File.WriteAllTextAsync(Path.Combine(job.WorkDir, "eindkaart.ass"),
                SubtitleWriter.EndCardAss(style, EndCardLength, Exists(style.LogoFile)), ct);
        }

        await WriteDustAsync(style, job.Length, job.WorkDir, ct);

        var (W, H) = style.Size;
        var L = Sec(job.Length);
        var bg = job.Verse.Background;
        var (inputs, filter, total) = await AssembleAsync(style, job.Length, g =>
        {
            var f = g.F;
            string v;
            if (Exists(bg) && IsImage(bg))
            {
                // -t limits the looped image to the film length; the crop expressions pan across
                // it from t = 0 to L.
                var i = g.AddInput("-loop", "1", "-t", L, "-i", bg);
                v = $"[{i}:v]scale={W * 6 / 5}:{H * 6 / 5}:force_original_aspect_ratio=increase,"
                    + $"crop={W}:{H}:x='(iw-{W})/2*(1-t/{L})':y='(ih-{H})/2*(t/{L})',fps={Fps}";
            }
            else if (Exists(bg))
            {
                var i = g.AddInput("-stream_loop", "-1", "-i", bg);
                v = $"[{i}:v]scale={W}:{H}:force_original_aspect_ratio=increase,crop={W}:{H},"
                    + $"fps={Fps},trim=duration={L},setpts=PTS-STARTPTS";
            }
            else
            {
                v = $"gradients=s={W}x{H}:r={Fps}:d={L}:c0=0x1C1B19:c1=0x5A3A1B:c2=0x2A2825:nb_colors=3:speed=0.006";
            }

            f.Append($"{v},setsar=1{Grade(style)},drawbox=c=black@0.35:t=fill,subtitles=vers.ass:fontsdir=fonts[vverse];\n");
            if (job.VoiceFile is not null)
            {
                var i = g.AddInput("-i", job.VoiceFile);
                // The voice starts 0.8 s in on both channels, and apad pads it with silence to the
                // full film length.
                f.Append($"[{i}:a]adelay=800|800,loudnorm=I=-14:TP=-1.5:LRA=11,{AudioFormat},"
                    + $"apad=whole_dur={L}[amain];\n");
            }
            else
            {
                f.Append($"{Silence(job.Length)}[amain];\n");
            }

            return "vverse";
        }, ct);

        var filterFile = Path.Combine(job.WorkDir, "filter.txt");
        await File.WriteAllTextAsync(filterFile, filter, ct);

        var enc = await PickEncoderAsync(ct);
        try
        {
            await RunAsync(inputs, filterFile, job.Output, enc, total, job.WorkDir, onProgress, ct);
        }
        catch (ToolException) when (enc != "libx264")
        {
            enc = encoder = "libx264";
            await RunAsync(inputs, filterFile, job.Output, enc, total, job.WorkDir, onProgress, ct);
        }

        return enc;
    }

    public static async Task RenderCoverAsync(
        RenderJob job, TimeSpan source, (int W, int H)? size, CancellationToken ct)
    {
        CopyFonts(Path.Combine(job.WorkDir, "fonts"));
        await File.WriteAllTextAsync(Path.Combine(job.WorkDir, "omslag.ass"),
            SubtitleWriter.CoverAss(job.Style, job.Title ?? ""), ct);
        await File.WriteAllLinesAsync(Path.Combine(job.WorkDir, "crop.cmd"),
            CropCommands(job), ct);
        // The poster grabs the frame at source time; with Frame using sendcmd, the crop.cmd file
        // must be written before this runs. The frame rate comes after the crop, as in the main render.
        var poster =
            $"{Frame(job, "0:v")},fps={Fps},"
            + $"trim=start={Sec(source)},"
            + "setpts=PTS-STARTPTS" + Grade(job.Style) + ","
            + $"subtitles=omslag.ass:fontsdir=fonts{(size is { } s ? $",scale={s.W}:{s.H}:flags=lanczos" : "")}[v]";
        var pf = Path.Combine(job.WorkDir, "omslag-filter.txt");
        await File.WriteAllTextAsync(pf, $"[0:v]{poster}", ct);
        await Tools.RunAsync(Tools.Ffmpeg,
        [
            "-y", "-hide_banner", "-nostdin", "-i", job.Input,
            "-/filter_complex", pf,
            "-map", "[v]", "-frames:v", "1", job.Output,
        ], ct, job.WorkDir);
    }

    /// <summary>Rendert een los filmpje uit een recept: achtergrond en geluid
    /// uit lavfi, de tekst uit een ASS-bestand. Het filter gaat als bestand
    /// naar ffmpeg.</summary>
    public static async Task RenderStockAsync(
        StockRecipe recipe, int W, int H, double length, string output,
        CancellationToken ct)
    {
        var work = Paths.NewWorkFolder();
        try
        {
            CopyFonts(Path.Combine(work, "fonts"));
            await File.WriteAllTextAsync(Path.Combine(work, "filmpje.ass"),
                recipe.Ass, ct);
            var filter =
                $"[0:v]format=yuv420p,subtitles=filmpje.ass:fontsdir=fonts,setsar=1,format=yuv420p[v];\n" +
                $"[1:a]{AudioFormat},apad=whole_dur={N(length)}[a]";
            var filterFile = Path.Combine(work, "filter.txt");
            await File.WriteAllTextAsync(filterFile, filter, ct);

            var temp = Path.Combine(work, "filmpje.mp4");
            var enc = await PickEncoderAsync(ct);
            string[] codec = enc == "h264_amf"
                ? ["-c:v", "h264_amf", "-quality", "quality", "-rc", "vbr_peak",
                   "-b:v", "8M", "-maxrate", "12M", "-bufsize", "16M"]
                : ["-c:v", "libx264", "-preset", "medium", "-crf", "20"];

            var args = new List<string>
            {
                "-y", "-hide_banner", "-nostdin",
                "-f", "lavfi", "-i", recipe.Background,
                "-f", "lavfi", "-i", recipe.Audio,
                "-/filter_complex", filterFile,
                "-map", "[v]", "-map", "[a]",
            };
            args.AddRange(codec);
            args.AddRange(["-pix_fmt", "yuv420p", "-r", $"{Fps}",
                "-c:a", "aac", "-b:a", "160k", "-t", N(length),
                "-movflags", "+faststart", temp]);
            try
            {
                await Tools.RunAsync(Tools.Ffmpeg, args, ct, work);
            }
            catch (ToolException) when (enc != "libx264")
            {
                encoder = "libx264";
                // Swaps only the codec block in place; this relies on "-c:v" appearing in the
                // argument list only once.
                var ci = args.IndexOf("-c:v");
                args.RemoveRange(ci, codec.Length);
                args.InsertRange(ci, ["-c:v", "libx264", "-preset", "medium", "-crf", "20"]);
                await Tools.RunAsync(Tools.Ffmpeg, args, ct, work);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(output)!);
            // Rendering goes to a temp file inside the work folder, so the output path is only
            // replaced once ffmpeg has succeeded.
            File.Move(temp, output, overwrite: true);
        }
        finally
        {
            try { Directory.Delete(work, recursive: true); }
            catch { }
        }
    }

    /// <summary>Schrijft de stofdeeltjes naar stof.ass, als die aan staan.</summary>
    private static async Task WriteDustAsync(
        VideoStyle style, TimeSpan length, string workDir, CancellationToken ct)
    {
        if (!style.Dust) return;
        CopyFonts(Path.Combine(workDir, "fonts"));
        var (W, H) = style.Size;
        var pix = MotionAss.Begin(style, 1);
        MotionAss.Dust(pix, W, H, length.TotalSeconds, 7, 1.0, "&H00E8F4FF&");
        await File.WriteAllTextAsync(Path.Combine(workDir, "stof.ass"), pix.ToString(), ct);
    }

    private static bool IsImage(string path)
        => Path.GetExtension(path).ToLowerInvariant()
            is ".jpg" or ".jpeg" or ".png" or ".webp" or ".bmp";

    private static string Silence(TimeSpan duration)
        => "aevalsrc=0:c=stereo:s=48000:d=" + Sec(duration)
           + ",aformat=sample_fmts=fltp:channel_layouts=stereo";

    /// <summary>Maakt een plak uit één opname, passend in het formaat, en geeft
    /// zijn beeld- en geluidslabels terug. Een opname zonder geluidsspoor krijgt
    /// stilte van zijn eigen lengte.</summary>
    private static (string V, string A) Clip(
        StringBuilder f, VideoStyle style, string name, int input, MediaInfo info,
        int W, int H)
    {
        f.Append($"[{input}:v]fps={Fps},{Fit(style, W, H, name)},format=yuv420p[v{name}];\n");
        f.Append(info.HasAudio
            ? $"[{input}:a]{AudioFormat}[a{name}];\n"
            : $"{Silence(info.Duration)}[a{name}];\n");
        return ($"v{name}", $"a{name}");
    }

    /// <summary>Hoe de opname in het beeldframe komt: bijgesneden rond de
    /// spreker, met de uitsnede per tijdstip uit crop.cmd.</summary>
    private static string Frame(RenderJob job, string label)
    {
        var (W, H) = job.Style.Size;
        var ar = (double)W / H;
        var src = (double)job.Info.Width / Math.Max(1, job.Info.Height);

        // Een bron die smaller is dan het formaat wordt ingepast, niet bijgesneden.
        if (src < ar - 0.01) return Fit(job.Style, W, H, "main");

        var (cw, ch, x, y) = CropAt(job, TimeSpan.Zero);
        return $"sendcmd=f=crop.cmd,crop@face=w={cw}:h={ch}:x={x}:y={y},"
             + $"scale={W}:{H}:flags=lanczos,setsar=1";
    }

    private static string Fit(VideoStyle style, int W, int H, string name)
    {
        if (!style.BlurBackground)
        {
            // Fit to the frame and pad the rest with black.
            return $"scale={W}:{H}:force_original_aspect_ratio=decrease:flags=lanczos,"
                 + $"pad={W}:{H}:(ow-iw)/2:(oh-ih)/2:color=black,setsar=1";
        }

        // Blurred, darkened copy behind, sharp copy in front.
        return
            $"split=2[{name}bg0][{name}fg0];"
          + $"[{name}bg0]scale={W / 4}:{H / 4}:force_original_aspect_ratio=increase,crop={W / 4}:{H / 4},"
          + $"boxblur=12:2,scale={W}:{H},"
          + $"eq=brightness=-0.08[{name}bg];"
          + $"[{name}fg0]scale={W}:{H}:force_original_aspect_ratio=decrease:flags=lanczos[{name}fg];"
          + $"[{name}bg][{name}fg]overlay=(W-w)/2:(H-h)/2,setsar=1";
    }

    /// <summary>De sendcmd-regels voor de uitsnede: een nieuw commando alleen
    /// op een tijdstip waarop de uitsnede verandert.</summary>
    private static IEnumerable<string> CropCommands(RenderJob job)
    {
        var stops = new SortedSet<TimeSpan> { TimeSpan.Zero };
        if (job.Track != null)
            foreach (var (at, _) in job.Track.Moves) stops.Add(at);
        if (job.Style.PunchIn)
            foreach (var k in job.Plan.Keep) stops.Add(k.Start);
        foreach (var e in EmphasisRanges(job)) { stops.Add(e.Start); stops.Add(e.End); }

        (int W, int H, int X, int Y)? last = null;
        foreach (var t in stops)
        {
            var c = CropAt(job, t);
            // A command is written only when the crop changes, so repeated stops at the same crop
            // add no lines.
            if (last is null || last != c)
            {
                last = c;
                yield return $"{Sec(t)} crop@face w {c.W}, crop@face h {c.H}, "
                          + $"crop@face x {c.X}, crop@face y {c.Y};";
            }
        }
    }

    private static (int W, int H, int X, int Y) CropAt(RenderJob job, TimeSpan t)
    {
        var (W, H) = job.Style.Size;
        var sw = job.Info.Width;
        var sh = job.Info.Height;
        var ar = (double)W / H;

        // The widest clip of that aspect that fits the source.
        double fitW = Math.Min(sw, sh * ar);
        double fitH = fitW / ar;
        double zoom = 1.0;

        // Punch-in: count the kept segments that start at or before t; every second segment (the
        // 2nd, 4th, ...) gets the ZoomIn crop, which alternates the framing at each cut. Before
        // the first segment starts the count is 0, giving -1 % 2 == -1, so there is no zoom.
        if (job.Style.PunchIn && (job.Plan.Keep.Count(k => k.Start <= t) - 1) % 2 == 1)
            zoom = ZoomIn;
        // An emphasised word adds a further 15% on top of any punch-in, e.g. 1.12 * 1.15 = 1.288,
        // so the crop becomes about 78% of the fitted width.
        if (EmphasisRanges(job).Any(r => r.Contains(t)))
            zoom *= 1.15;

        var w = Even(fitW / zoom);
        var h = Even(fitH / zoom);
        // The crop is centred on the tracked centre, or the middle of the source without a track,
        // then clamped so it never runs past either edge; Even keeps the size and offset at even
        // pixels for yuv420p.
        var x = Even(Math.Clamp((job.Track?.CenterAt(t) ?? sw / 2) - w / 2.0, 0, sw - w));
        // Vertically the crop sits 30% of the way down the spare height, so more headroom is kept
        // than a centred crop would give.
        var y = Even((sh - h) * 0.3);
        return (w, h, x, y);
    }

    private static IEnumerable<TimeRange> EmphasisRanges(RenderJob job)
        => job.Words.Where(w => w.Emphasis && !w.Removed)
                    .Select(w => new TimeRange(w.Start, w.End + TimeSpan.FromSeconds(0.4)));

    /// <summary>
    /// Truncates toward zero before doubling, e.g. 607.5 -&gt; 606; it never rounds up, so a crop
    /// never exceeds the source.
    /// </summary>
    private static int Even(double value) => (int)(value / 2) * 2;

    private static string Sec(TimeSpan t)
        => t.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture);

    private static bool Exists(string? path)
        => !string.IsNullOrWhiteSpace(path) && File.Exists(path);

    /// <summary>Kopieert de lettertypen van de ondertitels naar de werkmap.</summary>
    private static void CopyFonts(string target)
    {
        Directory.CreateDirectory(target);
        var fonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        foreach (var file in SubtitleWriter.FontFiles)
        {
            var from = Path.Combine(fonts, file);
            if (File.Exists(from))
                File.Copy(from, Path.Combine(target, file), overwrite: true);
        }
    }

    private static string N(double v)
        => v.ToString("0.###", CultureInfo.InvariantCulture);

    // ===== effecten (schudden, flits, glitch) =====

    /// <summary>Schudden, flitsen en glitch op het beeld. Draait in de rij van het
    /// hoofddeel, tussen inlassels en ondertitels, zodat de ondertitel niet
    /// meetrilt.</summary>
    private static string Effects(RenderJob job)
    {
        var style = job.Style;
        var (w, h) = style.Size;
        var chain = new List<string>();
        const double beat = 0.45;

        // Schudden: een korte schok van het beeld op elk nadrukwoord.
        if (style.ShakeOnEmphasis)
        {
            // The list is capped at 80 words so the between() gate expression stays bounded in
            // size.
            var beats = job.Words
                .Where(w => w.Emphasis && !w.Removed)
                .Select(w => job.Plan.ToOutputClamped(w.Start).TotalSeconds)
                .Take(80).Select(a =>
                    $"between(t,{N(a)},{N(a + beat)})").ToList();
            if (beats.Count > 0)
            {
                // t in filter coordinates ticks with the frame, so this stays
                // bounded to the output length whether or not the audio is.
                var gate = string.Join("+", beats);
                // The picture is scaled up 5% so the shaking crop always has margin to move into
                // without showing an edge.
                chain.Add($"scale={Even(w * 1.05)}:{Even(h * 1.05)},crop={w}:{h}:"
                    + $"x='(iw-{w})/2+{N(w * 0.018)}*sin(t*53)*({gate})':"
                    + $"y='(ih-{h})/2+{N(h * 0.01)}*cos(t*47)*({gate})'");
            }
        }

        // Flits: een kort wit vlak op elke knip.
        if (style.FlashOnCuts)
        {
            var cuts = new List<double>();
            var at = 0.0;
            foreach (var k in job.Plan.Keep.Take(120))
            {
                // A cut lies at each running boundary between kept segments, not at 0; there are
                // at most 119 cuts because of Take(120).
                if (at > 0) cuts.Add(at);
                at += (k.End - k.Start).TotalSeconds;
            }
            if (cuts.Count > 0)
            {
                var gate = string.Join("+", cuts.Select(c =>
                    $"between(t,{N(c)},{N(c + 0.07)})"));
                chain.Add("drawbox=c=white@0.7:t=fill:enable='" + gate + "'");
            }
        }

        // Glitch: kleurverschuiving en ruis in het eerste halve seconde.
        if (style.GlitchStart)
        {
            chain.Add("rgbashift=rh=16:bh=-16:gv=5:enable='lt(t,0.55)'"
                 + ",noise=alls=45:allf=t:enable='lt(t,0.55)'");
        }

        return string.Join(",", chain);
    }

    /// <summary>Eén beeld uit de video op tijdstip <paramref name="at"/>, als png
    /// met de gegeven breedte.</summary>
    public static async Task FrameAsync(
        string video, double at, string png, int width, CancellationToken ct)
    {
        await Tools.RunAsync(Tools.Ffmpeg,
        [
            "-y", "-hide_banner", "-nostdin", "-ss", N(at), "-i", video,
            "-frames:v", "1", "-vf", $"scale={width}:-2", png,
        ], ct);
    }
}
