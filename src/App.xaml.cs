/*
 * Runs as a WPF application whose startup checks the first command-line argument against a chain
 * of switches. The first switch that matches runs one job without the main window: screenshots,
 * beat estimation, speech to file, stock clips, motion templates, music, an icon, a verse lookup
 * or verse video, assistant analysis, or a full project build. The job then ends the process with
 * Shutdown, and most jobs first write a text report into the temp folder. Only when no switch
 * matches does the normal path load settings, apply the theme and show MainWindow. Options turns
 * trailing "--name value" tokens into a dictionary, which --versvideo and MakeFromCommandLine read
 * to override template values.
 */
using System.IO;
using System.Text;
using System.Windows;
using BeeldKist.Core;
using BeeldKist.Ui;
using ZenreTec;

namespace BeeldKist;

public partial class App : Application
{
    /// <summary>
    /// Starts as a default instance, so code that reads it during a job still gets a non-null
    /// object. Only the normal window path replaces it with the loaded settings.
    /// </summary>
    public static Settings Settings { get; private set; } = new();

    /// <summary>
    /// Because this is async void, WPF does not wait for it. Each branch therefore ends the
    /// application itself and returns, so later checks never run once a switch has matched.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Geautomatiseerde schermafdrukken voor het onderzoek.
        if (e.Args.Length >= 2 && e.Args[0] == "--inboxtest")
        {
            // With OnExplicitShutdown the process stays alive while there is no window, or after
            // windows the job opened have closed, until Shutdown is called below.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // The variable has to be set before anything reads the data folder, so this job's data
            // stays apart from normal use.
            Environment.SetEnvironmentVariable("BEELDKIST_DATA", Path.Combine(Path.GetTempPath(), "BeeldKist-inboxtest"));
            // Recursively removes whatever Paths.DataFolder points to once the variable is set, so
            // each run starts from an empty folder.
            if (Directory.Exists(Paths.DataFolder))
                Directory.Delete(Paths.DataFolder, true);
            ZenreTecTheme.Apply(false);
            // The value returned by InboxTest becomes the process exit code.
            Shutdown(await Screenshots.InboxTest(e.Args[1]));
            return;
        }
        if (e.Args.Length >= 1 && e.Args[0] == "--uitest")
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Environment.SetEnvironmentVariable("BEELDKIST_DATA", Path.Combine(Path.GetTempPath(), "BeeldKist-test"));
            ZenreTecTheme.Apply(false);
            // Everything after the switch is passed on, which may be an empty array.
            Shutdown(await Screenshots.UiTest(e.Args.Skip(1).ToArray()));
            return;
        }

        // Hulpmodus voor het onderzoek: beatdetectie op bestaande bestanden.
        if (e.Args.Length >= 2 && e.Args[0] == "--maat")
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            var sb = new StringBuilder();
            foreach (var file in e.Args.Skip(1))
                sb.AppendLine($"{Path.GetFileName(file)}: {await BeatDetector.EstimateBpmAsync(file):0.0}");
            // The report is written only after every file has been handled.
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "BeeldKist-maat.txt"), sb.ToString());
            Shutdown();
            return;
        }

        // Hulpmodus: een stukje uitspreken naar een bestand.
        if (e.Args.Length >= 3 && e.Args[0] == "--spreek")
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            await Voice.SpeakToFileAsync(e.Args[1], e.Args[2]);
            Shutdown();
            return;
        }

        // Hulpmodus: achtergrondfilmpjes, sjabloonvoorbeelden of een video met een bewegingssjabloon maken.
        if (e.Args.Length >= 1 && (e.Args[0] == "--filmpjes" || e.Args[0] == "--voorbeelden" || e.Args[0] == "--sjabloonvideo"))
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Environment.SetEnvironmentVariable("BEELDKIST_DATA", Path.Combine(Path.GetTempPath(), "BeeldKist-test"));
            var sb = new StringBuilder();
            try
            {
                var clock = System.Diagnostics.Stopwatch.StartNew();
                if (e.Args[0] == "--filmpjes")
                {
                    // De achtergrondfilmpjes, per formaat.
                    var format = e.Args.Length >= 2 ? Enum.Parse<OutputFormat>(e.Args[1]) : OutputFormat.Staand;
                    foreach (var clip in StockClips.All)
                    {
                        string file = await StockClips.FileForAsync(clip, format, StockClips.Identity);
                        // The clock is never restarted, so the times add up. Lines showing 3.2 s
                        // and then 7.9 s mean the second clip took 4.7 s.
                        sb.AppendLine($"{clip.Kind} {clip.Name}: {clock.Elapsed.TotalSeconds:0.0} s → {file}");
                    }
                }
                else if (e.Args[0] == "--voorbeelden")
                {
                    // De bewegingssjablonen zoals je ze in het menu ziet.
                    foreach (var template in MotionTemplates.All
                                 .Where(t => e.Args.Length < 2 || t.Name == e.Args[1]))
                    {
                        // When a second argument is given, only templates whose Name equals it
                        // exactly are previewed. A name that matches none leaves the report empty.
                        var (preview, _) = await Pipeline.MotionPreviewAsync(template, OutputFormat.Staand);
                        sb.AppendLine($"{template.Name}: {clock.Elapsed.TotalSeconds:0.0} s → {preview}");
                    }
                }
                else
                {
                    // Volledige beweging met een sjabloon, eventueel met inhoud mee.
                    var project = VideoProject.NewMotion(MotionTemplates.Find(e.Args.Length >= 2 ? e.Args[1] : null));
                    // Arguments from index 2 on, except the tempo= one, are media files in order.
                    var media = e.Args.Skip(2).Where(a => !a.StartsWith("tempo=")).ToList();
                    for (int m = 0; m < media.Count; m++)
                    {
                        // Given files fill the template's existing media slots first, then extra
                        // files are appended. With 2 slots and 3 files, slots 0 and 1 are replaced
                        // and the third is added.
                        if (m < project.Motion.Media.Count) project.Motion.Media[m] = media[m];
                        else project.Motion.Media.Add(media[m]);
                    }
                    // The template is looked up again by the project's own template name and
                    // re-applied, but only once given media are in place.
                    if (media.Count > 0)
                        project.UseMotionTemplate(MotionTemplates.Find(project.Motion.Template));
                    string? pace = e.Args.FirstOrDefault(a => a.StartsWith("tempo="));
                    if (pace != null)
                        project.Motion.Pace = double.Parse(pace[6..], System.Globalization.CultureInfo.InvariantCulture);
                    await Pipeline.RenderMotionAsync(project);
                    sb.AppendLine($"Video: {project.OutputVideo} ({project.RenderedLength.TotalSeconds:0.0} s, {clock.Elapsed.TotalSeconds:0.0} s, {project.Encoder})");
                }
            }
            catch (Exception ex) { sb.AppendLine("FOUT: " + ex); }
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "BeeldKist-motion.txt"), sb.ToString());
            Shutdown();
            return;
        }

        // Hulpmodus: de muziek maken.
        if (e.Args.Length >= 1 && e.Args[0] == "--muziektest")
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Environment.SetEnvironmentVariable("BEELDKIST_DATA", Path.Combine(Path.GetTempPath(), "BeeldKist-test"));
            var sb = new StringBuilder();
            try
            {
                foreach (var piece in MusicMaker.Pieces)
                {
                    // Unlike the shared clocks elsewhere, this stopwatch is new for each piece, so
                    // each line shows that piece's own build time.
                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    var file = await MusicMaker.FileForAsync(piece);
                    var info = await MediaProbe.ProbeAsync(file);
                    sb.AppendLine($"{piece.Name} ({piece.SoundText}): {info.Duration.TotalSeconds:0} s, gemaakt in {watch.Elapsed.TotalSeconds:0.0} s");
                }
                // An optional second argument is a MIDI file, rendered once for each melody
                // instrument in turn.
                if (e.Args.Length >= 2)
                {
                    foreach (var instrument in MusicMaker.MelodyInstruments)
                    {
                        var file = await MusicMaker.FromMidiAsync(e.Args[1], instrument);
                        sb.AppendLine($"MIDI {instrument}: {(await MediaProbe.ProbeAsync(file)).Duration.TotalSeconds:0.0} s → {file}");
                    }
                }
            }
            catch (Exception ex) { sb.AppendLine("FOUT: " + ex); }
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "BeeldKist-muziek.txt"), sb.ToString());
            Shutdown();
            return;
        }

        // Hulpmodus: het pictogram maken.
        if (e.Args.Length >= 2 && e.Args[0] == "--icoon")
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // IconMaker.Run's return value becomes the exit code.
            Shutdown(IconMaker.Run(e.Args[1]));
            return;
        }

        // Hulpmodus: in welke bijbelverzen een woordfolge voorkomt.
        if (e.Args.Length >= 2 && e.Args[0] == "--vers")
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            var sb = new StringBuilder();
            // The phrase is split on single spaces into Word objects with made-up timings: word i
            // runs from i to i+1 seconds. "a b c" gives 0–1, 1–2 and 2–3 s, so FindMentions can
            // treat it like a transcript.
            var words = e.Args[1].Split(' ').Select((w, i) => new Word { Start = TimeSpan.FromSeconds(i), End = TimeSpan.FromSeconds(i + 1), Text = w }).ToList();
            // The available translations are listed before the matches.
            sb.AppendLine("Vertalingen: " + string.Join(", ", BibleText.Available().Select(a => $"{a.Abbreviation} ({a.Title})")));
            foreach (var m in BibleText.FindMentions(words, BibleText.DefaultTranslation))
                sb.AppendLine($"{m.Reference} bij woord {m.WordIndex} [{m.Translation}]: {m.Text}");
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "BeeldKist-vers.txt"), sb.ToString());
            Shutdown();
            return;
        }

        // Hulpmodus: een video die het vers laat zien, meteen maken, zonder scherm.
        if (e.Args.Length >= 2 && e.Args[0] == "--versvideo")
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Environment.SetEnvironmentVariable("BEELDKIST_DATA", Path.Combine(Path.GetTempPath(), "BeeldKist-test"));
            // Options are read from the arguments after the verse reference.
            var options = Options(e.Args.Skip(2).ToArray());
            var sb = new StringBuilder();
            try
            {
                // Without a sjabloon option the template named "Vers van de dag" is used.
                var project = VideoProject.NewVerse(Templates.Find(options.GetValueOrDefault("sjabloon") ?? "Vers van de dag"));
                // A null default translation becomes an empty string before it is stored and
                // passed to BibleText.Text.
                string tr = BibleText.DefaultTranslation ?? "";
                // The reference text is parsed into vr (book, chapter and verse) and c2, the last
                // verse of a range.
                Bible.BookNames.TryParse(e.Args[1], out var vr, out int c2, out _);
                // Book is 1-based, hence the -1 into Names. The "-c2" suffix appears only when c2
                // is after the start verse. Chapter 3, verse 16 and c2 = 17 give "… 3:16-17",
                // while c2 = 16 gives "… 3:16".
                project.Verse.Reference = $"{Bible.BookNames.Names[vr.Book - 1]} {vr.Chapter}:{vr.Verse}{(c2 > vr.Verse ? "-" + c2 : "")}";
                project.Verse.Translation = tr;
                // A missing text becomes an empty string.
                project.Verse.Text = BibleText.Text(tr, vr.Book, vr.Chapter, vr.Verse, c2) ?? "";
                // Only the presence of "stem" counts; any value given with it is ignored.
                project.Verse.Voice = options.ContainsKey("stem") ? VoiceMode.Windows : VoiceMode.Geen;
                project.Verse.Background = options.GetValueOrDefault("achtergrond");
                if (options.TryGetValue("logo", out var vlogo)) project.Style.LogoFile = vlogo;
                if (options.TryGetValue("muziek", out var vmuziek)) project.Style.MusicFile = vmuziek;
                var clock = System.Diagnostics.Stopwatch.StartNew();
                await Pipeline.RenderVerseAsync(project);
                sb.AppendLine($"Klaar in {clock.Elapsed.TotalSeconds:0.0} s: {project.OutputVideo}, lengte {project.RenderedLength.TotalSeconds:0.0} s, stem: {Voice.DutchVoiceName}");
                sb.AppendLine(project.Verse.Reference + ": " + project.Verse.Text);
            }
            catch (Exception ex)
            {
                // The short message comes first, then a ToolException's Details, then the full
                // exception.
                sb.AppendLine("FOUT: " + ex.Message);
                if (ex is ToolException te) sb.AppendLine(te.Details);
                sb.AppendLine(ex.ToString());
            }
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "BeeldKist-versvideo.txt"), sb.ToString());
            Shutdown();
            return;
        }

        // Hulpmodus voor het onderzoek: het kunstmatig-intelligentie-deel.
        if (e.Args.Length >= 2 && e.Args[0] == "--ai")
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Environment.SetEnvironmentVariable("BEELDKIST_DATA", Path.Combine(Path.GetTempPath(), "BeeldKist-test"));
            var sb = new StringBuilder();
            try
            {
                var clock = System.Diagnostics.Stopwatch.StartNew();
                // Een project dat je al eens analyseerde wordt niet opnieuw herkend.
                VideoProject? project = ProjectStore.All().FirstOrDefault(x => x.Input == e.Args[1] && x.Words.Count > 0);
                if (project == null)
                {
                    project = await Pipeline.AnalyzeAsync(e.Args[1], Templates.BuiltIn[3]);
                    ProjectStore.Save(project);
                }
                // The backslash escapes the colon, which a TimeSpan custom format requires.
                sb.AppendLine($"Analyse: {clock.Elapsed:mm\\:ss}, {project.Words.Count} woorden, {Assistant.Sentences(project.Words).Count} zinnen");

                // Restarting before each step makes every timing cover only that step.
                clock.Restart();
                var chapters = await Assistant.FindChaptersAsync(project.Words, project.Plan);
                sb.AppendLine($"Hoofdstukken ({clock.Elapsed:mm\\:ss}):");
                // LastAnswer is read straight after FindChaptersAsync and before any other
                // Assistant call. Its newlines become " / " so the answer stays on one report
                // line.
                sb.AppendLine("  [ruw antwoord] " + Assistant.LastAnswer.Replace("\n", " / "));
                foreach (var ch in chapters) sb.AppendLine($"  {Assistant.Clock(ch.Start)} {ch.Title}");

                clock.Restart();
                var clips = await Assistant.FindClipsAsync(project.Words, 4);
                sb.AppendLine($"Clips ({clock.Elapsed:mm\\:ss}):");
                foreach (var clip in clips) sb.AppendLine($"  {Assistant.Clock(clip.Range.Start)}-{Assistant.Clock(clip.Range.End)} {clip.Title} ({clip.Why})");

                clock.Restart();
                // The chapters found above are passed on to the text writing.
                var texts = await Assistant.WriteTextsAsync(project.Words, true, chapters);
                sb.AppendLine($"Teksten ({clock.Elapsed:mm\\:ss}):\nTITEL: {texts.Title}\nBESCHRIJVING: {texts.Description}\nHASHTAGS: {texts.Hashtags}");
            }
            catch (Exception ex) { sb.AppendLine("FOUT: " + ex); }
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "BeeldKist-ai.txt"), sb.ToString());
            Shutdown();
            return;
        }

        // Volledig automatisch een project maken, of de schermafdrukken maken.
        if (e.Args.Length >= 1 && (e.Args[0] == "--maak" || e.Args[0] == "--schermafdrukken"))
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Unlike the other jobs, an existing BEELDKIST_DATA is kept, so a caller can choose
            // the data folder.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BEELDKIST_DATA")))
                Environment.SetEnvironmentVariable("BEELDKIST_DATA", Path.Combine(Path.GetTempPath(), "BeeldKist-test"));
            // Only "--maak" with an input path builds a project. "--schermafdrukken", or "--maak"
            // without input, runs Screenshots.Run with the given folder or a temp default. Either
            // way the result becomes the exit code.
            int code = e.Args[0] == "--maak" && e.Args.Length >= 2
                ? await MakeFromCommandLine(e.Args[1], Options(e.Args.Skip(2).ToArray()))
                : Screenshots.Run(e.Args.Length >= 2 ? e.Args[1] : Path.Combine(Path.GetTempPath(), "BeeldKist-schermafdrukken"));
            Shutdown(code);
            return;
        }

        // Normal start. Settings must be loaded before the stock identity and theme are taken from
        // them.
        Settings = Settings.Load();
        StockClips.Identity = new StockIdentity(Settings.ChannelName, Settings.Handle, Settings.Website);
        ZenreTecTheme.Apply(Settings.DarkTheme);
        var window = new MainWindow();
        window.Show();
        // A first argument that names an existing file opens it at once as a Praatvideo. Any other
        // argument is ignored.
        if (e.Args.Length >= 1 && File.Exists(e.Args[0]))
            window.Start(e.Args[0], ProjectKind.Praatvideo);
    }

    /// <summary>
    /// Tokens starting with "--" become keys, and a key's value is the next token unless that token
    /// also starts with "--". ["--logo","a.png","--stem","--muziek","m.mp3"] gives logo=a.png,
    /// stem="" and muziek=m.mp3. Stray tokens are skipped, and a repeated key keeps its last value.
    /// </summary>
    private static Dictionary<string, string> Options(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++)
            if (args[i].StartsWith("--"))
            {
                // Een optie zonder waarde is een schakelaar (bijvoorbeeld --stem).
                bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--");
                // [2..] drops the dashes, and ++i consumes the value so it is not read as a key.
                options[args[i][2..]] = hasValue ? args[++i] : "";
            }
        return options;
    }

    /// <summary>Hulpmodus voor het onderzoek: een project helemaal maken, zonder dat het scherm hoeft te draaien.</summary>
    private static async Task<int> MakeFromCommandLine(string input, Dictionary<string, string> options)
    {
        var log = new StringBuilder();
        string report = Path.Combine(Path.GetTempPath(), "BeeldKist-maak.txt");
        try
        {
            // Het sjabloon is het uitgangspunt; losse opties overschrijven onderdelen daarvan.
            var style = Templates.Find(options.GetValueOrDefault("sjabloon")).Clone();
            if (options.TryGetValue("muziek", out var muziek)) style.MusicFile = muziek;
            // The effects switch turns on a set of visual effects and fetches stock intro and
            // outro clips. The intro and outro options further down run later, so explicit files
            // replace these clips.
            if (options.ContainsKey("effecten"))
            {
                style.CaptionMotion = CaptionAnimation.PerWoord;
                style.Grain = style.Dust = style.LightLeak = style.ShakeOnEmphasis = style.GlitchStart = style.FlashOnCuts = true;
                style.PartTransition = Transition.Vervagen;
                style.IntroFile = await StockClips.FileForAsync(StockClips.Find("Lichtstralen"), style.Format, StockClips.Identity);
                style.OutroFile = await StockClips.FileForAsync(StockClips.Find("Amen"), style.Format, StockClips.Identity);
            }
            if (options.TryGetValue("muziekbegin", out var begin)) style.MusicStart = double.Parse(begin, System.Globalization.CultureInfo.InvariantCulture);
            if (options.TryGetValue("bijpraten", out var bijpraten)) style.MusicDucking = int.Parse(bijpraten);
            if (options.TryGetValue("logo", out var logo)) style.LogoFile = logo;
            if (options.TryGetValue("intro", out var intro)) style.IntroFile = intro;
            if (options.TryGetValue("outro", out var outro)) style.OutroFile = outro;
            if (options.ContainsKey("liggend")) style.Format = OutputFormat.Liggend;
            // This runs after the liggend switch, so an explicit formaat wins when both are given.
            if (options.TryGetValue("formaat", out var format)) style.Format = Enum.Parse<OutputFormat>(format);
            // A comma list such as "Staand,Liggend" is parsed name by name. An unknown name
            // throws, lands in the catch and gives exit code 1.
            if (options.TryGetValue("ook", out var ook)) style.AlsoFormats = [.. ook.Split(',').Select(Enum.Parse<OutputFormat>)];
            if (options.TryGetValue("ondertitels", out var captions)) style.Captions = Enum.Parse<CaptionLook>(captions);
            if (options.TryGetValue("positie", out var position)) style.Position = Enum.Parse<CaptionPosition>(position);
            if (options.TryGetValue("filter", out var filter)) style.Filter = Enum.Parse<ColorFilter>(filter);
            if (options.ContainsKey("vignet")) style.Vignette = true;
            if (options.TryGetValue("snelheid", out var speed)) style.Speed = double.Parse(speed, System.Globalization.CultureInfo.InvariantCulture);
            log.AppendLine($"Sjabloon: {style.Name}");

            Stage? last = null;
            // Progress<T> posts its callbacks to the context captured here. A stage line is logged
            // only when the stage differs from the previous report, so repeated progress for one
            // stage adds one line.
            var progress = new Progress<StageProgress>(p =>
            {
                if (p.Stage != last) log.AppendLine($"{DateTime.Now:HH:mm:ss} {p.Stage}");
                last = p.Stage;
            });
            var clock = System.Diagnostics.Stopwatch.StartNew();
            var project = await Pipeline.AnalyzeAsync(input, style, progress);
            if (options.TryGetValue("titel", out var title)) project.Title = title;
            if (options.TryGetValue("nadruk", out var nadruk))
            {
                // "a-b" means word indices a to b inclusive: "5-8" skips 5 words and takes 4,
                // marking words 5, 6, 7 and 8.
                var part = nadruk.Split('-').Select(int.Parse).ToArray();
                foreach (var emphasized in project.Words.Skip(part[0]).Take(part[1] - part[0] + 1)) emphasized.Emphasis = true;
            }
            if (options.TryGetValue("beeld", out var beeld))
            {
                // The text after the last '@' is the word range and the text before it is the
                // file, so a path may itself contain '@'. "kaart.png@3-6" shows the image from the
                // start of word 3 to the end of word 6.
                int at = beeld.LastIndexOf('@');
                var part = beeld[(at + 1)..].Split('-').Select(int.Parse).ToArray();
                project.Inserts.Add(new Insert { File = beeld[..at], Range = new TimeRange(project.Words[part[0]].Start, project.Words[part[1]].End) });
            }
            await Pipeline.RenderAsync(project, progress);
            // Captured before any knip re-render, so "Klaar in" reports the first analysis and
            // render only.
            var elapsed = clock.Elapsed;
            if (options.TryGetValue("knip", out var knip))
            {
                var part = knip.Split('-').Select(int.Parse).ToArray();
                log.AppendLine($"Video eerst: {project.Plan.OutputDuration.TotalSeconds:0.00} s. Knippen: woorden {part[0]} t/m {part[1]}: {string.Join(" ", project.Words.Skip(part[0]).Take(part[1] - part[0] + 1).Select(w => w.Text))}");
                // Marking the words Removed and rendering again shows how the project handles an
                // edit. IsChanged is logged before and after the second render.
                foreach (var w in project.Words.Skip(part[0]).Take(part[1] - part[0] + 1)) w.Removed = true;
                log.AppendLine($"Gewijzigd: {project.IsChanged}");
                clock.Restart();
                await Pipeline.RenderAsync(project, progress);
                log.AppendLine($"Bijgewerkt in {clock.Elapsed.TotalSeconds:0.0} s, nu {project.Plan.OutputDuration.TotalSeconds:0.00} s; gewijzigd: {project.IsChanged}");
            }
            // Read after a possible re-render, so the summary reflects the cut version.
            var plan = project.Plan;
            if (options.TryGetValue("omslag", out var omslag))
            {
                // The cover is taken at the given number of seconds and uses the project title, or
                // "Omslag" when the title is empty.
                var covers = await Pipeline.MakeCoverAsync(project, TimeSpan.FromSeconds(double.Parse(omslag, System.Globalization.CultureInfo.InvariantCulture)), project.Title.Length > 0 ? project.Title : "Omslag");
                log.AppendLine("Omslag: " + string.Join(", ", covers));
            }
            foreach (string extra in project.ExtraOutputs) log.AppendLine("Ook gemaakt: " + extra);

            log.AppendLine($"Klaar in {elapsed:mm\\:ss}. Spraak: {project.SpeechRuntime}, video: {project.Encoder}");
            log.AppendLine($"Opname {project.Info.Width}x{project.Info.Height}, {project.Info.Duration.TotalSeconds:0.0} s -> {plan.OutputDuration.TotalSeconds:0.0} s");
            log.AppendLine($"Titel: {project.Title}");
            log.AppendLine($"Pauzes eruit: {plan.Pauses.Count}, stopwoordjes eruit: {plan.FillersRemoved}");
            // A null Track means no face was found. Otherwise the log reports face coverage and
            // the range of centre positions across the moves.
            log.AppendLine(project.Track is { } track
                ? $"Gezicht: in {track.FramesWithFace} van {track.FramesChecked} beelden, {track.Moves.Count} posities, midden van {track.Moves.Min(m => m.Center)} tot {track.Moves.Max(m => m.Center)}"
                : "Gezicht: geen gezicht gevonden");
            log.AppendLine($"Video: {project.OutputVideo}");
            log.AppendLine("Stukken die blijven:");
            foreach (var keep in plan.Keep) log.AppendLine($"  {keep.Start.TotalSeconds,7:0.00} - {keep.End.TotalSeconds,7:0.00}");
            log.AppendLine("Woorden:");
            foreach (var w in project.Words) log.AppendLine($"  {w.Start.TotalSeconds,7:0.00} {w.End.TotalSeconds,7:0.00} {(w.Removed ? "x" : " ")} {w.Text}");
            // Success gives 0 and the catch gives 1. In both cases the finally block writes the
            // report after the return value is set.
            return 0;
        }
        catch (Exception e) { log.AppendLine("FOUT: " + e.Message); if (e is ToolException te) log.AppendLine(te.Details); log.AppendLine(e.ToString()); return 1; }
        finally { File.WriteAllText(report, log.ToString()); }
    }
}
