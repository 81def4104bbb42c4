/*
 * Builds the clip cards, the publish panel and the cover-photo section of the main window, and
 * runs the window's background work. A clip card's buttons depend on whether the suggestion is
 * linked to a clip project and on the state of that project's latest render job. Making a clip
 * creates a vertical project, links it by ProjectId, saves the parent and queues a render. Render
 * jobs go into the shared jobs list, which one pump drains in order, and heavy assistant work
 * shares the same Heavy semaphore. QueueChanged refreshes the queue label and rebuilds the home or
 * clips view, so cards follow job state as it changes.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BeeldKist.Core;

namespace BeeldKist.Ui;

partial class MainWindow
{
    /// <summary>
    /// Appends one card for a suggestion to Panel. If no clip project exists yet, it offers to make
    /// one. If the latest job for that project is not done, it shows "In de wachtrij" or a
    /// percentage. Otherwise it offers to open the clip, and adds the job's error text when its
    /// state starts with "Mislukt".
    /// </summary>
    void ClipCard(VideoProject parent, ClipSuggestion clip)
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(8), Padding = new Thickness(16, 12, 16, 12), Margin = new Thickness(0, 10, 0, 0),
        };
        // A resource reference keeps the background following PanelBrush if that resource is
        // replaced later, unlike a one-time FindResource.
        card.SetResourceReference(Border.BackgroundProperty, "PanelBrush");

        var body = new StackPanel();
        card.Child = body;
        body.Children.Add(new TextBlock { Text = clip.Title, FontSize = 15, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        // The duration is rounded to whole seconds, so 29.6 s reads "30 sec". The reason is
        // appended only when Why is not empty.
        body.Children.Add(new TextBlock
        {
            Text = Assistant.Clock(clip.Range.Start) + " – " + Assistant.Clock(clip.Range.End) + " · " + clip.Range.Duration.TotalSeconds.ToString("0") + " sec"
                   + (clip.Why.Length > 0 ? " · " + clip.Why : ""),
            Style = (Style)FindResource("Muted"), FontSize = 12, Margin = new Thickness(0, 2, 0, 8),
        });

        var actions = new WrapPanel { Margin = new Thickness(-3, 0, 0, 0) };
        actions.Children.Add(Button("Bekijken", "Naar dit stuk in de video", () => SeekTo(clip.Range.Start)));

        // LastOrDefault takes the most recent job for the project, so a newer render's state
        // replaces an older failed one.
        var job = jobs.LastOrDefault(j => j.ProjectId == clip.ProjectId);
        if (clip.ProjectId == null)
            actions.Children.Add(Button("Clip maken", "Als TikTok-video laten maken (op de achtergrond)", () => MakeClip(clip)));
        else if (job is { Done: false })
            actions.Children.Add(new TextBlock
            {
                Text = job.State == "Wacht" ? "In de wachtrij" : $"Bezig · {job.Progress:0%}",
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0),
                Foreground = (System.Windows.Media.Brush)FindResource("AccentBrush"),
            });
        else
        {
            actions.Children.Add(Button("Clip openen", "De clip openen om te knippen, de stijl aan te passen of te plaatsen", () =>
            {
                // The project is loaded from the store at click time. If Load returns null, the
                // click does nothing.
                var made = ProjectStore.Load(clip.ProjectId!.Value);
                if (made != null) OpenProject(made);
            }));
            if (job != null && job.State.StartsWith("Mislukt"))
                actions.Children.Add(new TextBlock
                {
                    Text = job.State, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0),
                    Foreground = (System.Windows.Media.Brush)FindResource("ErrorBrush"), TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 360,
                });
        }

        body.Children.Add(actions);
        Panel.Children.Add(card);
    }

    /// <summary>
    /// Needs an open project. The template from settings is used only if it is vertical (Staand);
    /// otherwise BuiltIn[0] is used. The link is stored and the parent saved before the render is
    /// queued, and the panel is rebuilt afterwards so the card shows the queued state.
    /// </summary>
    void MakeClip(ClipSuggestion clip)
    {
        if (project == null) return;
        var style = Templates.Find(App.Settings.Template);
        if (style.Format != OutputFormat.Staand) style = Templates.BuiltIn[0];
        var made = Pipeline.MakeClip(project, clip, style);
        clip.ProjectId = made.Id;
        ProjectStore.Save(project);
        EnqueueRender(made);
        BuildClipsPanel();
    }

    /// <summary>The word cards the user has chosen, as a clip: from the first picked word
    /// to the last, padded just a little.</summary>
    void OnClipFromSelection(object sender, RoutedEventArgs e)
    {
        if (project == null) return;
        var words = SelectedPieces().Where(p => p.Word != null).Select(p => p.Word!).ToList();
        if (words.Count == 0) return;

        // Title: the first six words with trailing commas and periods trimmed and the first letter
        // capitalised. For example, "en toen zei hij," becomes "En toen zei hij". An empty result
        // falls back to "Clip".
        var title = string.Join(" ", words.Take(6).Select(w => w.Text)).TrimEnd(',', '.');
        var clip = new ClipSuggestion
        {
            Title = title.Length > 0 ? char.ToUpper(title[0]) + title[1..] : "Clip",
            Range = new TimeRange(words[0].Start - TimeSpan.FromSeconds(0.1), words[^1].End + TimeSpan.FromSeconds(0.3)),
            Why = "zelf gekozen",
        };
        project.Clips.Add(clip);
        // Keeps project.Clips ordered by start time after the new clip is added.
        project.Clips.Sort((a, b) => a.Range.Start.CompareTo(b.Range.Start));
        MakeClip(clip);
        ShowTab(Tab.Clips);
    }

    void SeekTo(TimeSpan inRecording)
    {
        // Recording time is mapped to output time through the rendered plan, clamped, and then to
        // a player position. Nothing happens without a rendered plan or a loaded video.
        var plan = project?.RenderedPlan;
        if (plan == null || Player.Source == null) return;
        Player.Position = InVideo(plan.ToOutputClamped(inRecording));
        UpdateTime();
        HighlightPlaying();
    }

    /// <summary>Texts to paste in TikTok and YouTube, with a copy button next to each one.
    /// They are editable: the box is the source of truth at posting time.</summary>
    void BuildPublishPanel()
    {
        // The panel is rebuilt from nothing on every call. Fields are filled in only when they are
        // empty, so a rebuild keeps the user's edits.
        Panel.Children.Clear();
        if (project is not { } p) return;
        var youtube = p.Style.Format == OutputFormat.Liggend;

        // For a template project with no title yet, the first non-blank motion text becomes the
        // title and all texts joined become the description. Default hashtags are set even when
        // every text is blank.
        if (p.Motion is { } motionProject && p.Publish.Title.Length == 0)
        {
            var motionTexts = motionProject.Texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()).ToList();
            if (motionTexts.Count > 0)
            {
                p.Publish.Title = motionTexts[0];
                if (p.Publish.Description.Length == 0)
                    p.Publish.Description = string.Join(" ", motionTexts);
            }
            if (p.Publish.Hashtags.Length == 0)
                p.Publish.Hashtags = "#geloof #bijbel #jezus #christelijk";
        }

        Section("TEKSTEN BIJ HET PLAATSEN", "Titel, beschrijving en hashtags om te plakken in TikTok of YouTube. Je kunt alles zelf aanpassen.", true);

        // Suggestions are offered only with a language model and a recording. While any assistant
        // job runs, a hint replaces the button.
        if (Assistant.FindModel() != null && !p.WithoutRecording)
        {
            if (assistantBusy != null)
            {
                Hint(assistantBusy + "…");
            }
            else
            {
                var suggest = Button("Laat voorstellen", "De assistent schrijft een voorstel op basis van wat je zegt",
                    () => RunAssistant("Teksten schrijven", async ct =>
                    {
                        // For landscape output, chapters are found first when missing because
                        // WriteTextsAsync takes them. Its result replaces p.Publish completely,
                        // including edits.
                        if (youtube && p.Chapters.Count == 0)
                            p.Chapters = await Assistant.FindChaptersAsync(p.Words, p.Plan, ct);
                        p.Publish = await Assistant.WriteTextsAsync(p.Words, youtube, p.Chapters, ct);
                    }, heavy: true));
                if (p.Publish.Title.Length == 0) suggest.Style = (Style)FindResource("PrimaryButton");
                Row(suggest);
            }
        }
        else if (p.Kind == ProjectKind.Versvideo && p.Publish.Title.Length == 0 && p.Verse is { Reference.Length: > 0 } vv)
        {
            p.Publish.Title = vv.Reference;
            p.Publish.Description = $"“{vv.Text}” – {vv.Reference} ({vv.Translation})";
            p.Publish.Hashtags = "#bijbel #bijbeltekst #geloof #jezus #hoop";
        }
        // assistantError stays visible across rebuilds until the next RunAssistant clears it.
        if (assistantError != null) Error(assistantError);

        TextField("Titel", p.Publish.Title, t => p.Publish.Title = t, multiline: false);
        TextField("Beschrijving", p.Publish.Description, t => p.Publish.Description = t, multiline: true);
        TextField("Hashtags", p.Publish.Hashtags, t => p.Publish.Hashtags = t, multiline: false);

        // Only non-empty parts are joined, with a blank line between them. A title plus hashtags
        // gives "T\n\nH".
        Row(Button("Alles kopiëren", "Titel, beschrijving en hashtags samen naar het klembord", () =>
            CopyText(string.Join("\n\n", new[] { p.Publish.Title, p.Publish.Description, p.Publish.Hashtags }.Where(t => t.Length > 0)))));

        if (youtube && p.Chapters.Count > 0)
        {
            Section("HOOFDSTUKKEN", "Staan ook onderaan de beschrijving; YouTube maakt er vanzelf hoofdstukken van.");
            foreach (var chapter in p.Chapters)
                Panel.Children.Add(new TextBlock { Text = Assistant.Clock(chapter.Start) + "  " + chapter.Title, Margin = new Thickness(0, 2, 0, 2) });
        }

        if (!p.WithoutRecording && p.Info.HasVideo) BuildCoverSection(p);

        if (p.ExtraOutputs.Count > 0)
        {
            Section("OOK GEMAAKT", "Dezelfde video in andere formaten (in dezelfde map).");
            foreach (var file in p.ExtraOutputs)
                Panel.Children.Add(new TextBlock { Text = Path.GetFileName(file), Margin = new Thickness(0, 2, 0, 2), ToolTip = file });
        }

        Section("PLANNING", "Wanneer wil je deze video plaatsen? Op het overzicht zie je wat er vandaag en binnenkort klaarstaat.");
        // Offers "Geen datum" plus eight days, today through today+7. candidate is declared inside
        // the loop, so each button captures its own date.
        var day = Row(Choice("Geen datum", p.PlannedFor == null, () => p.PlannedFor = null));
        for (var i = 0; i < 8; i++)
        {
            var candidate = DateTime.Today.AddDays(i);
            var label = i == 0 ? "Vandaag" : i == 1 ? "Morgen" : candidate.ToString("ddd d MMM", Dutch);
            day.Children.Add(Choice(label, p.PlannedFor?.Date == candidate, () => p.PlannedFor = candidate));
        }

        // A date further ahead matches no button, so it is shown as a hint instead.
        if (p.PlannedFor is { } planned && planned.Date > DateTime.Today.AddDays(7))
            Hint("Gepland op " + planned.ToString("dddd d MMMM", Dutch) + ".");

        Row(Chip("Geplaatst", p.Posted, v => p.Posted = v));

        Section("PLAATSEN", youtube
            ? "Open YouTube Studio, kies “Maken” > “Video's uploaden” en kies de video. Plak de titel en beschrijving. Het .srt-bestand naast de video kun je als ondertitels toevoegen."
            : "Zet de video op je telefoon (of gebruik tiktok.com/upload op de computer), kies hem in TikTok en plak de beschrijving met hashtags.");
        // Row returns the panel it adds, so the site button lands in the same row as "Map openen".
        Row(Button("Map openen", "Laat de video zien in Verkenner", () => OnOpenFolder(this, new RoutedEventArgs())))
            .Children.Add(youtube
                ? Button("YouTube Studio openen", "Opent studio.youtube.com in je browser", () => OpenUrl("https://studio.youtube.com"))
                : Button("TikTok openen", "Opent tiktok.com/upload in je browser", () => OpenUrl("https://www.tiktok.com/upload")));
    }

    // The cover photo: a still to upload with the clip, one for TikTok and one for YouTube.

    void BuildCoverSection(VideoProject p)
    {
        Section("OMSLAGFOTO", "Zet de video stil op een mooi moment (je gezicht, een sprekend beeld) en kies “Omslag maken”. Je krijgt er een voor TikTok en een voor YouTube (1280×720).");

        // coverTitle is a field set once and then kept across rebuilds. It starts from the publish
        // title, or the project title when that is empty, and the text box writes back to it.
        coverTitle ??= p.Publish.Title.Length > 0 ? p.Publish.Title : p.Title;
        var title = new TextBox { Text = coverTitle, Margin = new Thickness(0, 4, 0, 6) };
        title.TextChanged += (_, _) => coverTitle = title.Text;
        Panel.Children.Add(title);

        // Running cover work is recognised by the label it was started with in RunAssistant.
        if (assistantBusy == "Omslag maken") Hint("Bezig met de omslag…");
        else Row(Button("Omslag maken van dit moment", "Het beeld waar de speler nu staat", () =>
        {
            if (p.OutputVideo == null || Player.Source == null) return;
            // The position is captured at click time. heavy: false means the cover is made without
            // waiting for a running render.
            var moment = Player.Position;
            RunAssistant("Omslag maken", async ct => await Pipeline.MakeCoverAsync(p, moment, coverTitle ?? "", ct), heavy: false);
        }));

        var row = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        // Only covers still on disk are shown. OnLoad reads the whole file during EndInit.
        // DecodePixelHeight decodes at 220 px rather than full size, for display at 180. A click
        // opens Explorer with the file selected.
        foreach (var file in p.Covers.Where(File.Exists))
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(file);
            bitmap.DecodePixelHeight = 220;
            bitmap.EndInit();
            var image = new Image
            {
                Source = bitmap, Height = 180, Margin = new Thickness(0, 0, 10, 0),
                ToolTip = file, Cursor = System.Windows.Input.Cursors.Hand,
            };
            image.MouseLeftButtonUp += (_, _) => Process.Start("explorer.exe", "/select,\"" + file + "\"");
            row.Children.Add(new Border { CornerRadius = new CornerRadius(6), ClipToBounds = true, Child = image });
        }
        if (row.Children.Count > 0) Panel.Children.Add(row);
    }

    void TextField(string label, string value, Action<string> set, bool multiline)
    {
        var header = new DockPanel { Margin = new Thickness(0, 12, 0, 4) };
        // The button starts with an empty action. Its real handler is attached once the box exists
        // and copies the box's current text, not the initial value.
        var copy = Button("Kopiëren", label + " naar het klembord", () => { });
        copy.Padding = new Thickness(10, 2, 10, 2);
        copy.FontSize = 12;
        // The button is docked right and added before the label, so the label fills the remaining
        // width.
        DockPanel.SetDock(copy, Dock.Right);
        header.Children.Add(copy);
        header.Children.Add(new TextBlock { Text = label, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center });
        Panel.Children.Add(header);

        var box = new TextBox { Text = value, TextWrapping = TextWrapping.Wrap, AcceptsReturn = multiline };
        if (multiline) { box.MinHeight = 110; box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto; }
        // Each keystroke writes through the setter and schedules a save.
        box.TextChanged += (_, _) => { set(box.Text); SaveSoon(); };
        copy.Click += (_, _) => CopyText(box.Text);
        Panel.Children.Add(box);
    }

    /// <summary>
    /// Any clipboard failure is ignored, and nothing is copied.
    /// </summary>
    void CopyText(string text) { try { Clipboard.SetText(text); } catch { } }

    static void OpenUrl(string url)
    {
        // UseShellExecute is required on .NET Core for a URL to open in the default browser.
        // Failures are ignored.
        try { Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
    }

    void Error(string text)
    {
        var block = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, FontSize = 12, Margin = new Thickness(0, 4, 0, 8) };
        // The resource reference keeps the text following ErrorBrush.
        block.SetResourceReference(TextBlock.ForegroundProperty, "ErrorBrush");
        Panel.Children.Add(block);
    }

    // The assistant runs one job at a time; heavy work also waits for the render queue.

    async void RunAssistant(string what, Func<CancellationToken, Task> work, bool heavy = true, bool needsModel = false)
    {
        // Returns silently while another assistant job runs or with no project open, so only one
        // assistant job runs at a time.
        if (assistantBusy != null || project == null) return;
        // Work for the language model says so at once when there is none, instead of waiting its turn first.
        if (needsModel && Assistant.FindModel() == null)
        {
            assistantError = what + " lukte niet: er is nog geen taalmodel. Download het op het overzicht, onder “Nog klaarzetten”.";
            BuildPanel();
            return;
        }
        // The project is captured so the save targets the project that started the work. The panel
        // is rebuilt only if that project is still open.
        var p = project;
        assistantBusy = what;
        assistantError = null;
        BuildPanel();
        QueueLabel.Text = what + "…";
        QueueButton.Visibility = Visibility.Visible;
        // Heavy work queues behind a running render or heavy job. The label set above shows what
        // is waiting. If work throws, the project is not saved.
        if (heavy) await Heavy.WaitAsync();
        try
        {
            await work(appClosing.Token);
            ProjectStore.Save(p);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { assistantError = what + " lukte niet: " + ex.Message; }
        finally
        {
            if (heavy) Heavy.Release();
            assistantBusy = null;
            // QueueChanged overwrites the label and visibility that were set above, now from the
            // jobs list.
            QueueChanged();
        }
        if (project == p) BuildPanel();
    }

    /// <summary>
    /// A copy, so callers can enumerate it while the pump changes job states.
    /// </summary>
    internal List<Job> QueueSnapshot() => jobs.ToList();

    internal void Enqueue(Job job)
    {
        jobs.Add(job);
        QueueChanged();
        // Starts the pump without awaiting it. If one is already draining, it picks the new job up
        // because it rescans the list each round.
        _ = PumpAsync();
    }

    async Task PumpAsync()
    {
        // A second call while the loop runs returns at once. The finally block resets the flag so
        // a later Enqueue can start it again.
        if (pumping) return;
        pumping = true;
        try
        {
            while (true)
            {
                // The first waiting job in list order runs next, so jobs run first-in first-out.
                // It is marked "Bezig" while it still waits for the Heavy semaphore.
                var job = jobs.FirstOrDefault(j => j.State == "Wacht");
                if (job == null) break;
                job.State = "Bezig";
                QueueChanged();
                // If cancelled while waiting, the exception skips the inner finally, so a
                // semaphore that was never taken is not released. The outer catch ends the loop.
                await Heavy.WaitAsync(appClosing.Token);
                try
                {
                    // Progress reports update the job and refresh the queue display on each
                    // report.
                    var progress = new Progress<double>(f => { job.Progress = f; QueueChanged(); });
                    await job.Work(progress, appClosing.Token);
                    job.State = "Klaar";
                }
                catch (OperationCanceledException) { return; }
                catch (Exception ex) { job.State = "Mislukt: " + ex.Message; }
                finally { Heavy.Release(); }
                QueueChanged();
            }
        }
        catch (OperationCanceledException) { }
        finally { pumping = false; }
    }

    void QueueChanged()
    {
        // Example: a job running at 42% with two waiting reads "Name · 42% · nog 2". With none
        // running and three waiting, it reads "3 in de wachtrij".
        var running = jobs.FirstOrDefault(j => j.State == "Bezig");
        var waiting = jobs.Count(j => j.State == "Wacht");
        QueueButton.Visibility = running != null || waiting > 0 ? Visibility.Visible : Visibility.Collapsed;
        QueueLabel.Text = running == null
            ? $"{waiting} in de wachtrij"
            : $"{running.Label} · {running.Progress:0%}" + (waiting > 0 ? $" · nog {waiting}" : "");
        // The home view is rebuilt when visible. Otherwise only an open clips tab is rebuilt, so
        // its cards show new job states.
        if (StartView.Visibility == Visibility.Visible)
        {
            BuildHome();
            return;
        }
        if (ResultView.Visibility == Visibility.Visible && currentTab == Tab.Clips) BuildClipsPanel();
    }

    internal void EnqueueRender(VideoProject p)
    {
        // The project is saved before its job is queued, and saved again after rendering so what
        // the render stores in p is kept.
        ProjectStore.Save(p);
        Enqueue(new Job
        {
            Label = p.Name,
            ProjectId = p.Id,
            Work = async (progress, ct) =>
            {
                var stages = new Progress<StageProgress>(s =>
                {
                    // Only the Video stage fraction feeds job progress, so the percentage stays
                    // unchanged during other stages.
                    if (s.Stage == Stage.Video) progress.Report(s.Fraction);
                });
                if (p.Kind == ProjectKind.Versvideo) await Pipeline.RenderVerseAsync(p, stages, ct);
                else if (p.Kind == ProjectKind.Sjabloonvideo) await Pipeline.RenderMotionAsync(p, stages, ct);
                else await Pipeline.RenderAsync(p, stages, ct);
                ProjectStore.Save(p);
            },
        });
    }

    /// <summary>
    /// Picks the opening tab from the project kind. No project or another kind gives Tab.Tekst.
    /// </summary>
    Tab FirstTab => project?.Kind switch
    {
        ProjectKind.Versvideo => Tab.Vers,
        ProjectKind.Sjabloonvideo => Tab.Vakjes,
        _ => Tab.Tekst,
    };
}
