/*
 * Builds the music side panel and the clips panel of the main window, and adds media files and
 * pasted texts to a motion project. BuildMusicPanel clears Panel and refills it from
 * project.Style. Each choice writes straight into that style and then calls StyleChanged or
 * rebuilds the panel. Several window fields carry state across rebuilds: musicTag and musicSearch
 * hold the filter and search text, previewing holds the file playing in musicPreview, and
 * musicBusy holds the one music job allowed at a time. MakePiece, Preview and ChooseMidi set and
 * clear musicBusy around the await, and each of them rebuilds so the cards show the busy state.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using BeeldKist.Core;
using WpfFontFamily = System.Windows.Media.FontFamily;
using WpfBrush = System.Windows.Media.Brush;

namespace BeeldKist.Ui;

public partial class MainWindow : Window
{
    /// <summary>
    /// Does nothing without a motion project; all chosen files go to AddMediaFiles, which fills
    /// empty slots first.
    /// </summary>
    private void AddMotionMedia()
    {
        if (project?.Motion == null) return;
        var dialog = new OpenFileDialog
        {
            Title = "Foto's en filmpjes toevoegen",
            Filter = MediaFilter,
            Multiselect = true
        };
        if (dialog.ShowDialog(this) != true) return;
        AddMediaFiles(dialog.FileNames);
    }

    /// <summary>
    /// Line i of the pasted text goes into text slot i and overwrites what was there. Example: with
    /// 2 media slots and 5 lines, slots 2 to 4 are added as empty media, and Texts is padded with
    /// "" up to 5 entries.
    /// </summary>
    private void PasteMotionTexts()
    {
        var motion = project?.Motion;
        if (motion == null) return;
        var lines = LinesDialog.Ask(this, "Teksten plakken",
            "Plak of typ de teksten, één regel per vakje. Bijvoorbeeld de regels van een lied of een bijbeltekst. Zijn er meer regels dan vakjes, dan komen er vakjes bij.");
        if (lines == null || lines.Count == 0) return;
        for (var i = 0; i < lines.Count; i++)
        {
            // A null entry in Media marks a slot without a picture or film; AddMediaFiles fills
            // such slots first.
            if (i >= motion.Media.Count) motion.Media.Add(null);
            while (motion.Texts.Count <= i) motion.Texts.Add("");
            motion.Texts[i] = lines[i];
        }
        StyleChanged(rebuild: true);
    }

    /// <summary>
    /// Each file takes the first null slot; if there is none, it gets a new slot together with an
    /// empty text, so Media and Texts grow together. Example: Media [a, null, b] plus files x and y
    /// gives [a, x, b, y], and Texts gains one "".
    /// </summary>
    private void AddMediaFiles(IEnumerable<string> files)
    {
        var motion = project?.Motion;
        if (motion == null) return;
        foreach (var file in files)
        {
            var empty = motion.Media.FindIndex(m => m == null);
            if (empty >= 0) motion.Media[empty] = file;
            else
            {
                motion.Media.Add(file);
                motion.Texts.Add("");
            }
        }
        StyleChanged(rebuild: true);
    }

    private static bool IsImageFile(string path)
    {
        // Lowercasing makes ".JPG" match; a path without an extension gives "" and returns false.
        var extension = Path.GetExtension(path).ToLowerInvariant();
        return extension is ".jpg" or ".jpeg" or ".png" or ".webp" or ".bmp";
    }

    /// <summary>
    /// Three effects get a Dutch label; any other effect shows its enum name in lowercase.
    /// </summary>
    private static string EffectName(MediaEffect effect) => effect switch
    {
        MediaEffect.OpDeMaat => "op de maat",
        MediaEffect.ZwartWit => "zwart-wit",
        MediaEffect.Stil => "stilstaand",
        _ => effect.ToString().ToLowerInvariant()
    };

    /// <summary>
    /// Unmatched transitions show their enum name unchanged, without lowercasing.
    /// </summary>
    private static string TransitionName(Transition t) => t switch
    {
        Transition.Wit => "Witte flits",
        Transition.Zwart => "Via zwart",
        Transition.Draaien => "Draaien",
        Transition.Wazig => "Wazig",
        _ => t.ToString()
    };

    private void BuildMusicPanel()
    {
        Panel.Children.Clear();
        if (project == null) return;
        // Stays true until the last row is built at the end of this method.
        buildingStyle = true;
        var s = project.Style;

        var library = LibraryTracks();
        // True when either an own file or a built-in name is set; it decides the "Geen muziek"
        // button and whether the volume, ducking and start rows are enabled.
        var chosen = !string.IsNullOrEmpty(s.MusicFile) || s.BuiltInMusic != null;

        Section("GEKOZEN", "De muziek loopt de hele video door en wordt vanzelf zachter zodra je praat.", first: true);
        // The "(ingebouwd)" label appears only when a built-in name is set without a file. Making
        // a built-in piece sets both fields, so after that the file name is shown instead.
        var shown = s.BuiltInMusic != null && string.IsNullOrEmpty(s.MusicFile)
            ? s.BuiltInMusic + " (ingebouwd)"
            : !string.IsNullOrEmpty(s.MusicFile) ? Path.GetFileNameWithoutExtension(s.MusicFile) : "Geen muziek";
        var current = Row(new[] { new TextBlock
        {
            Text = shown, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 8, 0)
        }});
        // Clears both the file and the built-in name, so the summary falls back to "Geen muziek".
        if (chosen) current.Children.Add(Button("Geen muziek", "Deze video zonder muziek", () =>
        {
            s.MusicFile = null;
            s.BuiltInMusic = null;
            RefreshPreview();
            StyleChanged(rebuild: true);
        }));

        // De vakjes-video volgt vaste beelden, dus de muziek wordt er juist ingeperst: luider trekken
        // en praten er niet onderuit.
        var isSlideshow = project.Kind == ProjectKind.Sjabloonvideo;

        // Hoe hard de muziek klinkt: vaak iets zachter dan de spreker.
        var levels = Row(new UIElement[] { Label("Volume") });
        // Slideshow projects get three fixed levels, and other projects use MusicLevels.
        var volumes = isSlideshow
            ? new[] { (0.5, "Zacht"), (0.8, "Normaal"), (1.0, "Luid") }
            : MusicLevels;
        foreach (var (v, label) in volumes)
        {
            // The 0.01 tolerance lets a stored double such as 0.8000001 still mark "Normaal" as
            // selected.
            levels.Children.Add(Choice(label, Math.Abs(s.MusicVolume - v) < 0.01, () =>
            {
                s.MusicVolume = v;
                StyleChanged(rebuild: true);
            }));
        }

        // Zolang je praat wordt de muziek zachter, zodat niemand er overheen praat.
        var ducking = Row(new UIElement[] { Label("Bij praten") });
        // Ducking levels are whole numbers from 0 to 3 and are compared exactly.
        var ducks = new[] { (0, "Even hard"), (1, "Iets zachter"), (2, "Zachter"), (3, "Veel zachter") };
        foreach (var (level, label) in ducks)
        {
            ducking.Children.Add(Choice(label, s.MusicDucking == level, () =>
            {
                s.MusicDucking = level;
                StyleChanged(rebuild: true);
            }));
        }
        // Only hidden for slideshows; the stored MusicDucking value is left as it is.
        if (isSlideshow) ducking.Visibility = Visibility.Collapsed;

        // Begin halverwege in een nummer: zo valt het af te stemmen op de opname.
        var begin = Row(new UIElement[] { Label("Begin bij") });
        // Offsets in seconds; 0 is labelled "Begin" instead of "0 s".
        var starts = new[] { 0, 5, 10, 15, 20, 30, 45 };
        foreach (var start in starts)
        {
            begin.Children.Add(Choice(start == 0 ? "Begin" : $"{start} s", Math.Abs(s.MusicStart - start) < 0.01, () =>
            {
                s.MusicStart = start;
                RefreshPreview();
                StyleChanged(rebuild: true);
            }));
        }
        // With no music chosen, all three rows stay visible but cannot be clicked.
        levels.IsEnabled = ducking.IsEnabled = begin.IsEnabled = chosen;

        Hint(isSlideshow
            ? "De vakjes wisselen op de maat van de muziek. Kies je eigen muziek, dan herkent BeeldKist zelf het tempo."
            : "Begin bij slaat het begin van een nummer over, bijvoorbeeld een lang intro.");

        // De sfeerfilters: eerst die van de ingebouwde muziek, daarna de submappen van de eigen muziekmap.
        var tags = MusicMaker.Tags.Concat(library.Select(t => t.Sub).Where(t => t.Length > 0))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // The tags contain the built-in tags first, then library subfolder names, without
        // duplicates regardless of case. Files in the library root have an empty Sub and add no
        // chip.
        Section("SFEER", null, first: false);
        // The "Alles" chip has a null tag and is therefore checked when musicTag is null.
        var tagRow = Row(new UIElement[] { MusicFilterChip("Alles", null) });
        foreach (var tag in tags) tagRow.Children.Add(MusicFilterChip(tag, tag));

        // Only pieces that MusicMaker.CanDo accepts are listed and counted in the heading.
        var made = MusicMaker.Pieces.Where(p => MusicMaker.CanDo(p)).ToList();
        Section($"INGEBOUWD ({made.Count})",
            "Deze muziek maakt BeeldKist zelf: altijd rechtenvrij, ook in video's die geld opleveren. Klik op het afspeelknopje om te luisteren en op de naam om te kiezen.", first: false);
        var makerGrid = new UniformGrid { Columns = 2, Margin = new Thickness(-3, 4, 0, 4) };
        foreach (var piece in made)
        {
            var file = Path.Combine(MusicMaker.Folder, piece.FileName);
            // A card counts as chosen by its name when no file is set, or by its path in
            // MusicMaker.Folder compared case-insensitively. The path comparison is what marks it
            // after MakePiece has stored the file.
            var isChosen = (s.BuiltInMusic == piece.Name && string.IsNullOrEmpty(s.MusicFile))
                || string.Equals(s.MusicFile, file, StringComparison.OrdinalIgnoreCase);
            makerGrid.Children.Add(MusicCard(
                piece.Name + " · " + piece.SoundText,
                musicBusy == piece.Name ? "Bezig met maken…" : piece.Mood,
                isChosen, previewing == file,
                () => Preview(piece),
                async () =>
                {
                    var made = await MakePiece(piece);
                    // Null means another job was running or making failed; the current choice is
                    // then left unchanged.
                    if (made == null) return;
                    s.MusicFile = made;
                    s.BuiltInMusic = piece.Name;
                    StyleChanged(rebuild: true);
                }));
        }
        Panel.Children.Add(makerGrid);

        // De eigen muziekmap, met hetzelfde sfeerfilter als hierboven.
        var tracks = library.Where(MatchesMusicFilter).ToList();
        Section($"MUZIEKMAP ({tracks.Count})",
            "Muziek die je mag gebruiken, in Muziek\\BeeldKist. Bijvoorbeeld van Epidemic Sound (met abonnement, zolang je abonnement loopt) of uit de gratis audiobibliotheek van YouTube. Submappen per sfeer (zoals Hoopvol of Rustig) verschijnen hierboven als filter.", first: false);
        // The search box and grid appear only when at least one track passes the filter.
        if (tracks.Count > 0)
        {
            // Zolang je typt, worden alleen de kaartjes opnieuw gevuld, niet het hele paneel.
            var search = new TextBox
            {
                Text = musicSearch,
                Margin = new Thickness(0, 4, 0, 0),
                ToolTip = "Zoeken op naam of nummer"
            };
            Panel.Children.Add(search);
            var own = new UniformGrid { Columns = 2, Margin = new Thickness(-3, 4, 0, 0) };
            Panel.Children.Add(own);
            var more = new TextBlock
            {
                Style = (Style)FindResource("Muted"), FontSize = 12,
                Margin = new Thickness(0, 2, 0, 4)
            };
            Panel.Children.Add(more);
            // Refills only the track grid. It matches the trimmed search text against file names
            // without extension, ignoring case, and shows at most MaxTracks cards. Example: 130
            // matches with a cap of 100 shows 100 cards and "… en nog 30".
            void Refresh()
            {
                own.Children.Clear();
                var needle = search.Text.Trim();
                var matching = tracks.Where(t => needle.Length == 0
                        || Path.GetFileNameWithoutExtension(t.File).Contains(needle, StringComparison.OrdinalIgnoreCase)).ToList();
                var shown = matching.Take(MaxTracks).ToList();
                foreach (var track in shown)
                {
                    // Copied into a local so that each card's handlers keep their own file.
                    var trackFile = track.File;
                    own.Children.Add(MusicCard(
                        Path.GetFileNameWithoutExtension(trackFile), track.Sub,
                        string.Equals(s.MusicFile, trackFile, StringComparison.OrdinalIgnoreCase),
                        previewing == trackFile,
                        () =>
                        {
                            // Clicking stop on a card that is already previewing stops it through
                            // PreviewFile's toggle, as on the built-in cards.
                            if (previewing == trackFile)
                            {
                                PreviewTrack(trackFile);
                                return;
                            }
                            PreviewTrack(trackFile);
                        },
                        () =>
                        {
                            ChooseMusicTrack(trackFile);
                            // The choose callback must return a Task; this choice is synchronous,
                            // so a completed task is returned.
                            return Task.CompletedTask;
                        }));
                }
                more.Text = matching.Count > shown.Count
                    ? $"… en nog {matching.Count - shown.Count}. Kies eerst een mapje boven ({(string.IsNullOrEmpty(musicTag) ? "Alles" : musicTag)})."
                    : "";
            }
            // Fills the grid once now; after that, only typing refills it.
            Refresh();
            search.TextChanged += (_, _) =>
            {
                // Stored so a rebuilt panel starts its new search box with the same text.
                musicSearch = search.Text;
                Refresh();
            };
        }

        // "Vernieuwen" rescans by rebuilding, since each run of this method reads the folder again
        // through LibraryTracks.
        Row(new[]
        {
            Button("Muziekmap openen", Paths.MusicLibrary, OpenMusicLibrary),
            Button("Vernieuwen", "Opnieuw kijken wat er in de muziekmap staat", BuildPanel)
        });

        // Een melodie uit een MIDI-bestand, bijvoorbeeld van het internet: oude liederen zijn vaak
        // vrij. Het wordt een gewoon muziekbestand, dat net zo werkt als de andere muziek.
        Section("LIEDMELODIE", "Een lied als MIDI-bestand laten spelen op een eigen instrument, bijvoorbeeld een oud lied uit Johannes de Heer. Oude melodieën zijn meestal vrij, maar een moderne bewerking niet altijd: kies een eenvoudige, oude zetting.", first: false);
        var instruments = Row(Array.Empty<UIElement>());
        foreach (var instrument in MusicMaker.MelodyInstruments)
        {
            // The instrument lives only in midiInstrument, not in the style; ChooseMidi reads it
            // when a file is picked. Clicking rebuilds this panel to move the selection.
            instruments.Children.Add(Choice(instrument.ToString(), midiInstrument == instrument,
                () => { midiInstrument = instrument; BuildMusicPanel(); }));
        }
        Row(new[] { Button("MIDI-bestand kiezen…", "Een lied als MIDI-bestand laten spelen op het gekozen instrument",
            async () => await ChooseMidi(s)) });

        Section("LOS BESTAND", "Een muziekbestand van ergens anders op je pc.", first: false);
        // Choosing a loose file clears the built-in name, so the summary shows the file name.
        FileRow("Bestand", s.MusicFile, v => { s.MusicFile = v; s.BuiltInMusic = null; }, "Muziek|*.mp3;*.m4a;*.wav;*.aac;*.flac;*.ogg|Alle bestanden|*.*");
        // Reset only after every row has been added.
        buildingStyle = false;
    }

    /// <summary>
    /// The fixed width of 80 lines up the choices in the volume, ducking and start rows.
    /// </summary>
    private TextBlock Label(string text) => new()
    {
        Text = text, VerticalAlignment = VerticalAlignment.Center, Width = 80,
        Margin = new Thickness(3, 0, 0, 0)
    };

    private ToggleButton MusicFilterChip(string text, string? tag)
    {
        var chip = new ToggleButton
        {
            Content = text,
            IsChecked = string.Equals(musicTag, tag, StringComparison.OrdinalIgnoreCase),
            Style = (Style)FindResource("Chip"), Margin = new Thickness(3)
        };
        // The checked state is not toggled here; the rebuild recomputes it from musicTag for every
        // chip.
        chip.Click += (_, _) =>
        {
            musicTag = tag;
            BuildPanel();
        };
        return chip;
    }

    /// <summary>
    /// Has two click targets: the icon button runs preview, and a left click on the text area runs
    /// choose. Brushes are set by resource reference, so the chosen look follows resource changes.
    /// </summary>
    private Border MusicCard(string title, string subtitle, bool chosen, bool playing,
        Action preview, Func<Task> choose)
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(8), Padding = new Thickness(12, 8, 8, 8),
            Margin = new Thickness(3), BorderThickness = new Thickness(1)
        };
        card.SetResourceReference(Border.BackgroundProperty, chosen ? "AccentSoftBrush" : "PanelBrush");
        card.SetResourceReference(Border.BorderBrushProperty, chosen ? "AccentBrush" : "PanelBrush");
        var grid = new DockPanel();
        // The glyph and tooltip switch on whether this card's file is the one playing.
        var play = SmallIcon(playing ? "\uE71A" : "\uE768", playing ? "Stoppen" : "Beluisteren", preview);
        DockPanel.SetDock(play, Dock.Right);
        grid.Children.Add(play);
        var text = new StackPanel { Cursor = System.Windows.Input.Cursors.Hand };
        text.Children.Add(new TextBlock
        {
            Text = title, FontWeight = FontWeights.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis, ToolTip = title
        });
        text.Children.Add(new TextBlock
        {
            Text = subtitle, Style = (Style)FindResource("Muted"), FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        text.MouseLeftButtonUp += async (_, _) => await choose();
        grid.Children.Add(text);
        card.Child = grid;
        return card;
    }

    // De muziekmap: overal (ook in submappen), zo staan er aardig wat nummers in.
    private static List<(string File, string Sub)> LibraryTracks()
    {
        // A missing folder or any exception while scanning gives an empty list. Sub is the first
        // folder under the library. Example: Rustig\Avond\a.mp3 gets Sub "Rustig". Sorting happens
        // before the cap of 2000, so the cut drops the last ones in that order.
        var folder = Paths.MusicLibrary;
        if (!Directory.Exists(folder)) return new();
        try
        {
            return Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => MusicExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(f =>
                {
                    var relative = Path.GetRelativePath(folder, f);
                    // A file directly in the library root has no separator, so i is -1 and Sub
                    // becomes "".
                    var i = relative.IndexOf(Path.DirectorySeparatorChar);
                    return (File: f, Sub: i > 0 ? relative[..i] : "");
                })
                .OrderBy(t => t.Sub, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(t => t.File, StringComparer.CurrentCultureIgnoreCase)
                .Take(2000).ToList();
        }
        catch { return new(); }
    }

    private void OpenMusicLibrary()
    {
        try
        {
            // Creates the library and four mood subfolders before opening Explorer, so the mood
            // filters have folders to fill; folders that already exist are left as they are.
            Directory.CreateDirectory(Paths.MusicLibrary);
            foreach (var sub in new[] { "Rustig", "Hoopvol", "Blij", "Episch" })
                Directory.CreateDirectory(Path.Combine(Paths.MusicLibrary, sub));
            Process.Start("explorer.exe", Paths.MusicLibrary);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "De muziekmap kan niet worden geopend: " + ex.Message, "BeeldKist");
        }
    }

    private Button SmallIcon(string glyph, string tooltip, Action click)
    {
        var button = new Button
        {
            Content = new TextBlock
            {
                Text = glyph,
                FontFamily = (WpfFontFamily)FindResource("IconFont"), FontSize = 13
            },
            Style = (Style)FindResource("ToolButton"), ToolTip = tooltip, Padding = new Thickness(8, 6, 8, 6),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The foreground is set on the button by resource reference, and the glyph TextBlock
        // inherits it.
        button.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        button.Click += (_, _) => click();
        return button;
    }

    // Maakt het ingebouwde stuk klaar en geeft het bestand terug.
    private async Task<string?> MakePiece(MusicPiece piece)
    {
        // Allows only one music job at a time: while musicBusy is set, this returns null at once.
        // Busy is set and the panel rebuilt before the await, so the card shows "Bezig met
        // maken…". The finally block clears busy and rebuilds after both success and failure.
        if (musicBusy != null) return null;
        musicBusy = piece.Name;
        BuildPanel();
        try
        {
            return await MusicMaker.FileForAsync(piece, appClosing.Token);
        }
        catch (Exception ex)
        {
            // The error, including a cancellation when the app closes, is stored in assistantError
            // instead of shown in a dialog.
            assistantError = "Muziek maken lukte niet: " + ex.Message;
            return null;
        }
        finally
        {
            musicBusy = null;
            BuildPanel();
        }
    }

    private async void Preview(MusicPiece piece)
    {
        var file = Path.Combine(MusicMaker.Folder, piece.FileName);
        // A second click on the piece that is playing goes straight to PreviewFile, which stops
        // it, without making the piece again.
        if (previewing == file)
        {
            PreviewFile(file);
            return;
        }
        var made = await MakePiece(piece);
        if (made != null) PreviewFile(made);
    }

    /// <summary>
    /// Acts as a toggle: it always stops first, then either forgets the same file or opens and
    /// plays the new one at volume 0.6. Example: while A plays, clicking B stops A and plays B;
    /// clicking B again stops it.
    /// </summary>
    private void PreviewFile(string file)
    {
        musicPreview.Stop();
        if (previewing == file)
        {
            previewing = null;
            BuildPanel();
            return;
        }
        musicPreview.Open(new Uri(file));
        musicPreview.Volume = 0.6;
        musicPreview.Play();
        previewing = file;
        BuildPanel();
    }

    private async Task ChooseMidi(VideoStyle s)
    {
        var dialog = new OpenFileDialog
        {
            Title = "Liedmelodie kiezen",
            Filter = "MIDI-bestand|*.mid;*.midi|Alle bestanden|*.*"
        };
        // The busy check comes after the dialog, so a job started meanwhile still blocks this one.
        if (dialog.ShowDialog(this) != true || musicBusy != null) return;
        musicBusy = "MIDI";
        BuildPanel();
        try
        {
            // If conversion throws, MusicFile keeps its old value, because the assignment only
            // happens after the await succeeds.
            s.MusicFile = await MusicMaker.FromMidiAsync(dialog.FileName, midiInstrument, appClosing.Token);
            s.BuiltInMusic = null;
            // A volume below 0.25 is raised to 0.25; higher volumes are kept.
            if (s.MusicVolume < 0.25) s.MusicVolume = 0.25;
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Dit MIDI-bestand kan ik niet laten spelen: " + ex.Message, "BeeldKist");
        }
        finally
        {
            // Busy is cleared and the style refreshed after both success and failure.
            musicBusy = null;
            StyleChanged(rebuild: true);
        }
    }

    // De gevonden stukken: elk ervan wordt een eigen video.
    private void BuildClipsPanel()
    {
        Panel.Children.Clear();
        if (project == null) return;
        var p = project;
        Section("CLIPS", "BeeldKist zoekt sterke stukken van 25 tot 60 seconden die op zichzelf staan. Elke clip wordt een eigen TikTok-video, in je TikTok-sjabloon. Je kunt ook zelf tekst selecteren en op “Clip maken” klikken.", first: true);
        // Shows one of three states: no model, the assistant busy, or the action buttons. The
        // assistant error and the clip cards follow in every state.
        if (Assistant.FindModel() == null)
        {
            Error("Hiervoor is het taalmodel Gemma 3 4B nodig. Download het op het overzicht, onder “Nog klaarzetten”.");
        }
        else if (assistantBusy != null)
        {
            Hint($"{assistantBusy}… Dit duurt bij een lange opname een paar minuten. Je kunt intussen gewoon verder.");
        }
        else
        {
            var find = Button(p.Clips.Count == 0 ? "Clips zoeken" : "Opnieuw zoeken", "De assistent leest de hele tekst en kiest de sterkste stukken", () =>
                RunAssistant("Clips zoeken", async ct =>
                {
                    // Een stuk dat je al hebt gemaakt, bewaren de nieuwe zoekronde gewoon.
                    var keep = p.Clips.Where(c => c.ProjectId != null).ToList();
                    // Asks for 6 clips when the recording is longer than 8 minutes, and 4
                    // otherwise. Example: a 10-minute recording gives 6.
                    var found = await Assistant.FindClipsAsync(p.Words,
                        p.Info.Duration > TimeSpan.FromMinutes(8) ? 6 : 4, ct);
                    // Clips that already have a project are kept, and a found clip is added only
                    // if it overlaps none of them. Touching ends are allowed. Example: with 30–60
                    // s kept, a found 55–80 s is dropped and 60–90 s is kept. The result is sorted
                    // by start.
                    p.Clips = keep.Concat(found.Where(f => keep.All(k => k.Range.Start >= f.Range.End || f.Range.Start >= k.Range.End)))
                        .OrderBy(c => c.Range.Start).ToList();
                }, needsModel: true));
            // The primary style is used only while no clips exist yet.
            find.Style = (Style)FindResource(p.Clips.Count == 0 ? "PrimaryButton" : "ActionButton");

            // Alle gevonden stukken tegelijk laten maken, zonder ze een voor een aan te klikken.
            var row = Row(new[] { find });
            // The button appears only while at least one clip has no project, and it makes those
            // clips from a copied list.
            if (p.Clips.Any(c => c.ProjectId == null))
            {
                row.Children.Add(Button("Alle clips maken", "Elke clip als TikTok-video laten maken (op de achtergrond)", () =>
                {
                    foreach (var clip in p.Clips.Where(c => c.ProjectId == null).ToList())
                        MakeClip(clip);
                }));
            }
        }
        // Shown below the buttons in every state, including the error from making music.
        if (assistantError != null) Error(assistantError);
        foreach (var clip in p.Clips) ClipCard(p, clip);
    }
}
