/*
 * Drives the real main window, kept off-screen, through three maintainer checks. Run fills the
 * project store with demo projects, then walks every screen in the light and the dark theme and
 * writes each one as a PNG through Save. InboxTest copies a video into the inbox folder, polls the
 * window's job queue, and writes a short report to the temp folder. UiTest opens each demo kind in
 * each output format, clicks toggles and cycles combo boxes, undoes, and renders three motion
 * templates; it counts failures instead of stopping on them. Run and UiTest both delete the
 * project store folder, so any saved projects are lost.
 */
using System.IO;
using BeeldKist.Core;
using ZenreTec;

namespace BeeldKist.Ui;

/// <summary>
/// A maintainer's check, not something a user launches: opens the real window with demo
/// projects, clicks through every tab and mode and folder, and writes a screenshot per
/// screen, light and dark, to the given folder.
/// </summary>
public static class Screenshots
{
    /// <summary>Takes the screenshots; folder from the command line.</summary>
    public static int Run(string folder)
    {
        Directory.CreateDirectory(folder);
        // Recursive delete of the whole store, so the overview shows only the three demo projects
        // saved below.
        if (Directory.Exists(ProjectStore.Folder)) Directory.Delete(ProjectStore.Folder, true);

        // Three recent projects on the overview, so it looks like a program in use
        // rather than a form waiting to be filled in.
        var demo = DemoProject();
        // The overview gets one project planned for today and one planned two days out; the verse
        // project is saved with whatever date NewVerse leaves.
        demo.PlannedFor = DateTime.Today;
        ProjectStore.Save(demo);
        var second = DemoProject();
        second.Kind = ProjectKind.Clip;
        second.Name = "Vrij in Christus - Hij brak de ketenen";
        second.PlannedFor = DateTime.Today.AddDays(2);
        ProjectStore.Save(second);
        ProjectStore.Save(DemoVerse());
        // Two passes: false gives the light theme and "licht" file names, true gives the dark
        // theme and "donker". A fresh window is built in each pass after the theme is applied, and
        // both windows are closed at the end of the pass.
        foreach (var night in new[] { false, true })
        {
            ZenreTecTheme.Apply(night);
            var stamp = night ? "donker" : "licht";
            // Left = -20000 puts the window off every screen, and with ShowActivated and
            // ShowInTaskbar off it neither takes focus nor shows in the taskbar while it is
            // captured.
            var window = new MainWindow { WindowStartupLocation = System.Windows.WindowStartupLocation.Manual, Left = -20000, Top = 0, ShowActivated = false, ShowInTaskbar = false };
            window.Show();

            // Captured straight after Show, before any project is opened, so this is whatever the
            // window starts on.
            Save(window, Path.Combine(folder, $"overzicht-{stamp}.png"));
            window.ShowBusy("Vrij in Christus.mp4");
            // Recording is shown as complete (1.0) and subtitles as partly done (0.42), so both a
            // finished step and a running step appear.
            window.SetStep(Stage.Opname, 1.0);
            window.SetStep(Stage.Ondertitels, 0.42);
            Save(window, Path.Combine(folder, $"bezig-{stamp}.png"));

            window.ShowResult(DemoProject());
            Save(window, Path.Combine(folder, $"klaar-{stamp}.png"));

            // These are indices into the word list that DemoProject builds by splitting its text
            // on spaces, so editing that text shifts which words are marked.
            window.CutWords(20, 23);            // a self-correction
            window.SelectWords(31, 36);         // a piece chosen to be cut
            Save(window, Path.Combine(folder, $"bewerken-{stamp}.png"));

            // The same tab is captured several times with different second and third arguments,
            // and each view is saved under its own suffix (midden, beeld, map, onder).
            window.ShowTabForScreenshot(MainWindow.Tab.Sjablonen, false);
            Save(window, Path.Combine(folder, $"sjablonen-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Sjablonen, false, 0.45);
            Save(window, Path.Combine(folder, $"sjablonen-midden-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Stijl, false);
            Save(window, Path.Combine(folder, $"stijl-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Stijl, false, 0.33);
            Save(window, Path.Combine(folder, $"stijl-midden-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Stijl, false, 0.62);
            Save(window, Path.Combine(folder, $"stijl-beeld-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Muziek, false);
            Save(window, Path.Combine(folder, $"muziek-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Muziek, false, 0.55);
            Save(window, Path.Combine(folder, $"muziek-map-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Stijl, true);
            Save(window, Path.Combine(folder, $"stijl-onder-{stamp}.png"));

            // A long video, no plan yet; the suggestions are what the page is for.
            var longGo = DemoProject();
            longGo.Kind = ProjectKind.LangeVideo;
            longGo.Style = Templates.BuiltIn[3].Clone();   // Podcast · lage derde
            longGo.Clips = new List<ClipSuggestion>
            {
                new()
                {
                    // The first suggestion points at the Clip project saved above through its Id.
                    // The second has no ProjectId, so the page shows one linked clip and one
                    // unlinked clip.
                    Title = "Hij brak de ketenen voor jou",
                    Range = new TimeRange(TimeSpan.FromSeconds(12), TimeSpan.FromSeconds(58)),
                    Why = "sterke belofte met bijbeltekst",
                    ProjectId = second.Id,
                },
                new()
                {
                    Title = "Geloof is geen lijst met regels",
                    Range = new TimeRange(TimeSpan.FromSeconds(95), TimeSpan.FromSeconds(141)),
                    Why = "herkenbare vraag om mee te beginnen",
                },
            };
            longGo.Publish = new PublishTexts
            {
                Title = "Echt vrij zijn: wat Jezus bedoelt in Johannes 8",
                Description = "Veel mensen denken dat geloof een lijst met regels is. Maar Jezus zegt iets heel anders.\n\n0:00 Inleiding\n1:12 Regels of vrijheid?\n3:40 De Zoon maakt vrij",
                Hashtags = "#geloof #bijbel #jezus #vrijheid #genade",
            };
            longGo.PlannedFor = DateTime.Today.AddDays(1);
            // longGo is only opened in the window and never saved, so it does not join the three
            // projects on the overview.
            window.OpenProject(longGo);
            window.ShowTabForScreenshot(MainWindow.Tab.Clips, false);
            Save(window, Path.Combine(folder, $"clips-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Plaatsen, false);
            Save(window, Path.Combine(folder, $"plaatsen-{stamp}.png"));

            // A bible verse, which has a gallery of its own.
            window.OpenProject(DemoVerse());
            Save(window, Path.Combine(folder, $"vers-{stamp}.png"));

            // A new thing: photos that move to a voice, with its own folders.
            var newMotion = VideoProject.NewMotion(MotionTemplates.Find("Zacht licht")!);
            window.OpenProject(newMotion);
            window.ShowTabForScreenshot(MainWindow.Tab.Sjablonen, false);
            Save(window, Path.Combine(folder, $"galerij-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Sjablonen, false, 0.4);
            Save(window, Path.Combine(folder, $"galerij-midden-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Vakjes, false);
            Save(window, Path.Combine(folder, $"vakjes-{stamp}.png"));

            window.OpenProject(DemoProject());
            window.ShowTabForScreenshot(MainWindow.Tab.Effecten, false);
            Save(window, Path.Combine(folder, $"effecten-{stamp}.png"));
            window.ShowTabForScreenshot(MainWindow.Tab.Effecten, true);
            Save(window, Path.Combine(folder, $"effecten-filmpjes-{stamp}.png"));

            // The help window gets the same off-screen placement, set through properties because
            // it comes from a factory method rather than an initializer.
            var help = HelpWindow.CreateForScreenshot();
            help.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            help.Left = -20000;
            help.ShowActivated = false;
            help.Show();
            Save(help, Path.Combine(folder, $"handleiding-{stamp}.png"));
            help.Close();
            window.Close();
        }
        // Always returns 0; an exception anywhere above escapes instead of being reported as a
        // code.
        return 0;
    }

    /// <summary>
    /// Drops a real video into the inbox the way the watched folder would, and waits for
    /// the whole job to run through the window: transcript, self-corrections, chosen
    /// pieces, the drawn video, the project left behind.
    /// </summary>
    public static async Task<int> InboxTest(string video)
    {
        var log = new System.Text.StringBuilder();
        var window = new MainWindow { WindowStartupLocation = System.Windows.WindowStartupLocation.Manual, Left = -20000, Top = 0, ShowActivated = false, ShowInTaskbar = false };
        window.Show();
        // Gives the freshly shown window half a second before the file appears in the inbox.
        await Task.Delay(500);

        Directory.CreateDirectory(Paths.InboxFolder);
        var dropped = Path.Combine(Paths.InboxFolder, Path.GetFileName(video));
        // Overwrite is on, so a copy left by an earlier run does not make File.Copy throw.
        File.Copy(video, dropped, true);
        log.AppendLine($"{DateTime.Now:HH:mm:ss} in de inbox gezet: {dropped}");

        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Polls once a second for at most 15 minutes. It stops early only when the queue holds at
        // least one job and every job is Done, so if the file is never picked up the loop runs the
        // full 15 minutes.
        while (clock.Elapsed < TimeSpan.FromMinutes(15))
        {
            await Task.Delay(1000);
            var jobs = window.QueueSnapshot();
            if (jobs.Count > 0 && jobs.All(j => j.Done)) break;
        }

        foreach (var j in window.QueueSnapshot()) log.AppendLine($"{j.Label}: {j.State}");
        // The store is not cleared in this method, so the reported project is whatever All lists
        // first, not necessarily the one this run made.
        var project = ProjectStore.All().FirstOrDefault();
        log.AppendLine(project is null ? "Geen project bewaard!"
            : $"Project: {project.Name}, video: {project.OutputVideo} (bestaat: {File.Exists(project.OutputVideo)}), opname nu: {project.Input} (bestaat: {File.Exists(project.Input)})");
        // Lists what is left in the inbox, showing whether the dropped file was moved away.
        log.AppendLine($"Nog in de inbox: {string.Join(", ", Directory.EnumerateFiles(Paths.InboxFolder).Select(Path.GetFileName))}");
        log.AppendLine($"Klaar na {clock.Elapsed.TotalSeconds:0} s");
        window.Close();
        // The report always goes to BeeldKist-inbox.txt in the temp folder, replacing the previous
        // one, and the method returns 0 whatever the outcome.
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "BeeldKist-inbox.txt"), log.ToString());
        return 0;
    }

    private static void Save(System.Windows.Window window, string path)
    {
        // Forces measure and arrange now. The empty Invoke at ApplicationIdle then blocks until
        // higher-priority dispatcher work, such as layout and rendering, has run, so the capture
        // shows the latest state.
        window.UpdateLayout();
        window.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        // Window content must be a FrameworkElement, or this cast throws.
        var content = (System.Windows.FrameworkElement)window.Content;
        // Pixel size is the size in device-independent units times the DPI scale: content 1200 ×
        // 800 at 150% gives a 1800 × 1200 bitmap, and passing the DPI keeps the drawing at that
        // scale.
        var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(content);
        var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(
            (int)(content.ActualWidth * dpi.DpiScaleX), (int)(content.ActualHeight * dpi.DpiScaleY),
            dpi.PixelsPerInchX, dpi.PixelsPerInchY, System.Windows.Media.PixelFormats.Pbgra32);
        // The window's own colour behind it, so a square corner of the image is not black.
        var whole = new System.Windows.Rect(0, 0, content.ActualWidth, content.ActualHeight);
        var drawing = new System.Windows.Media.DrawingVisual();
        using (var drawingContext = drawing.RenderOpen())
        {
            // The PageBrush resource must be present in the application resources. It is painted
            // first so the content is drawn over it.
            drawingContext.DrawRectangle((System.Windows.Media.Brush)System.Windows.Application.Current.Resources["PageBrush"], null, whole);
            // An absolute viewbox over the whole content, with no stretch and top-left alignment,
            // draws the content at 1:1 into the same rectangle.
            drawingContext.DrawRectangle(new System.Windows.Media.VisualBrush(content)
            {
                Stretch = System.Windows.Media.Stretch.None,
                ViewboxUnits = System.Windows.Media.BrushMappingMode.Absolute,
                Viewbox = whole,
                AlignmentX = System.Windows.Media.AlignmentX.Left,
                AlignmentY = System.Windows.Media.AlignmentY.Top,
            }, null, whole);
        }
        bitmap.Render(drawing);
        var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap));
        // File.Create replaces an existing file, so reruns overwrite earlier screenshots.
        using var stream = File.Create(path);
        encoder.Save(stream);
    }

    /// <summary>
    /// Open every tab of every mode and format, press buttons, undo, and draw a few
    /// templates with the given photos: for a maintainer's check that nothing throws.
    /// Failures are written to <c>BeeldKist-uitest.txt</c> under the temp folder.
    /// </summary>
    public static async Task<int> UiTest(string[] media)
    {
        var log = new System.Text.StringBuilder();
        int errors = 0;
        // Each failure adds to the error count that decides the exit code, and logs the exception
        // type, message and stack trace under a place label.
        void Note(string where, Exception ex)
        {
            errors++;
            log.AppendLine($"FOUT bij {where}: {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}\n");
        }
        int clicks = 0, panels = 0;
        // Exceptions raised in dispatcher work outside the try blocks are logged and marked
        // handled, so the run goes on instead of the application ending.
        System.Windows.Application.Current.DispatcherUnhandledException += (_, e) =>
        {
            Note("achtergrond", e.Exception);
            e.Handled = true;
        };
        var window = new MainWindow { WindowStartupLocation = System.Windows.WindowStartupLocation.Manual, Left = -20000, Top = 0, ShowActivated = false, ShowInTaskbar = false };
        window.Show();
        // ButtonBase.OnClick is protected, so reflection is used to fire a real click without
        // mouse input. Exceptions thrown inside it arrive wrapped by Invoke, which is why the
        // handlers below log InnerException when there is one.
        var onClick = typeof(System.Windows.Controls.Primitives.ButtonBase).GetMethod("OnClick",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        var projects = new List<(string Name, Func<VideoProject> Make)>
        {
            ("praatvideo", () => DemoForKind(ProjectKind.Praatvideo)),
            ("lange video", () => DemoForKind(ProjectKind.LangeVideo)),
            ("clip", () => DemoForKind(ProjectKind.Clip)),
            ("audiogram", () => DemoForKind(ProjectKind.Audiogram)),
            ("versvideo", DemoVerse),
            ("sjabloonvideo", () => VideoProject.NewMotion(MotionTemplates.Find("Zacht licht")!)),
            ("foto-dump", () => VideoProject.NewMotion(MotionTemplates.Find("Foto-dump")!)),
        };
        // Every pair of the seven project factories and every OutputFormat value gets a fresh
        // project, so one combination's changes never reach the next.
        foreach (var (name, make) in projects)
        foreach (OutputFormat format in Enum.GetValues(typeof(OutputFormat)))
        {
            var p = make();
            p.Style.Format = format;
            // If a combination cannot be opened, its tabs are skipped and the loop moves to the
            // next pair.
            try { window.OpenProject(p); } catch (Exception ex) { Note($"{name} {format} openen", ex); continue; }
            foreach (MainWindow.Tab tab in Enum.GetValues(typeof(MainWindow.Tab)))
            {
                var where = $"{name} {format} {tab}";
                try
                {
                    window.ShowTabForScreenshot(tab, false);
                    panels++;
                    // The toggles are copied to a list first because clicks may rebuild the panel
                    // while the loop runs. At most 60 are clicked, and each await lets queued
                    // dispatcher work run between clicks.
                    foreach (var b in window.PanelToggles().ToList().Take(60))
                    {
                        onClick.Invoke(b, null);
                        clicks++;
                        await Task.Delay(1);
                    }
                }
                catch (Exception ex)
                {
                    Note(where, ex.InnerException ?? ex);
                }
            }
        }
        try
        {
            // The overview, with search and every kind filter on, off, and the sort order flipped.
            if (Directory.Exists(ProjectStore.Folder)) Directory.Delete(ProjectStore.Folder, true);
            foreach (var (name, make) in projects)
                for (int i = 0; i < 2; i++)
                {
                    var p = make();
                    p.Name = $"{name} {i + 1}";
                    ProjectStore.Save(p);
                }
            window.ShowHomeForTest();
            panels++;
            // Each box gets text that should match ("vers"), text that likely matches nothing, and
            // then empty text.
            foreach (var box in window.HomeTextBoxes().ToList()) { box.Text = "vers"; box.Text = "xyz"; box.Text = ""; }
            foreach (var b in window.HomeToggles().ToList()) { onClick.Invoke(b, null); clicks++; }
        }
        catch (Exception ex) { Note("overzicht", ex.InnerException ?? ex); }
        // A new project with every gallery template and every mode, to see the gallery page.
        var motion = VideoProject.NewMotion(MotionTemplates.All[0]);
        window.OpenProject(motion);
        foreach (var t in MotionTemplates.All)
        {
            try
            {
                motion.UseMotionTemplate(t);
                window.ShowTabForScreenshot(MainWindow.Tab.Vakjes, false);
                panels++;
                foreach (var c in window.PanelCombos().ToList().Take(30))
                {
                    // Moves each combo box one step on and wraps around: with 4 items, index 3
                    // goes to 0. Math.Max(1, …) keeps the modulo from dividing by zero when a
                    // combo box has no items.
                    c.SelectedIndex = (c.SelectedIndex + 1) % Math.Max(1, c.Items.Count);
                    clicks++;
                    await Task.Delay(1);
                }
                window.ShowTabForScreenshot(MainWindow.Tab.Vakjes, false);
            }
            catch (Exception ex) { Note("sjabloon " + t.Name, ex); }
        }
        // Undoes up to 60 times and stops at the first exception, so that one failure is counted
        // only once.
        for (int i = 0; i < 60; i++)
        {
            try { window.UndoForTest(); } catch (Exception ex) { Note("ongedaan maken", ex); break; }
        }
        // Every template with photos in it, drawn to an actual file.
        foreach (var (name, format) in new[] { ("Filmisch", OutputFormat.Liggend), ("Kampweek", OutputFormat.Vierkant), ("Vers in beeld", OutputFormat.Liggend) })
        {
            try
            {
                var p = VideoProject.NewMotion(MotionTemplates.Find(name)!);
                p.Style.Format = format;
                // The given files replace the template's existing media slots in order, and any
                // files beyond those slots are appended.
                for (int i = 0; i < media.Length; i++)
                {
                    if (i < p.Motion.Media.Count) p.Motion.Media[i] = media[i];
                    else p.Motion.Media.Add(media[i]);
                }
                p.UseMotionTemplate(MotionTemplates.Find(name)!);
                var clock = System.Diagnostics.Stopwatch.StartNew();
                await Pipeline.RenderMotionAsync(p);
                log.AppendLine($"Gemaakt: {name} {format} → {p.OutputVideo} ({p.RenderedLength.TotalSeconds:0.0} s, in {clock.Elapsed.TotalSeconds:0} s)");
            }
            catch (Exception ex) { Note($"maken {name} {format}", ex); }
        }
        window.Close();
        // The summary line is inserted at the top once the final counts are known.
        log.Insert(0, $"{panels} tabbladen opgebouwd, {clicks} keuzeknoppen aangeklikt, {errors} fouten.\n\n");
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "BeeldKist-uitest.txt"), log.ToString());
        // Exit code 1 if anything at all was noted.
        return errors == 0 ? 0 : 1;
    }

    private static VideoProject DemoVerse()
    {
        // Built from the third built-in template and given a fixed reference, translation, text
        // and Windows voice.
        var p = VideoProject.NewVerse(Templates.BuiltIn[2]);
        p.Name = "Johannes 3:16";
        p.Verse.Reference = "Johannes 3:16";
        p.Verse.Translation = "HSV";
        p.Verse.Text = "Want zo lief heeft God de wereld gehad, dat Hij Zijn eniggeboren Zoon gegeven heeft, opdat ieder die in Hem gelooft, niet verloren gaat, maar eeuwig leven heeft.";
        p.Verse.Voice = VoiceMode.Windows;
        return p;
    }

    private static VideoProject DemoProject()
    {
        var text = "Weet je wat het betekent om echt vrij te zijn? eh Veel mensen denken dat geloof een lijst met regels is. Maar Jezus zegt in Johannes 8 vers 36 iets heel anders. Als de Zoon u vrijmaakt, zult u werkelijk vrij zijn. Hij brak de ketenen voor jou, niet omdat jij het verdiende, maar omdat Hij van je houdt.";
        var words = new List<Word>();
        // Each word lasts 0.32 s. The next word starts 0.38 s later, or 1.6 s later after a word
        // ending in '.' or '?'. So "Weet" runs 0.4–0.72 and "je" starts at 0.78, while "zijn?"
        // (index 9) starts at 3.82 and "eh" at 5.42. The two silences below sit near these first
        // sentence gaps.
        double t = 0.4;
        foreach (var raw in text.Split(' '))
        {
            words.Add(new Word { Start = TimeSpan.FromSeconds(t), End = TimeSpan.FromSeconds(t + 0.32), Text = raw });
            t += raw.EndsWith('.') || raw.EndsWith('?') ? 1.6 : 0.38;
        }
        // The length of the recording is half a second past the point after the last word.
        var duration = TimeSpan.FromSeconds(t + 0.5);
        var silences = new List<Silence>
        {
            new() { Pause = new TimeRange(TimeSpan.FromSeconds(3.8), TimeSpan.FromSeconds(5.3)),
                    Cut = new TimeRange(TimeSpan.FromSeconds(4.0), TimeSpan.FromSeconds(5.2)) },
            new() { Pause = new TimeRange(TimeSpan.FromSeconds(9.7), TimeSpan.FromSeconds(11.4)),
                    Cut = new TimeRange(TimeSpan.FromSeconds(9.9), TimeSpan.FromSeconds(11.3)) },
        };
        CutPlanner.MarkFillers(words);
        var p = new VideoProject
        {
            Input = "Vrij in Christus.mp4",
            Name = "Vrij in Christus",
            Info = new MediaInfo(1920, 1080, duration, true, true),
            Words = words,
            Silences = silences,
            Track = new CropTrack
            {
                Moves = [(TimeSpan.Zero, 940)],
                FramesChecked = 1, FramesWithFace = 1,
            },
            Style = Templates.BuiltIn[0].Clone(),
            Title = "Weet je wat het betekent om echt vrij te zijn?",
            OutputVideo = Path.Combine(Paths.OutputFolder, "Vrij in Christus - TikTok.mp4"),
        };
        // Matching is case-sensitive: "vrij" and "vrijmaakt," are emphasised, but "Vrij" would not
        // be.
        foreach (var w in words.Where(w => w.Text.StartsWith("ketenen") || w.Text.StartsWith("vrij")))
            w.Emphasis = true;
        // The text must contain "Zoon" as a separate word with at least two words on each side, or
        // the indexing below throws. With the current text the insert runs from the start of "Als"
        // to the end of "vrijmaakt,".
        var zon = words.FindIndex(w => w.Text == "Zoon");
        p.Inserts.Add(new Insert { File = "zonsopgang.jpg", Range = new TimeRange(words[zon - 2].Start, words[zon + 2].End) });
        // The rendered fields are set to the current plan, content key, style and title, so the
        // demo matches its own last render.
        p.RenderedPlan = p.Plan;
        p.RenderedContent = p.ContentKey;
        p.RenderedStyle = p.Style.Clone();
        p.RenderedTitle = p.Title;
        return p;
    }

    internal static VideoProject DemoForKind(ProjectKind kind)
    {
        // Kind is set on the DemoProject first; only the audiogram case replaces the whole
        // project.
        var p = DemoProject();
        p.Kind = kind;
        if (kind == ProjectKind.Audiogram)
        {
            // Sound only: no picture, no face to follow.
            p = new VideoProject
            {
                Input = p.Input,
                Name = "Audiogram",
                Info = new MediaInfo(0, 0, p.Info.Duration, false, true),
                Words = p.Words,
                Silences = p.Silences,
                Track = null,
                Style = Templates.Find("Audiogram · Preek")!.Clone(),
                Kind = ProjectKind.Audiogram,
            };
        }
        return p;
    }
}
