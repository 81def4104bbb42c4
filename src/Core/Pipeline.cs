using System.IO;

namespace BeeldKist.Core;

/// <summary>
/// From recording to video: the analysis (speech, pauses, fillers, face, verses) and the renders of
/// every kind of project, as the window and the command-line modes call them.
/// </summary>
public static class Pipeline
{
    /// <summary>Hears, cuts and frames a recording into a new project.</summary>
    public static async Task<VideoProject> AnalyzeAsync(string input, VideoStyle style,
        IProgress<StageProgress>? progress = null, CancellationToken ct = default)
    {
        // Without a speech model there is nothing to analyse; say so before the heavy work.
        if (ModelFinder.Find() is null)
            throw new FileNotFoundException("Er is nog geen spraakmodel. Download het op het overzicht (onder \"Nog klaarzetten\").");
        progress?.Report(new(Stage.Opname, 0));
        var info = await MediaProbe.ProbeAsync(input, ct);
        var samples = await AudioExtractor.LoadAsync(input, ct);
        var silences = CutPlanner.FindPauses(samples, AudioExtractor.SampleRate, info.Duration);

        progress?.Report(new(Stage.Ondertitels, 0));
        var (words, runtime) = await SpeechRecognizer.TranscribeAsync(samples,
            f => progress?.Report(new(Stage.Ondertitels, f)), ct);
        BibleText.MergeSpokenNumbers(words);
        CutPlanner.MarkFillers(words);

        progress?.Report(new(Stage.Gezicht, 0));
        var track = info.HasVideo && FaceTracker.NeedsCrop(info)
            ? await FaceTracker.TrackAsync(input, info, f => progress?.Report(new(Stage.Gezicht, f)), ct)
            : null;

        progress?.Report(new(Stage.Knippen, 0));
        var project = new VideoProject
        {
            Input = input, Info = info, Words = words, Silences = silences, Track = track,
            Style = style.Clone(), Name = Path.GetFileNameWithoutExtension(input), SpeechRuntime = runtime,
            Verses = BibleText.FindMentions(words, BibleText.DefaultTranslation),
        };
        if (project.Style.TitleCard) project.Title = project.SuggestTitle();
        progress?.Report(new(Stage.Knippen, 1));
        return project;
    }

    /// <summary>Renders a talking video (and its other formats, and the .srt beside it).</summary>
    public static async Task RenderAsync(VideoProject project, IProgress<StageProgress>? progress = null,
        CancellationToken ct = default)
    {
        // What is rendered is taken now: the window stays open for edits while the video is made.
        var plan = project.Plan;
        var (rendered, title, verses, content) = (project.Style.Clone(), project.Title, project.VersesKey, project.ContentKey);
        var style = await WithMusicAsync(project.Style, ct);
        var speed = Math.Clamp(style.Speed, 0.5, 2);
        await RenderFormatsAsync(project, style, progress, async (look, work, output, report) =>
            project.Encoder = await VideoRenderer.RenderAsync(NewJob(project, plan, look, title, work, output), report, ct));

        var intro = await VideoRenderer.IntroDurationAsync(style, ct);
        await File.WriteAllTextAsync(Path.ChangeExtension(project.OutputVideo!, ".srt"),
            SubtitleWriter.ToSrt(project.Words, plan, style, speed, intro), ct);

        project.RenderedPlan = plan;
        project.RenderedStyle = rendered;
        project.RenderedTitle = title;
        project.RenderedVerses = verses;
        project.RenderedContent = content;
        project.RenderedSpeed = speed;
        project.RenderedIntro = intro;
        progress?.Report(new(Stage.Video, 1));
    }

    /// <summary>
    /// Renders the style's format, then its other formats, into the output folder: each in a work folder of
    /// its own and with an equal share of the video stage. Sets the project's output files.
    /// </summary>
    private static async Task RenderFormatsAsync(VideoProject project, VideoStyle style, IProgress<StageProgress>? progress,
        Func<VideoStyle, string, string, Action<double>, Task> render)
    {
        var formats = new[] { style.Format }.Concat(style.AlsoFormats).Distinct().ToList();
        var outputs = new List<string>();
        Directory.CreateDirectory(Paths.OutputFolder);
        for (int i = 0; i < formats.Count; i++)
        {
            var look = style.Clone();
            look.Format = formats[i];
            var output = Path.Combine(Paths.OutputFolder, $"{SafeName(project.Name)} - {VideoStyle.Suffix(look.Format)}.mp4");
            var work = Paths.NewWorkFolder();
            int part = i;
            try { await render(look, work, output, f => progress?.Report(new(Stage.Video, (part + f) / formats.Count))); }
            finally { TryDelete(work); }
            outputs.Add(output);
        }
        project.OutputVideo = outputs[0];
        project.ExtraOutputs = outputs.Skip(1).ToList();
    }

    private static RenderJob NewJob(VideoProject project, CutPlan plan, VideoStyle style, string? title, string work, string output) => new()
    {
        Input = project.Input, Info = project.Info, Words = project.Words, Plan = plan, Track = project.Track,
        Style = style, Title = title, Verses = project.Verses, Inserts = project.Inserts,
        WorkDir = work, Output = output,
    };

    /// <summary>
    /// Cover images of the moment <paramref name="at"/> in the rendered video: one in the project's
    /// format and one for YouTube (1280×720).
    /// </summary>
    public static async Task<List<string>> MakeCoverAsync(VideoProject project, TimeSpan at, string title,
        CancellationToken ct = default)
    {
        // A time in the video is a time in the recording after the intro, the speed and the cuts.
        var inMain = (at - project.RenderedIntro) * project.RenderedSpeed;
        var plan = project.RenderedPlan ?? project.Plan;
        var source = plan.ToSource(inMain < TimeSpan.Zero ? TimeSpan.Zero : inMain);
        var covers = new List<string>();
        foreach (var (format, size) in new[] { (project.Style.Format, ((int, int)?)null), (OutputFormat.Liggend, (1280, 720)) })
        {
            var style = project.Style.Clone();
            style.Format = format;
            var output = Path.Combine(Paths.OutputFolder, $"{SafeName(project.Name)} - omslag {VideoStyle.Suffix(format)}.jpg");
            Directory.CreateDirectory(Paths.OutputFolder);
            var work = Paths.NewWorkFolder();
            try
            {
                await VideoRenderer.RenderCoverAsync(NewJob(project, plan, style, title, work, output), source, size, ct);
            }
            finally { TryDelete(work); }
            covers.Add(output);
        }
        project.Covers = covers;
        return covers;
    }

    /// <summary>A clip of a longer recording as a project of its own, sharing the recording and its analysis.</summary>
    public static VideoProject MakeClip(VideoProject parent, ClipSuggestion clip, VideoStyle style) => new()
    {
        Kind = ProjectKind.Clip, Input = parent.Input, Info = parent.Info, SpeechRuntime = parent.SpeechRuntime,
        Words = parent.Words.Select(w => new Word { Start = w.Start, End = w.End, Text = w.Text, Removed = w.Removed, Emphasis = w.Emphasis }).ToList(),
        Silences = parent.Silences.Select(s => new Silence { Pause = s.Pause, Cut = s.Cut, Enabled = s.Enabled }).ToList(),
        Track = parent.Track, Verses = [.. parent.Verses], Window = clip.Range, ParentId = parent.Id,
        Style = style.Clone(), Name = $"{parent.Name} - {clip.Title}", Title = clip.Title,
    };

    /// <summary>How long a viewer needs to read a text: about two and a half words a second, with a start.</summary>
    public static TimeSpan ReadingTime(string text)
    {
        var words = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
        return TimeSpan.FromSeconds(Math.Clamp(2 + words / 2.5, 5, 60));
    }

    /// <summary>The voice of a verse video starts this far in (as VideoRenderer delays it).</summary>
    private static readonly TimeSpan VoiceLeadIn = TimeSpan.FromSeconds(0.8);

    /// <summary>After the voice, a moment for the last words to land.</summary>
    private static readonly TimeSpan VoiceTail = TimeSpan.FromSeconds(1);

    /// <summary>Renders a verse video: the verse over its background, with music and, when chosen, a voice.</summary>
    public static async Task RenderVerseAsync(VideoProject project, IProgress<StageProgress>? progress = null,
        CancellationToken ct = default)
    {
        var verse = project.Verse!;
        var (rendered, key) = (project.Style.Clone(), verse.Key);
        var style = await WithMusicAsync(project.Style, ct);
        var work = Paths.NewWorkFolder();
        try
        {
            string? voice = null;
            if (verse.Voice == VoiceMode.Windows)
            {
                voice = Path.Combine(work, "stem.wav");
                await Voice.SpeakToFileAsync(verse.Text, voice, ct);
            }
            else if (verse.Voice == VoiceMode.Eigen && File.Exists(verse.VoiceFile)) voice = verse.VoiceFile;
            var length = voice is null
                ? ReadingTime(verse.Text)
                : VoiceLeadIn + (await MediaProbe.ProbeAsync(voice, ct)).Duration + VoiceTail;

            Directory.CreateDirectory(Paths.OutputFolder);
            var output = Path.Combine(Paths.OutputFolder, $"{SafeName(verse.Reference.Length > 0 ? verse.Reference : project.Name)} - {VideoStyle.Suffix(style.Format)}.mp4");
            project.Encoder = await VideoRenderer.RenderVerseAsync(new VideoRenderer.VerseJob
            {
                Verse = verse, Style = style, VoiceFile = voice, Length = length, WorkDir = work, Output = output,
            }, f => progress?.Report(new(Stage.Video, f)), ct);
            project.OutputVideo = output;
            project.RenderedLength = (await MediaProbe.ProbeAsync(output, ct)).Duration;
        }
        finally { TryDelete(work); }
        project.RenderedVerseVideo = key;
        project.RenderedStyle = rendered;
        progress?.Report(new(Stage.Video, 1));
    }

    /// <summary>The tempo of a look's built-in music; 100 beats a minute without one.</summary>
    private static double BpmOf(VideoStyle look)
        => MusicMaker.Pieces.FirstOrDefault(p => p.Name == look.BuiltInMusic)?.Bpm ?? 100;

    /// <summary>
    /// The length of a template video: its slots for this many media at the tempo of the look's
    /// music (times the pace), less the transitions, with the template's intro and outro.
    /// </summary>
    public static double MotionSeconds(MotionTemplate template, VideoStyle look, int mediaCount, double pace = 1)
    {
        var main = VideoRenderer.MotionLength(SlotsOf(template, new MotionFill { Pace = pace }, mediaCount), BpmOf(look));
        var parts = new[] { template.Intro, template.Outro }
            .Select(n => n is null ? null : StockClips.Find(n)).OfType<StockClip>().ToList();
        return main + parts.Sum(c => c.Length) - VideoRenderer.PartOverlap(look).TotalSeconds * parts.Count;
    }

    /// <summary>A slot per medium, each with the fill's pace and choices: the same for the length and the render.</summary>
    private static List<MotionSlot> SlotsOf(MotionTemplate template, MotionFill fill, int mediaCount)
        => template.SlotsFor(Math.Max(1, mediaCount)).Select((s, i) => fill.Apply(s, i)).ToList();

    /// <summary>Renders a template video from the project's media, texts and choices, in each of its formats.</summary>
    public static async Task RenderMotionAsync(VideoProject project, IProgress<StageProgress>? progress = null,
        CancellationToken ct = default)
    {
        var fill = project.Motion!;
        var (rendered, key) = (project.Style.Clone(), fill.Key);
        var template = MotionTemplates.Find(fill.Template);
        var style = await WithMusicAsync(project.Style, ct);
        // Own music sets its own tempo; the built-in piece has its tempo written down.
        var bpm = string.IsNullOrEmpty(project.Style.MusicFile)
            ? BpmOf(style)
            : await BeatDetector.EstimateBpmAsync(project.Style.MusicFile, ct) ?? BpmOf(style);
        var slots = SlotsOf(template, fill, fill.Media.Count);
        var own = slots.Select((_, i) => i < fill.Media.Count && File.Exists(fill.Media[i]) ? fill.Media[i] : null).ToList();
        var texts = slots.Select((s, i) => i < fill.Texts.Count ? fill.Texts[i] : s.Text).ToList();
        var (intro, outro) = (fill.Intro ?? template.Intro, fill.Outro ?? template.Outro);

        await RenderFormatsAsync(project, style, progress, async (look, work, output, report) =>
        {
            // Empty slots get the template's sample in this format.
            var media = new List<string>();
            for (int i = 0; i < slots.Count; i++)
                media.Add(own[i] ?? await StockFileAsync(template.SampleFor(i), look.Format, ct) ?? throw new FileNotFoundException($"Geen beeld voor vakje {i + 1}."));
            project.Encoder = await VideoRenderer.RenderMotionAsync(new MotionJob
            {
                Style = look, Slots = slots, Media = media, Texts = texts, Bpm = bpm,
                IntroFile = await StockFileAsync(intro, look.Format, ct),
                OutroFile = await StockFileAsync(outro, look.Format, ct),
                WorkDir = work, Output = output,
            }, report, ct);
        });
        project.RenderedLength = (await MediaProbe.ProbeAsync(project.OutputVideo!, ct)).Duration;
        project.RenderedMotion = key;
        project.RenderedStyle = rendered;
        progress?.Report(new(Stage.Video, 1));
    }

    /// <summary>Preview size of a template in the gallery.</summary>
    private const double PreviewScale = 0.3;

    /// <summary>A small preview video and its thumbnail of a template with its own samples; made once, then reused.</summary>
    public static async Task<(string Video, string Thumb)> MotionPreviewAsync(MotionTemplate template, OutputFormat format,
        CancellationToken ct = default)
    {
        var (video, thumb) = MotionPreviewFiles(template, format);
        if (File.Exists(video) && File.Exists(thumb)) return (video, thumb);
        Directory.CreateDirectory(Path.GetDirectoryName(video)!);
        var style = template.Look.Clone();
        style.Format = format;
        style = await WithMusicAsync(style, ct);
        var slots = template.Slots.ToList();
        var media = new List<string>();
        for (int i = 0; i < slots.Count; i++)
            media.Add(await StockFileAsync(template.SampleFor(i), format, ct) ?? throw new FileNotFoundException(template.SampleFor(i)));
        var work = Paths.NewWorkFolder();
        try
        {
            var temp = Path.Combine(work, "voorbeeld.mp4");
            await VideoRenderer.RenderMotionAsync(new MotionJob
            {
                Style = style, Slots = slots, Media = media, Texts = slots.Select(s => s.Text).ToList(), Bpm = BpmOf(style),
                IntroFile = await StockFileAsync(template.Intro, format, ct),
                OutroFile = await StockFileAsync(template.Outro, format, ct),
                WorkDir = work, Output = temp, Scale = PreviewScale,
            }, null, ct);
            // The thumbnail is taken in the first slot, once its text has come up.
            await VideoRenderer.FrameAsync(temp, Math.Min(1.5, (await MediaProbe.ProbeAsync(temp, ct)).Duration.TotalSeconds / 2), thumb, (int)(VideoStyle.SizeOf(format).W * PreviewScale), ct);
            File.Move(temp, video, overwrite: true);
        }
        finally { TryDelete(work); }
        return (video, thumb);
    }

    /// <summary>Where the preview video and thumbnail of a template in this format are kept.</summary>
    public static (string Video, string Thumb) MotionPreviewFiles(MotionTemplate template, OutputFormat format)
    {
        var video = Path.Combine(Paths.DataFolder, "Voorbeelden", VideoStyle.Suffix(format), SafeName(template.Name) + ".mp4");
        return (video, Path.ChangeExtension(video, ".png"));
    }

    /// <summary>A stock clip by name made into a file in this format, or null for no (known) clip.</summary>
    private static async Task<string?> StockFileAsync(string? name, OutputFormat format, CancellationToken ct)
        => name is not null && StockClips.Find(name) is { } clip
            ? await StockClips.FileForAsync(clip, format, StockClips.Identity, ct)
            : null;

    /// <summary>The style as rendered: the built-in music piece made into a file when no own music is chosen.</summary>
    private static async Task<VideoStyle> WithMusicAsync(VideoStyle style, CancellationToken ct)
    {
        var look = style.Clone();
        if (string.IsNullOrEmpty(look.MusicFile) && MusicMaker.Pieces.FirstOrDefault(p => p.Name == look.BuiltInMusic) is { } piece)
            look.MusicFile = await MusicMaker.FileForAsync(piece, ct);
        return look;
    }

    /// <summary>A name that every file system takes (a verse reference has a colon, a clip title may have a slash).</summary>
    private static string SafeName(string name)
        => string.Concat(name.Select(c => c == ':' || Path.GetInvalidFileNameChars().Contains(c) ? '.' : c));

    private static void TryDelete(string folder)
    {
        try { Directory.Delete(folder, true); } catch { }
    }
}
