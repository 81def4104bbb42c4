/*
 * Builds the Effects tab: atmosphere toggles, caption motion and caption effects for recording
 * projects, part transitions and begin and end clips for every kind except template videos, the
 * channel identity used in the stock clips, and a gallery of those clips. The gallery reads and
 * writes clipKind and clipSelected, and each click on a chip or card rebuilds the panel through
 * BuildPanel. Showing the gallery starts StartClips, which makes missing thumbnails for the format
 * one clip at a time in the shared Heavy slot. StartClips uses clipThumbs to put each finished
 * picture into its card, and rebuilds the panel once the run ends.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BeeldKist.Core;

namespace BeeldKist.Ui;

public partial class MainWindow
{
    /// <summary>
    /// Which category of stock clip the gallery shows; it starts at intros and is changed only by
    /// the kind chips.
    /// </summary>
    private StockKind clipKind = StockKind.Intro;
    /// <summary>
    /// When set, the begin and end section shows a hint that the clip with this name is being made.
    /// </summary>
    private string? clipBusy;
    /// <summary>
    /// Name of the clip picked in the gallery, whose large preview and actions are shown; null
    /// shows no detail, and choosing another kind clears it.
    /// </summary>
    private string? clipSelected;
    /// <summary>
    /// True while a StartClips run is going: it blocks a second run, and the gallery shows a hint
    /// that the clips are being made.
    /// </summary>
    private bool clipsRunning;
    /// <summary>
    /// Formats for which a thumbnail run has already been started; HashSet.Add returns false for a
    /// repeat, so each format is tried at most once in this window's lifetime, even after failures.
    /// </summary>
    private readonly HashSet<OutputFormat> clipsTried = new();
    /// <summary>
    /// Clip name to the thumbnail border of the gallery now on screen; it is cleared and refilled
    /// on every rebuild, so StartClips only updates cards that are still shown.
    /// </summary>
    private readonly Dictionary<string, Border> clipThumbs = new();

    /// <summary>
    /// Rebuilds the whole panel from nothing; with no project the panel stays empty and
    /// buildingStyle is left untouched.
    /// </summary>
    private void BuildEffectsPanel()
    {
        Panel.Children.Clear();
        if (project is null)
        {
            return;
        }

        // Raised for the whole build and lowered again at the end.
        buildingStyle = true;
        var s = project.Style;
        // Template videos (Sjabloonvideo) and verse videos (Versvideo) get fewer sections than
        // recording projects.
        var template = project.Kind == ProjectKind.Sjabloonvideo;
        var fast = project.Kind == ProjectKind.Versvideo;
        Section("SFEER", "Over het hele beeld: een warme lichtvlek die beweegt, filmkorrel, en zwevende stofjes in het licht.", true);
        Row(
            Chip("Lichtlek", s.LightLeak, v => { s.LightLeak = v; }),
            Chip("Korrel", s.Grain, v => { s.Grain = v; }),
            Chip("Stofjes", s.Dust, v => { s.Dust = v; })
        );
        // Caption motion and caption effects only apply to a recording with words, so template and
        // verse videos skip these two sections.
        if (!template && !fast)
        {
            Section("BEWEGENDE ONDERTITELS", "Hoe de ondertitels in beeld komen. Per woord: elk woord verschijnt pas als je het zegt, en springt even op.", false);
            var motion = Row();
            // Each pair links a CaptionAnimation value to the Dutch label on its chip; the chip
            // whose value matches the style starts selected.
            foreach (var (value, label) in new[]
            {
                (CaptionAnimation.Geen, "Gewoon"),
                (CaptionAnimation.PerWoord, "Per woord"),
                (CaptionAnimation.Opkomen, "Opkomen"),
                (CaptionAnimation.Stuiteren, "Stuiteren"),
                (CaptionAnimation.Typen, "Typen"),
            })
            {
                motion.Children.Add(Choice(label, s.CaptionMotion == value, () => { s.CaptionMotion = value; }));
            }

            Section("EFFECTEN", "Schudden gebeurt bij woorden met nadruk (selecteer een woord in de tekst en kies Nadruk, of druk op N).", false);
            Row(
                Chip("Schudden bij nadruk", s.ShakeOnEmphasis, v => { s.ShakeOnEmphasis = v; }),
                Chip("Flits bij elke knip", s.FlashOnCuts, v => { s.FlashOnCuts = v; }),
                Chip("Glitch aan het begin", s.GlitchStart, v => { s.GlitchStart = v; })
            );
        }

        // Template videos set their begin, end and transitions per slot in the Vakjes panel, so
        // this block is left out for them.
        if (!template)
        {
            Section("OVERGANGEN", "Tussen het begin-filmpje, je video, de eindkaart en het einde-filmpje.", false);
            var transitions = Row();
            foreach (var t in new[]
            {
                Transition.Knip, Transition.Vervagen, Transition.Wit,
                Transition.Zwart, Transition.Schuiven, Transition.Cirkel,
                Transition.Inzoomen, Transition.Draaien,
            })
            {
                // The plain cut (Knip) is labelled "Gewoon"; every other transition takes its name
                // from TransitionName.
                transitions.Children.Add(Choice(t == Transition.Knip ? "Gewoon" : TransitionName(t),
                    s.PartTransition == t, () => { s.PartTransition = t; }));
            }

            Section("BEGIN EN EINDE", "Een kant-en-klaar filmpje met je naam ervoor of erachter. Een eigen filmpje kies je onder Stijl.", false);
            // The style holds the clip as a file path; StockRow marks the matching stock clip and
            // writes the new choice back through the setter.
            StockRow("Begin", StockKind.Intro, s.IntroFile, v => { s.IntroFile = v; });
            StockRow("Einde", StockKind.Afsluiter, s.OutroFile, v => { s.OutroFile = v; });
            if (clipBusy is not null)
            {
                Hint($"\"{clipBusy}\" wordt gemaakt…");
            }
        }

        // These fields write into the application settings, not into the project, so they apply to
        // every project.
        Section("JOUW NAAM IN DE FILMPJES", "Voor de intro's en afsluiters. Na een wijziging worden de filmpjes opnieuw gemaakt.", false);
        IdentityRow("Naam", App.Settings.ChannelName, v => App.Settings.ChannelName = v);
        IdentityRow("Account", App.Settings.Handle, v => App.Settings.Handle = v);
        IdentityRow("Website", App.Settings.Website, v => App.Settings.Website = v);

        Section("KANT-EN-KLARE FILMPJES",
            "Klik op een filmpje om het te bekijken. Ze staan in Video's\\BeeldKist\\Filmpjes: "
            + "plak ze tussen je video met Beeld erbij (selecteer tekst in het tabblad Tekst), "
            + "zet ze in een vakje van een sjabloonvideo, of gebruik ze in een ander programma.", false);
        // The gallery follows the project's output format, because every clip and thumbnail exists
        // once for each format.
        BuildClipGallery(s.Format);
        buildingStyle = false;
    }

    /// <summary>
    /// Starts thumbnail making (async void, so this returns at once), then adds the kind chips, the
    /// detail of the selected clip, the cards and the folder button, in that order.
    /// </summary>
    private void BuildClipGallery(OutputFormat format)
    {
        StartClips(format);

        var kinds = Row();
        foreach (var kind in Enum.GetValues<StockKind>())
        {
            var chip = new ToggleButton { Content = KindName(kind), IsChecked = clipKind == kind, Style = (Style)FindResource("Chip"), Margin = new Thickness(3) };
            // A new kind clears the selection, because a clip belongs to exactly one kind.
            chip.Click += (_, _) => { clipKind = kind; clipSelected = null; BuildPanel(); };
            kinds.Children.Add(chip);
        }

        // Het gekozen filmpje groot, met wat je ermee kunt doen.
        var selected = StockClips.Find(clipSelected);
        // The detail only shows when the selection belongs to the kind now chosen.
        if (selected is not null && selected.Kind == clipKind)
        {
            var file = Path.Combine(StockClips.FolderFor(format), StockClips.FileName(selected));
            var detail = new Grid { Margin = new Thickness(0, 8, 0, 8) };
            detail.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detail.ColumnDefinitions.Add(new ColumnDefinition());

            // The preview box follows the format's shape: Liggend 240×135 (16:9), Staand 150×266
            // (about 9:16), anything else 150×150.
            var preview = new Border
            {
                Width = format == OutputFormat.Liggend ? 240 : 150,
                Height = format == OutputFormat.Staand ? 266 : format == OutputFormat.Liggend ? 135 : 150,
                CornerRadius = new CornerRadius(8),
                ClipToBounds = true,
                Background = Brushes.Black,
            };
            // The clip file can still be missing while it is being made; in that case a text
            // placeholder is shown.
            if (File.Exists(file))
            {
                // With Manual loading the video only starts through the Loaded handler.
                var video = new MediaElement
                {
                    Source = new Uri(file),
                    LoadedBehavior = MediaState.Manual,
                    UnloadedBehavior = MediaState.Stop,
                    Stretch = Stretch.UniformToFill,
                    Volume = 0.6,
                };
                // Rewinding and playing again at the end makes the preview loop.
                video.MediaEnded += (_, _) => { video.Position = TimeSpan.Zero; video.Play(); };
                video.Loaded += (_, _) => video.Play();
                preview.Child = video;
            }
            else
            {
                preview.Child = new TextBlock { Text = "Wordt gemaakt…", Foreground = Brushes.White, Margin = new Thickness(10), VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Center };
            }

            detail.Children.Add(preview);

            var info = new StackPanel { Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(info, 1);
            info.Children.Add(new TextBlock { Text = selected.Name, FontSize = 18, FontWeight = FontWeights.SemiBold });
            info.Children.Add(new TextBlock { Text = selected.Description, Style = (Style)FindResource("Muted"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 10) });
            var actions = new WrapPanel { Margin = new Thickness(-3, 0, 0, 0) };
            // Only intros and outros can be put before or after the video; other kinds get no
            // "Gebruik" button.
            if (selected.Kind is StockKind.Intro or StockKind.Afsluiter)
            {
                var intro = selected.Kind == StockKind.Intro;
                actions.Children.Add(Button(intro ? "Gebruik als begin" : "Gebruik als einde",
                    "Voor of achter deze video zetten", () =>
                {
                    // A template video keeps its intro and outro by clip name in Motion; any other
                    // project keeps a file path in its style, written through UseClip.
                    var motion = project?.Motion;
                    if (motion is not null)
                    {
                        if (intro) motion.Intro = selected.Name; else motion.Outro = selected.Name;
                        StyleChanged(true);
                    }
                    else if (project is not null)
                    {
                        UseClip(selected, v => { if (intro) project.Style.IntroFile = v; else project.Style.OutroFile = v; });
                    }
                }));
            }
            if (File.Exists(file))
            {
                // The /select switch opens Explorer with the file highlighted.
                actions.Children.Add(Button("In map tonen", "Het bestand laten zien in Verkenner", () => Process.Start("explorer.exe", $"/select,\"{file}\"")));
            }

            info.Children.Add(actions);
            detail.Children.Add(info);
            Panel.Children.Add(detail);
        }

        var gallery = new WrapPanel { Margin = new Thickness(-4, 4, 0, 0) };
        // Emptied before the cards are made, so entries from an earlier build are not left in the
        // map.
        clipThumbs.Clear();
        foreach (var clip in StockClips.All.Where(c => c.Kind == clipKind))
        {
            // Card sizes follow the format: Liggend 160×90, Staand 90×160, anything else 90×90.
            double width = format == OutputFormat.Liggend ? 160 : 90;
            double height = format == OutputFormat.Staand ? 160 : format == OutputFormat.Liggend ? 90 : 90;
            var canvas = new Border { Width = width, Height = height, CornerRadius = new CornerRadius(6), ClipToBounds = true };
            canvas.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
            var thumbnail = ClipThumb(clip, format);
            // A card without a thumbnail shows "…"; StartClips replaces it through clipThumbs once
            // the picture is made.
            canvas.Child = thumbnail is null
                ? new TextBlock { Text = "…", Style = (Style)FindResource("Muted"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
                : new Image { Source = thumbnail, Stretch = Stretch.UniformToFill };
            clipThumbs[clip.Name] = canvas;
            var label = new StackPanel();
            label.Children.Add(canvas);
            label.Children.Add(new TextBlock { Text = clip.Name, FontSize = 12, FontWeight = FontWeights.SemiBold, Margin = new Thickness(1, 5, 1, 0), TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = width });
            var active = clip.Name == clipSelected;
            var card = new Border { Padding = new Thickness(7), Margin = new Thickness(4), CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(active ? 2 : 1), Child = label, Cursor = Cursors.Hand, ToolTip = clip.Description };
            card.SetResourceReference(Border.BackgroundProperty, active ? "AccentSoftBrush" : "PanelBrush");
            card.SetResourceReference(Border.BorderBrushProperty, active ? "AccentBrush" : "PanelBrush");
            // Clicking a card selects it and rebuilds the panel, which shows its large preview
            // above the gallery.
            card.MouseLeftButtonUp += (_, _) => { clipSelected = clip.Name; BuildPanel(); };
            gallery.Children.Add(card);
        }

        Panel.Children.Add(gallery);
        if (clipsRunning)
        {
            Hint("De filmpjes worden gemaakt (eenmalig, ongeveer een minuut)…");
        }

        Row(Button("Map openen", "De map met filmpjes openen", () => OpenClipFolder(format)));
    }

    /// <summary>Het voorbeeldplaatje van een filmpje, per notatie (staand, liggend, vierkant), want elk formaat staat los.</summary>
    private static string ClipThumbFile(StockClip clip, OutputFormat format) =>
        Path.Combine(Paths.DataFolder, "Plaatjes", $"Filmpje {VideoStyle.Suffix(format)} {StockClips.FileName(clip)}.png");

    /// <summary>
    /// Decoded 180 pixels wide; null when the picture is not there yet or cannot be read.
    /// </summary>
    private static BitmapImage? ClipThumb(StockClip clip, OutputFormat format) =>
        LoadThumb(ClipThumbFile(clip, format), 180);

    /// <summary>De preview van elk filmpje in het gekozen formaat.</summary>
    private async void StartClips(OutputFormat format)
    {
        // Stops when a run is already going, when this format was tried before, or when every
        // thumbnail already exists; the format is recorded as tried before that last check.
        if (clipsRunning || !clipsTried.Add(format) || StockClips.All.All(c => File.Exists(ClipThumbFile(c, format))))
        {
            return;
        }

        clipsRunning = true;
        var cancelled = false;
        try
        {
            // Goes through the clips one by one and skips any clip whose thumbnail already exists.
            foreach (var clip in StockClips.All)
            {
                var png = ClipThumbFile(clip, format);
                if (!File.Exists(png))
                {
                    // The wait is outside the inner try, so Release runs only after the slot was
                    // actually taken; the slot is shared with the template previews.
                    await Heavy.WaitAsync(appClosing.Token);
                    try
                    {
                        // Gets the clip file for this format and the channel identity, then takes
                        // one frame at 72% of its length as a 240-pixel-wide picture.
                        var file = await StockClips.FileForAsync(clip, format, StockClips.Identity, appClosing.Token);
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(png)!);
                        await VideoRenderer.FrameAsync(file, clip.Length * 0.72, png, 240, appClosing.Token);
                    }
                    catch (Exception e) when (e is not OperationCanceledException)
                    {
                    }
                    finally
                    {
                        // Any failure other than cancellation is swallowed, so one clip that
                        // cannot be made does not stop the rest; that clip keeps its "…" card.
                        Heavy.Release();
                    }

                    // Het vakje is er al, dus het wordt vanzelf het echte beeld zodra het klaar is.
                    if (clipThumbs.TryGetValue(clip.Name, out var canvas))
                    {
                        // The card's own image is swapped in place, so the panel need not be
                        // rebuilt for each clip.
                        var thumb = ClipThumb(clip, format);
                        if (thumb is not null)
                        {
                            canvas.Child = new Image { Source = thumb, Stretch = Stretch.UniformToFill };
                        }
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Afsluiten: hier gebeurt niets meer.
            cancelled = true;
        }
        finally
        {
            // After a cancel the window is closing, so nothing is rebuilt; otherwise the Effects
            // tab is rebuilt so the "being made" hint goes away.
            clipsRunning = false;
            if (!cancelled && currentTab == Tab.Effecten)
            {
                BuildPanel();
            }
        }
    }

    /// <summary>
    /// Every kind that is not listed, including any added later, is shown as "Achtergronden".
    /// </summary>
    private static string KindName(StockKind kind) => kind switch
    {
        StockKind.Intro => "Intro's",
        StockKind.Afsluiter => "Afsluiters",
        StockKind.Tussendoor => "Tussenkaarten",
        _ => "Achtergronden",
    };

    /// <summary>Een rij om een filmpje voor of achter de video te zetten.</summary>
    private void StockRow(string label, StockKind kind, string? current, Action<string?> set)
    {
        // The fixed label width of 60 lines up the chips of the begin and end rows.
        var row = Row(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, Width = 60, Margin = new Thickness(3, 0, 0, 0) });
        var folder = StockClips.FolderFor(project!.Style.Format);
        // own is true when the current path lies under the parent folder of the format's clip
        // folder (case-insensitive), so a stock clip from any format's folder counts.
        var own = current is not null && current.StartsWith(Path.GetDirectoryName(folder)!, StringComparison.OrdinalIgnoreCase);
        // Both null and an empty string count as no clip; choosing "Geen" writes null.
        row.Children.Add(Choice("Geen", string.IsNullOrEmpty(current), () => set(null)));
        foreach (var clip in StockClips.All.Where(c => c.Kind == kind))
        {
            // A stock clip is matched by file name alone, so the same clip picked in another
            // format's folder also shows as chosen.
            var chosen = own && Path.GetFileName(current) == StockClips.FileName(clip);
            row.Children.Add(Choice(clip.Name, chosen, () => _ = UseClip(clip, set)));
        }

        // A file from outside the stock folders gets no chip of its own; its file name is shown as
        // "Eigen".
        if (!string.IsNullOrEmpty(current) && !own)
        {
            row.Children.Add(new TextBlock { Text = "Eigen: " + Path.GetFileName(current), Style = (Style)FindResource("Muted"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 0, 0) });
        }
    }
}
