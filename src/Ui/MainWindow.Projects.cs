/*
 * Builds the WPF rows for the saved project list and the upcoming-posts list, and a few small
 * styled helper controls. It also runs the inbox folder, where each new video or audio file
 * becomes a background job. That job waits for the copy to finish, analyses and renders the file,
 * moves it to the "Verwerkt" folder and saves the project. The last part builds the motion
 * template gallery panel. It keeps the browsed template, the category and the search text in
 * window fields, so each rebuild through ShowResult or BuildPanel shows the same state.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using BeeldKist.Core;

namespace BeeldKist.Ui;

public partial class MainWindow
{
    // -- Project tegel --------------------------------------------------------
    private UIElement ProjectRow(VideoProject p)
    {
        // Three columns: a 34-pixel icon column, a star column for name and details that takes the
        // remaining width, and an auto-sized column for the delete button.
        var grid = new Grid { Margin = new Thickness(0, 0, 0, 0) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var icon = new TextBlock
        {
            Text = p.Kind switch { ProjectKind.LangeVideo => "\uE7F4", ProjectKind.Clip => "\uE8C6", ProjectKind.Versvideo => "\uE82D", _ => "\uE714" },
            FontFamily = (FontFamily)FindResource("IconFont"),
            FontSize = 16,
            VerticalAlignment = VerticalAlignment.Center
        };
        // A resource reference, not a copied brush, so the icon follows a later change of
        // AccentBrush.
        icon.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        grid.Children.Add(icon);

        var texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(texts, 1);
        texts.Children.Add(new TextBlock
        {
            Text = p.Name.Length > 0 ? p.Name : "Video", FontSize = 14, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis
        });

        // Any kind not listed, including the default, is labelled "Praatvideo", so a new
        // ProjectKind value shows up under that label until it gets its own case.
        string kind = p.Kind switch
        {
            ProjectKind.LangeVideo => "Lange video",
            ProjectKind.Clip => "Clip",
            ProjectKind.Versvideo => "Versvideo",
            ProjectKind.Audiogram => "Audiogram",
            ProjectKind.Sjabloonvideo => "Sjabloonvideo",
            _ => "Praatvideo"
        };
        // The detail line is joined with " · ", for example "Clip · <length> · 3 mrt · nog geen
        // video". The length appears only when it is above zero, and "geplaatst" takes precedence
        // over a planned date.
        var details = new List<string> { kind };
        if (p.Length > TimeSpan.Zero) details.Add(Assistant.Clock(p.Length));
        details.Add(p.Created.ToString("d MMM", Dutch));
        if (p.Posted) details.Add("geplaatst");
        else if (p.PlannedFor is { } plan) details.Add("gepland " + (plan.Date == DateTime.Today ? "vandaag" : plan.ToString("ddd d MMM", Dutch)));
        // Checks both that a path is set and that the file is still on disk, so a render that was
        // moved or removed also counts as having no video.
        if (p.OutputVideo is null || !File.Exists(p.OutputVideo)) details.Add("nog geen video");

        texts.Children.Add(new TextBlock { Text = string.Join(" · ", details), Style = (Style)FindResource("Muted"), FontSize = 12, TextWrapping = TextWrapping.NoWrap });
        grid.Children.Add(texts);

        var delete = new Button
        {
            Content = new TextBlock { Text = "\uE74D", FontFamily = (FontFamily)FindResource("IconFont"), FontSize = 13 },
            Style = (Style)FindResource("ToolButton"),
            ToolTip = "Uit de lijst halen (de video zelf blijft in Video's\\BeeldKist staan)",
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(8, 6, 8, 6)
        };
        delete.Click += (_, e) =>
        {
            // The delete button sits inside the row button, and Click bubbles. Without Handled,
            // the same click would also open the project.
            e.Handled = true;
            if (MessageBox.Show(this, $"“{p.Name}” uit de lijst halen? De video zelf blijft staan.",
                    "BeeldKist", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
            // Only the list entry is removed, as the tooltip says. BuildHome then rebuilds the
            // home view so the row disappears.
            ProjectStore.Delete(p);
            BuildHome();
        };
        Grid.SetColumn(delete, 2);
        grid.Children.Add(delete);

        var row = new Button
        {
            Content = grid,
            Style = (Style)FindResource("ToolButton"),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(8, 8, 4, 8),
            Margin = new Thickness(-8, 0, 0, 2),
            ToolTip = "Openen"
        };
        // Reloads by Id so the latest saved state opens rather than the copy captured when the row
        // was built. If the store returns null, it falls back to that captured copy.
        row.Click += (_, _) => OpenProject(ProjectStore.Load(p.Id) ?? p);
        return row;
    }

    private UIElement PlannedRow(VideoProject p)
    {
        // Callers must pass only projects with a PlannedFor value; the null-forgiving operator
        // throws otherwise.
        var date = p.PlannedFor!.Value.Date;
        // Past dates read "Te laat · <short date>", today reads "Vandaag" and tomorrow "Morgen".
        // Anything later gets the full weekday name in the Dutch culture.
        string when = date < DateTime.Today ? "Te laat · " + date.ToString("ddd d MMM", Dutch)
            : date == DateTime.Today ? "Vandaag"
            : date == DateTime.Today.AddDays(1) ? "Morgen"
            : date.ToString("dddd d MMM", Dutch);

        var texts = new StackPanel();
        var whenBlock = new TextBlock { Text = when, FontSize = 12, FontWeight = FontWeights.SemiBold };
        // Overdue and today's items use the accent colour; future items stay muted.
        whenBlock.SetResourceReference(TextBlock.ForegroundProperty, date <= DateTime.Today ? "AccentBrush" : "MutedBrush");
        texts.Children.Add(whenBlock);
        texts.Children.Add(new TextBlock { Text = p.Name, FontSize = 14, TextTrimming = TextTrimming.CharacterEllipsis });

        var row = new Button
        {
            Content = texts,
            Style = (Style)FindResource("ToolButton"),
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(8, 6, 8, 6),
            Margin = new Thickness(-8, 0, 0, 2)
        };
        // Opens the project and then switches to the Plaatsen tab, because this list is about
        // posting.
        row.Click += (_, _) => { OpenProject(ProjectStore.Load(p.Id) ?? p); ShowTab(Tab.Plaatsen); };
        return row;
    }

    // -- Kleine onderdelen ----------------------------------------------------
    private TextBlock Header(string text, double top = 0)
    {
        // The top argument sets only the space above. The 8-pixel bottom margin is fixed, so
        // consecutive headers keep the same gap to their content.
        var b = new TextBlock { Text = text };
        b.Style = (Style)FindResource("PanelHeader");
        b.Margin = new Thickness(0, top, 0, 8);
        return b;
    }

    private TextBlock MutedText(string text)
    {
        var b = new TextBlock { Text = text };
        b.Style = (Style)FindResource("Muted");
        b.Margin = new Thickness(0, 0, 0, 6);
        return b;
    }

    private Button SmallButton(string text, Action click)
    {
        // The action is wrapped so callers pass a plain Action instead of a routed event handler.
        var b = new Button { Content = text, Style = (Style)FindResource("ActionButton"), Margin = new Thickness(3) };
        b.Click += (_, _) => click();
        return b;
    }

    // -- De inkomendmap -------------------------------------------------------
    private void StartInbox()
    {
        // Disposes any previous watcher first, so calling StartInbox again after a settings change
        // restarts watching cleanly, or stops it when the inbox is off.
        inboxWatcher?.Dispose();
        inboxWatcher = null;
        if (!App.Settings.InboxEnabled) return;

        try
        {
            Directory.CreateDirectory(Paths.InboxFolder);
            // Files already in the folder are queued before the watcher starts. Files dropped
            // while the app was closed are picked up this way.
            foreach (var file in Directory.EnumerateFiles(Paths.InboxFolder))
                QueueInboxFile(file);

            inboxWatcher = new FileSystemWatcher(Paths.InboxFolder) { EnableRaisingEvents = true };
            // Watcher events arrive off the UI thread. BeginInvoke moves them to the dispatcher so
            // inboxSeen and the job queue are only touched there.
            inboxWatcher.Created += (_, e) => Dispatcher.BeginInvoke(() => QueueInboxFile(e.FullPath));
            inboxWatcher.Renamed += (_, e) => Dispatcher.BeginInvoke(() => QueueInboxFile(e.FullPath));
        }
        catch { /* geen rechten of de map is weg: dan gebruiken we de knop */ }
    }

    // Alles wat hier binnenkomt is een opname om te maken: anders dan bij Kies
    // video is er geen vraag, want niemand kijkt ernaar.
    private void QueueInboxFile(string file)
    {
        // The extension is lowercased before the lookup, so ".MP4" is accepted like ".mp4". Any
        // other file in the folder is ignored.
        if (!VideoExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()) && !IsAudio(file)) return;
        if (!inboxSeen.Add(file)) return; // het bestand komt via twee meldingen, niet tweemaal

        // Inbox files always start as Praatvideo. The job turns audio into an Audiogram later.
        EnqueueRecording(file, ProjectKind.Praatvideo, fromInbox: true);
    }

    // Een opname wordt een wachtrij-item: verwerken en uitvoeren, met de voortgang in de melding.
    internal void EnqueueRecording(string file, ProjectKind kind, bool fromInbox = false)
    {
        Enqueue(new Job
        {
            Label = Path.GetFileNameWithoutExtension(file),
            Work = async (progress, ct) =>
            {
                // Inbox files may still be arriving from a copy or a sync, so the job waits before
                // reading them. Recordings picked directly skip this wait.
                if (fromInbox) await WaitUntilCopied(file, ct);
                // This reassigns the captured parameter, so an audio file becomes an Audiogram
                // whatever kind the caller asked for. The template is chosen after this.
                if (IsAudio(file)) kind = ProjectKind.Audiogram;
                var style = TemplateFor(kind);
                IProgress<StageProgress> stages = new Progress<StageProgress>(s =>
                {
                    // Maps each stage onto one overall fraction from 0 to 1. Subtitles take the
                    // 0.05–0.65 band, so Fraction 0.5 reports 0.35. Rendering and any unlisted
                    // stage fill 0.70–1.00.
                    double done = s.Stage switch
                    {
                        Stage.Opname => 0.02,
                        Stage.Ondertitels => 0.05 + 0.6 * s.Fraction,
                        Stage.Gezicht => 0.67,
                        Stage.Knippen => 0.70,
                        _ => 0.70 + 0.30 * s.Fraction
                    };
                    progress.Report(done);
                });

                var project = await Pipeline.AnalyzeAsync(file, style, stages, ct);
                // Set after analysis so the saved project carries the kind decided above, not
                // whatever AnalyzeAsync produced.
                project.Kind = kind;
                await Pipeline.RenderAsync(project, stages, ct);

                if (fromInbox)
                {
                    string doneFolder = Path.Combine(Paths.InboxFolder, "Verwerkt");
                    Directory.CreateDirectory(doneFolder);
                    string target = Path.Combine(doneFolder, Path.GetFileName(file));
                    // If a file with that name was already processed, a timestamp is added before
                    // the extension. For example, "talk.mp4" becomes "talk 20240101-120000.mp4",
                    // so nothing is overwritten.
                    if (File.Exists(target)) target = Path.Combine(doneFolder, $"{Path.GetFileNameWithoutExtension(file)} {DateTime.Now:yyyyMMdd-HHmmss}{Path.GetExtension(file)}");
                    File.Move(file, target);
                    // A new recording under the same name is queued again.
                    inboxSeen.Remove(file);
                    // Points the project at the moved file, because the original inbox path no
                    // longer exists.
                    project.Input = target;
                }
                // Saved only after rendering, and for inbox files after the move. A failed or
                // cancelled job leaves no saved project.
                ProjectStore.Save(project);
            }
        });
    }

    private void NewVerseSeries()
    {
        // A non-null cts means work is running; in that case the action does nothing.
        if (cts is not null) return;

        var projects = SeriesDialog.Ask(this);
        foreach (var p in projects)
            EnqueueRender(p);

        if (projects.Count > 0)
        {
            ShowStart();
            // The start date comes from the first project. If it has no PlannedFor, that part of
            // the sentence is left empty.
            ShowStartMessage($"{projects.Count} versvideo's staan in de wachtrij en zijn ingepland vanaf {projects[0].PlannedFor?.ToString("dddd d MMMM", Dutch)}. Je kunt gewoon doorwerken.", true);
        }
    }

    private static async Task WaitUntilCopied(string file, CancellationToken ct)
    {
        // Starts at -1 so the first reading can never match, and at least two polls a second apart
        // are needed.
        long last = -1;
        for (int i = 0; i < 600; i++)
        {
            try
            {
                // A file that is not there yet throws FileNotFoundException, which is an
                // IOException, so it is retried like a locked file.
                long size = new FileInfo(file).Length;
                // A stable non-zero size alone is not enough; the exclusive open confirms the
                // writer has let go of the file.
                if (size == last && size > 0)
                {
                    using var check = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None);
                    return;
                }
                last = size;
            }
            catch (IOException) { /* nog in gebruik */ }
            // Up to 600 polls one second apart, about ten minutes. After that the loop simply ends
            // and processing goes ahead. Cancellation throws out of the delay.
            await Task.Delay(1000, ct);
        }
    }

    // -- Sjabloon maken -------------------------------------------------------
    private void NewMotionVideo()
    {
        if (cts is not null) return;

        // Every new motion video starts from the first template in the list.
        var project = VideoProject.NewMotion(MotionTemplates.All[0]);
        // Clearing the browsed template makes the gallery open on the template the project
        // actually uses.
        motionSelected = null;
        ShowResult(project);
        ShowTab(Tab.Sjablonen);
    }

    private void BuildMotionGalleryPanel()
    {
        Panel.Children.Clear();
        if (project?.Motion is null) return;

        var chosen = MotionTemplates.Find(project.Motion.Template);
        // "chosen" is the template stored on the project, and "selected" is the one being browsed.
        // They differ until the user clicks "Gebruik dit sjabloon".
        var selected = MotionTemplates.Find(motionSelected ?? chosen.Name);

        StartPreviews(project.Style.Format);

        // -- Het gekozen sjabloon, groot bovenaan ----------------------------
        var preview = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        preview.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        preview.ColumnDefinitions.Add(new ColumnDefinition());

        var (videoFile, thumbFile) = PreviewFiles(selected, project.Style.Format);

        var frame = new Border
        {
            Width = 170, Height = project.Style.Format == OutputFormat.Liggend ? 96 : project.Style.Format == OutputFormat.Vierkant ? 170 : 302,
            CornerRadius = new CornerRadius(10), ClipToBounds = true, Background = Brushes.Black
        };
        if (File.Exists(videoFile))
        {
            // With Manual loading nothing plays until Play is called. The MediaEnded handler
            // rewinds to zero and plays again, so the preview loops.
            var player = new MediaElement
            {
                Source = new Uri(videoFile),
                LoadedBehavior = MediaState.Manual,
                UnloadedBehavior = MediaState.Stop,
                Stretch = Stretch.UniformToFill,
                Volume = 0.5
            };
            // Loopt alleen vanaf het moment dat het filmpje écht te zien is;
            // met play-op-laden kan het eerste frame al weg zijn tijdens de
            // prestart, en blijft het filmpje stil staan tot het opnieuw geladen wordt.
            player.MediaEnded += (_, _) => { player.Position = TimeSpan.Zero; player.Play(); };
            player.Loaded += (_, _) => player.Play();
            frame.Child = new Grid
            {
                Children = { new Image { Source = LoadThumb(thumbFile, 340), Stretch = Stretch.UniformToFill }, player }
            };
        }
        else
        {
            // With no preview video on disk yet, a placeholder text stands in its place.
            frame.Child = new TextBlock
            {
                Text = "Voorbeeld wordt gemaakt…", Foreground = Brushes.White, FontSize = 12, TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(12), VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Center
            };
        }
        preview.Children.Add(frame);
        var overview = new StackPanel { Margin = new Thickness(20, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(overview, 1);
        overview.Children.Add(new TextBlock { Text = selected.Name, FontSize = 20, FontWeight = FontWeights.SemiBold });
        var bar = new TextBlock { Text = selected.Category + (selected.Repeat ? " · zoveel foto's als je wilt" : $" · {selected.Slots.Count} vakjes"), FontSize = 12.5, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 2, 0, 6) };
        bar.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        overview.Children.Add(bar);
        overview.Children.Add(new TextBlock { Text = selected.Description, Style = (Style)FindResource("Muted"), TextWrapping = TextWrapping.Wrap, FontSize = 13 });
        string muziek = $"Muziek: {selected.Look.BuiltInMusic} · ongeveer {Pipeline.MotionSeconds(selected, selected.Look, selected.Slots.Count, 1):0} sec";
        if (selected.Intro is not null) muziek += " · begint met \"" + selected.Intro + "\"";
        if (selected.Outro is not null) muziek += " · eindigt met \"" + selected.Outro + "\"";
        overview.Children.Add(new TextBlock { Text = muziek, Style = (Style)FindResource("Muted"), FontSize = 12, Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap });
        var use = new Button
        {
            Content = selected.Name == chosen.Name ? "Dit sjabloon is gekozen · naar de vakjes" : "Gebruik dit sjabloon",
            Style = (Style)FindResource("PrimaryButton"), HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(-3, 14, 0, 0), Padding = new Thickness(18, 6, 18, 6)
        };
        use.Click += Use;
        overview.Children.Add(use);
        // Kept in a field so UpdatePreviewStatus can refresh this text later without rebuilding
        // the panel.
        previewStatus = new TextBlock { Style = (Style)FindResource("Muted"), FontSize = 12, Margin = new Thickness(0, 10, 0, 0) };
        UpdatePreviewStatus();
        overview.Children.Add(previewStatus);
        preview.Children.Add(overview);
        Panel.Children.Add(preview);

        // -- Filters en zoeken -----------------------------------------------
        var format = Row(Label("Formaat"));
        foreach (var (f, text) in new[] { (OutputFormat.Staand, "Staand"), (OutputFormat.Liggend, "Liggend"), (OutputFormat.Vierkant, "Vierkant") })
            format.Children.Add(Choice(text, project.Style.Format == f, () => { project.Style.Format = f; ShowResult(project); }));
        format.Children.Add(Button("Verras me", "Een willekeurig sjabloon bekijken", () =>
        {
            // The template currently shown is excluded, so "Verras me" always lands on a different
            // one.
            var all = MotionTemplates.All.Where(t => t.Name != (motionSelected ?? chosen.Name)).ToList();
            var pick = all[Random.Shared.Next(all.Count)];
            motionSelected = pick.Name;
            ShowResult(project);
        }));

        // The "Alles" chip carries a null category, which matches the null motionCategory used for
        // no filter.
        var cats = Row(MotionCategoryChip("Alles", null));
        foreach (var cat in MotionTemplates.Categories)
            cats.Children.Add(MotionCategoryChip(cat, cat));

        var search = new TextBox { Text = motionSearch, Width = 320, ToolTip = "Zoeken op naam of omschrijving" };
        Row(Label("Zoeken"), search);

        var grid = new WrapPanel { Margin = new Thickness(-5, 6, 0, 0) };
        Panel.Children.Add(grid);
        // Filter runs once for the stored search text. The handler below runs it again on each
        // edit, after the text is trimmed and lowercased.
        Filter();
        search.TextChanged += (_, _) => { motionSearch = search.Text.Trim().ToLowerInvariant(); Filter(); };
    }

    private ToggleButton MotionCategoryChip(string text, string? category)
    {
        var chip = new ToggleButton
        {
            Content = text, IsChecked = motionCategory == category, Style = (Style)FindResource("Chip"), Margin = new Thickness(3)
        };
        // Stores the category and rebuilds the whole panel, which also updates which chip shows as
        // checked.
        chip.Click += (_, _) => { motionCategory = category; BuildPanel(); };
        return chip;
    }
}
