/*
 * Shows a project in the result view and builds the panels of its tabs: the transcript with its
 * selection buttons, the verse panel, the slot panel of a template video, the template gallery,
 * and music helpers. ShowResult switches project and resets state tied to the old project, such as
 * undo and the motion baseline. After an edit, Refresh recomputes the labels and restyles each
 * transcript run, then schedules a save. The transcript is kept as one Run per word or pause in
 * pieces, with pieceOf mapping each Run back to its piece, and the selection handlers map the text
 * selection to those pieces. Template previews are made in the background in the shared Heavy
 * slot, once per format, and the gallery cards are then refreshed through Filter or BuildPanel.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BeeldKist.Bible;
using BeeldKist.Core;
using Microsoft.Win32;

namespace BeeldKist.Ui;

/// <summary>The result side: a project opened, its labels, the transcript, and the Vers and Vakjes panels and galleries.</summary>
public partial class MainWindow
{
    /// <summary>Opens a project from the list or a clip card; not while a recording is being made.</summary>
    internal void OpenProject(VideoProject p)
    {
        // While cts is set, a request to open a project is dropped without a message.
        if (cts is not null) return;
        ShowResult(p);
    }

    /// <summary>Shows a project in the result view; shown again, it keeps its tab and its undo.</summary>
    internal void ShowResult(VideoProject p)
    {
        // Showing the project that is already open keeps its tab, its undo history and its
        // assistant state.
        var same = ReferenceEquals(project, p);
        // The player is stopped before anything else changes, also when the same project is shown
        // again.
        if (project is not null) StopPlayer();
        if (!same)
        {
            // Called while project still points to the old project, before the switch.
            SaveNow();
            project = p;
            // Undo history, motion state and cover title belong to the old project and are
            // cleared.
            undo.Clear();
            motionUndo.Clear();
            motionState = null;
            // The state as shown is the baseline, so the first change can be undone.
            RememberMotion();
            assistantError = null;
            coverTitle = null;
        }
        StartView.Visibility = BusyView.Visibility = Visibility.Collapsed;
        ResultView.Visibility = Visibility.Visible;
        FileLabel.Text = p.Name;
        UpdateTabs();
        BuildTranscript();
        LoadPlayer();
        // Both the intro and the outro file are measured each time a project is shown.
        MeasureClip(p.Style.IntroFile!);
        MeasureClip(p.Style.OutroFile!);
        Refresh();
        // The same project stays on its tab; a different one opens on FirstTab.
        ShowTab(same ? currentTab : FirstTab);
    }

    /// <summary>The player's labels: the length, how much of the recording stays, and the framing.</summary>
    private void RefreshPreview()
    {
        if (project is null) return;
        var plan = project.Plan;
        LengthLabel.Text = Assistant.Clock(TotalLength(plan));
        LengthBar.Maximum = 1;
        // The bar shows the part of the recording that stays, between 0 and 1: 90 s kept of 120 s
        // gives 0.75. Without a recording, or with a zero original length, it is full instead of
        // dividing by zero.
        LengthBar.Value = project.WithoutRecording || plan.OriginalDuration <= TimeSpan.Zero
            ? 1 : plan.OutputDuration / plan.OriginalDuration;
        FramingLabel.Text = FramingText();
        // The overlay only shows once the player has a source.
        PlayerOverlay.Visibility = Player.Source is null ? Visibility.Collapsed : Visibility.Visible;
        PlayButton.IsEnabled = !rendering;
    }

    /// <summary>Everything that follows an edit: the labels, the update button, the transcript marks, and a save soon.</summary>
    private void Refresh()
    {
        if (project is null) return;
        RefreshPreview();
        var p = project;
        var plan = p.Plan;
        // The stats line depends on the kind: the verse reference and translation, the filled
        // slots ("3 van 5 vakjes gevuld"), or for a recording the words kept, pauses and fillers
        // taken out, and seconds saved.
        StatsLabel.Text = p.Kind switch
        {
            ProjectKind.Versvideo => p.Verse is { Reference.Length: > 0 } v ? $"{v.Reference} ({v.Translation})" : "Nog geen vers gekozen",
            ProjectKind.Sjabloonvideo => $"{p.Motion?.Media.Count(m => m is not null)} van {p.Motion?.Media.Count} vakjes gevuld",
            _ => $"{p.Words.Count(w => !w.Removed)} woorden · {plan.Pauses.Count} pauzes en {plan.FillersRemoved} stopwoordjes eruit · "
                 + $"{plan.RemovedDuration.TotalSeconds:0} s korter",
        };
        var made = File.Exists(p.OutputVideo);
        // The update button works only with no job running and an unsaved change; its text is
        // "Video maken" before there is an output, then "Bijwerken" or "Bijgewerkt".
        UpdateButton.IsEnabled = cts is null && p.IsChanged;
        UpdateButtonText.Text = !made ? "Video maken" : p.IsChanged ? "Bijwerken" : "Bijgewerkt";
        // During rendering the changed label is left alone.
        if (!rendering)
        {
            ChangedLabel.Text = made && p.IsChanged ? "Er is iets veranderd" : "";
            ChangedLabel.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        }

        foreach (var piece in pieces)
        {
            // A word is underlined only when it lies fully inside an insert: with an insert from
            // 2.0 to 5.0 s, a word from 4.5 to 5.2 s is not.
            var inserted = piece.Word is { } word && p.Inserts.Any(i => i.Range.Start <= word.Start && word.End <= i.Range.End);
            // Cut pieces are struck through and muted, pauses use the accent colour, and words
            // with emphasis are bold.
            piece.Run.TextDecorations = piece.IsCut ? TextDecorations.Strikethrough : inserted ? TextDecorations.Underline : null;
            piece.Run.SetResourceReference(TextElement.ForegroundProperty, piece.IsCut ? "MutedBrush" : piece.Silence is null ? "TextBrush" : "AccentBrush");
            piece.Run.FontWeight = piece.Word?.Emphasis == true ? FontWeights.Bold : FontWeights.Normal;
        }
        UpdateSelectionBar();
        SaveSoon();
    }

    /// <summary>The transcript: a run per word and per pause, in time order.</summary>
    private void BuildTranscript()
    {
        // Everything is cleared before the early return, so a project without a recording never
        // shows runs from the project before it.
        TranscriptDoc.Blocks.Clear();
        pieces.Clear();
        pieceOf.Clear();
        playingRun = null;
        if (project is null || project.WithoutRecording) return;

        var paragraph = new Paragraph();
        // Silences are sorted by start so they can be merged in one pass, with next as the index
        // of the first pause not yet placed.
        var silences = project.Silences.OrderBy(s => s.Pause.Start).ToList();
        int next = 0;
        void Add(Piece piece)
        {
            pieces.Add(piece);
            pieceOf[piece.Run] = piece;
            paragraph.Inlines.Add(piece.Run);
        }
        // A pause shows as ⏸ and its length in seconds with one decimal, formatted with the Dutch
        // culture.
        void Pause(Silence s) => Add(new Piece { Silence = s, Run = new Run($"⏸{s.Pause.Duration.TotalSeconds.ToString("0.0", Dutch)} ") });
        // A pause that starts at or before a word's start goes before that word: a pause at 3.0 s
        // comes before a word at 3.0 s.
        foreach (var word in project.Words)
        {
            while (next < silences.Count && silences[next].Pause.Start <= word.Start) Pause(silences[next++]);
            Add(new Piece { Word = word, Run = new Run(word.Text + " ") });
        }
        while (next < silences.Count) Pause(silences[next++]);
        // The whole transcript is one paragraph.
        TranscriptDoc.Blocks.Add(paragraph);
    }

    /// <summary>The words and pauses the selection in the transcript touches.</summary>
    private List<Piece> SelectedPieces()
    {
        var selection = TranscriptBox.Selection;
        // An empty selection (a caret alone) selects nothing, even inside a word.
        if (selection.IsEmpty) return [];
        // A piece counts when its run ends after the selection's start and starts before its end,
        // so a word touched only in part is included.
        return pieces.Where(p => p.Run.ContentEnd.CompareTo(selection.Start) > 0 && p.Run.ContentStart.CompareTo(selection.End) < 0).ToList();
    }

    private void OnTranscriptSelectionChanged(object sender, RoutedEventArgs e) => UpdateSelectionBar();

    /// <summary>The buttons under the transcript, for what is selected.</summary>
    private void UpdateSelectionBar()
    {
        var selected = SelectedPieces();
        var words = selected.Where(p => p.Word != null).Select(p => p.Word!).ToList();
        // The bar is hidden while rendering, because edits are not taken then.
        SelectionBar.Visibility = selected.Count > 0 && !rendering ? Visibility.Visible : Visibility.Collapsed;
        if (selected.Count == 0 || project is null) return;
        static Visibility Show(bool on) => on ? Visibility.Visible : Visibility.Collapsed;
        // A mixed selection shows both Cut and Restore.
        CutButton.Visibility = Show(selected.Any(p => !p.IsCut));
        RestoreButton.Visibility = Show(selected.Any(p => p.IsCut));
        // The clip button is not offered inside a project that is itself a clip.
        ClipButton.Visibility = Show(words.Count > 0 && project.Kind != ProjectKind.Clip);
        EmphasisButton.Visibility = InsertButton.Visibility = EditButton.Visibility = Show(words.Count > 0);
        if (words.Count == 0) return;
        // The label reads "Geen nadruk" only when every selected word already has emphasis,
        // matching OnEmphasis.
        EmphasisText.Text = words.All(w => w.Emphasis) ? "Geen nadruk" : "Nadruk";
        // The insert button takes an insert away when one overlaps the selected words and adds one
        // otherwise.
        InsertText.Text = InsertAt(words) != null ? "Beeld eraf" : "Beeld erbij…";
    }

    /// <summary>Gives the selected words emphasis, or takes it off when they all have it.</summary>
    private void OnEmphasis(object sender, RoutedEventArgs e)
    {
        // Not allowed during rendering, as in the selection bar.
        if (project is null || rendering) return;
        var words = SelectedPieces().Where(p => p.Word != null).Select(p => p.Word!).ToList();
        if (words.Count == 0) return;
        // Emphasis is turned on for all the words unless each one already has it, so a mixed
        // selection ends up fully emphasised.
        var on = !words.All(w => w.Emphasis);
        foreach (var word in words) word.Emphasis = on;
        Refresh();
    }

    /// <summary>The insert over (part of) these words, if there is one.</summary>
    private Insert? InsertAt(List<Word> words)
        => words.Count == 0 ? null : project?.Inserts.FirstOrDefault(i => i.Range.Start < words[^1].End && words[0].Start < i.Range.End);

    /// <summary>A time on the plan's output clock as a time in the rendered video: after the intro, at its speed.</summary>
    private TimeSpan InVideo(TimeSpan output)
        => project is null ? output : project.RenderedIntro + output / project.RenderedSpeed;

    // ---- Vers ----------------------------------------------------------------------------

    /// <summary>The reference as the verse video shows it: "Johannes 3:16-18".</summary>
    internal static string VerseReference(VerseRef verse, int lastVerse)
        => $"{BookNames.Names[verse.Book - 1]} {verse.Chapter}:{verse.Verse}{(lastVerse > verse.Verse ? "-" + lastVerse : "")}";

    /// <summary>
    /// Builds the Vers tab for a verse video: reference lookup, translation, editable text,
    /// background, and voice.
    /// </summary>
    private void BuildVersePanel()
    {
        Panel.Children.Clear();
        // Only a project with a verse gets this panel; otherwise it stays empty.
        if (project?.Verse is not { } verse) return;
        buildingStyle = true;

        Section("VERS", "Typ een bijbeltekst, bijvoorbeeld “Psalm 23:1” of “Johannes 3:16-17”, en kies Opzoeken.", first: true);
        var reference = new TextBox { Text = verse.Reference, Width = 200, VerticalContentAlignment = VerticalAlignment.Center };
        // Enter in the reference box looks the verse up just like the button.
        reference.KeyDown += (_, e) => { if (e.Key == Key.Enter) LookUpVerse(verse, reference.Text); };
        Row(reference, Button("Opzoeken", "De tekst uit de vertaling halen", () => LookUpVerse(verse, reference.Text)));

        var translations = BibleText.Available();
        // With no translation installed there are no translation chips, and the text has to be
        // typed in by hand.
        if (translations.Count == 0)
            Hint("Er is geen Nederlandse vertaling gevonden (Mijn Bijbelstudie). Typ de tekst dan zelf hieronder.");
        var translationRow = Row();
        foreach (var (abbreviation, title) in translations)
        {
            // Choosing a translation also stores it as the application's default and saves the
            // settings at once.
            var chip = Choice(abbreviation, verse.Translation == abbreviation, () =>
            {
                verse.Translation = App.Settings.Translation = abbreviation;
                App.Settings.Save();
                // The text is fetched again only when the stored reference can be parsed; when the
                // lookup finds nothing, the old text stays.
                if (BookNames.TryParse(verse.Reference, out var v, out int last, out _))
                    verse.Text = BibleText.Text(abbreviation, v.Book, v.Chapter, v.Verse, last) ?? verse.Text;
            });
            chip.ToolTip = title;
            translationRow.Children.Add(chip);
        }

        Section("TEKST", "Zo komt hij in beeld. Je kunt hem hier ook zelf aanpassen.");
        var text = new TextBox { Text = verse.Text, TextWrapping = TextWrapping.Wrap, MinHeight = 90 };
        // Each keystroke writes the text into the verse and reports the change.
        text.TextChanged += (_, _) => { verse.Text = text.Text; StyleChanged(false); };
        Panel.Children.Add(text);
        // The length is worked out once, when the panel is built.
        Hint($"Lengte: ongeveer {VerseLength().TotalSeconds:0} seconden.");

        Section("ACHTERGROND", "Een foto of filmpje achter de tekst. Zonder achtergrond komt er een rustig, bewegend kleurverloop.");
        FileRow("Beeld", verse.Background, v => verse.Background = v, MediaFilter);

        Section("STEM", "Wie leest de tekst voor? De stem begint na een korte stilte; de video duurt zo lang als de stem.");
        var voices = Row(Choice("Geen stem", verse.Voice == VoiceMode.Geen, () => verse.Voice = VoiceMode.Geen));
        var computer = Choice("Computerstem", verse.Voice == VoiceMode.Windows, () => verse.Voice = VoiceMode.Windows);
        // The computer voice can only be chosen when Windows has a Dutch voice.
        computer.IsEnabled = Voice.DutchVoiceName != null;
        voices.Children.Add(computer);
        voices.Children.Add(Choice("Eigen opname", verse.Voice == VoiceMode.Eigen, () => verse.Voice = VoiceMode.Eigen));
        if (Voice.DutchVoiceName == null)
            Hint("Er is geen Nederlandse voorleesstem in Windows. Voeg die toe via Instellingen > Tijd en taal > Spraak.");
        // The recording file row is shown only when an own recording is chosen.
        if (verse.Voice == VoiceMode.Eigen)
            FileRow("Opname", verse.VoiceFile, v => verse.VoiceFile = v,
                "Geluid|" + string.Join(";", AudioExtensions.Select(e => "*" + e)) + "|Alle bestanden|*.*",
                "Spreek de tekst in, bijvoorbeeld met je telefoon, en kies het bestand hier.");
        buildingStyle = false;
    }

    private void LookUpVerse(VerseVideo verse, string typed)
    {
        if (project is null) return;
        // Input that does not parse changes nothing and shows an example.
        if (!BookNames.TryParse(typed, out var v, out int last, out _))
        {
            MessageBox.Show(this, "Dat herken ik niet als bijbeltekst. Bijvoorbeeld: Psalm 23:1 of Johannes 3:16-17.", "BeeldKist");
            return;
        }
        // The reference is rewritten in its standard form, such as "Johannes 3:16-18", and also
        // becomes the project name; when the last verse is not after the first verse, no range is
        // shown.
        verse.Reference = project.Name = VerseReference(v, last);
        // If the translation has no text for the reference, the old text stays.
        verse.Text = BibleText.Text(verse.Translation, v.Book, v.Chapter, v.Verse, last) ?? verse.Text;
        FileLabel.Text = project.Name;
        StyleChanged(true);
    }

    // ---- Vakjes --------------------------------------------------------------------------

    private void BuildSlotsPanel()
    {
        Panel.Children.Clear();
        // Only a template video has a Motion, so other projects get an empty panel.
        if (project?.Motion is not { } motion) return;
        buildingStyle = true;
        var template = MotionTemplates.Find(motion.Template);
        // At least one slot is asked for, even when no media has been added yet.
        var slots = template.SlotsFor(Math.Max(1, motion.Media.Count));

        Section("VAKJES", $"{template.Name}: elk vakje is een foto of filmpje op de maat van de muziek, met een tekst erbij. "
            + "Een leeg vakje krijgt een achtergrond van het sjabloon.", first: true);
        Row(Button("Foto's en filmpjes toevoegen…", "Foto's en filmpjes in de lege vakjes zetten", AddMotionMedia),
            Button("Teksten plakken…", "Eén regel per vakje, bijvoorbeeld een lied of een bijbeltekst", PasteMotionTexts));

        for (int i = 0; i < slots.Count; i++)
        {
            // The loop index is copied into slot so each button and text box handler keeps its own
            // slot number and does not see i after the loop.
            int slot = i;
            // Apply gives the settings in effect for this slot, which the labels and choice lists
            // show.
            var applied = motion.Apply(slots[i], i);
            // A slot beyond the media list counts as empty and shows the template's sample.
            var media = i < motion.Media.Count ? motion.Media[i] : null;
            Section($"VAKJE {i + 1}", media is null
                ? $"Leeg: {template.SampleFor(i)} van het sjabloon · {EffectName(applied.Effect)}"
                : $"{(IsImageFile(media) ? "Foto" : "Filmpje")}: {Path.GetFileName(media)} · {EffectName(applied.Effect)}");
            var actions = Row(Button("Kiezen…", "Een foto of filmpje voor dit vakje", () => ChooseSlotMedia(slot)));
            if (media is not null)
                actions.Children.Add(Button("Leegmaken", "Terug naar de achtergrond van het sjabloon", () => { motion.Media[slot] = null; StyleChanged(true); }));
            if (i > 0)
                actions.Children.Add(Button("Naar voren", "Met het vakje ervoor wisselen", () => { motion.Swap(slot, slot - 1); StyleChanged(true); }));

            // A slot beyond the texts list starts with an empty text.
            var text = new TextBox { Text = i < motion.Texts.Count ? motion.Texts[i] : "", Margin = new Thickness(0, 4, 0, 2) };
            text.TextChanged += (_, _) =>
            {
                while (motion.Texts.Count <= slot) motion.Texts.Add("");
                // The texts list is first padded with empty strings, so setting this slot's text
                // never goes out of range.
                motion.Texts[slot] = text.Text;
                StyleChanged(false);
            };
            Panel.Children.Add(text);

            var transitions = Enum.GetValues<Transition>();
            // When the current value is not among the choices, FindIndex gives -1 and the list
            // starts with nothing selected.
            Row(Label("Beeld"), Combo(EffectChoices.Select(c => c.Label), Array.FindIndex(EffectChoices, c => c.Effect == applied.Effect),
                k => motion.SetEffect(slot, EffectChoices[k].Effect)));
            Row(Label("Overgang"), Combo(transitions.Select(t => t == Transition.Knip ? "Gewoon" : TransitionName(t)), Array.IndexOf(transitions, applied.Next),
                k => motion.SetTransition(slot, transitions[k])));
            Row(Label("Tekst"), Combo(TextChoices.Select(c => c.Label), Array.FindIndex(TextChoices, c => c.Animation == applied.Animation),
                k => motion.SetAnimation(slot, TextChoices[k].Animation)));
        }

        Section("TEMPO", "Hoe lang elk beeld blijft staan, in tellen van de muziek.");
        var pace = Row();
        foreach (var (value, label) in new[] { (0.5, "Vlot"), (1.0, "Normaal"), (1.5, "Rustig"), (2.0, "Traag") })
            pace.Children.Add(Choice(label, Math.Abs(motion.Pace - value) < 0.01, () => motion.Pace = value));
        Hint($"Lengte: ongeveer {MotionLength().TotalSeconds:0} seconden.");

        Section("BEGIN EN EINDE", "Een kant-en-klaar filmpje met je naam ervoor of erachter.");
        // The intro and outro of a template video are stored by clip name; null keeps the
        // template's own.
        MotionStockRow("Begin", StockKind.Intro, motion.Intro, template.Intro, v => motion.Intro = v);
        MotionStockRow("Einde", StockKind.Afsluiter, motion.Outro, template.Outro, v => motion.Outro = v);
        buildingStyle = false;
    }

    /// <summary>A choice list; the handler comes after the current choice is set, so building it changes nothing.</summary>
    private ComboBox Combo(IEnumerable<string> items, int selected, Action<int> choose)
    {
        // SelectedIndex is set in the initializer, before the handler is attached.
        var combo = new ComboBox { ItemsSource = items.ToList(), SelectedIndex = selected, Width = 170, Margin = new Thickness(3) };
        // An index of -1 (nothing selected) is ignored.
        combo.SelectionChanged += (_, _) => { if (combo.SelectedIndex >= 0) { choose(combo.SelectedIndex); StyleChanged(true); } };
        return combo;
    }

    private void ChooseSlotMedia(int slot)
    {
        var motion = project?.Motion;
        if (motion is null) return;
        var dialog = new OpenFileDialog { Title = "Foto of filmpje voor vakje " + (slot + 1), Filter = MediaFilter };
        // Cancelling the dialog leaves the slot as it was.
        if (dialog.ShowDialog(this) != true) return;
        while (motion.Media.Count <= slot) motion.Media.Add(null);
        while (motion.Texts.Count < motion.Media.Count) motion.Texts.Add("");
        // Media was first padded with nulls up to this slot and Texts up to the same count, so the
        // index is in range and both lists have the same length.
        motion.Media[slot] = dialog.FileName;
        StyleChanged(true);
    }

    /// <summary>The intro or outro of a template video by stock clip name; none chosen keeps the template's own.</summary>
    private void MotionStockRow(string label, StockKind kind, string? current, string? own, Action<string?> set)
    {
        var row = Row(Label(label));
        // Null stands for the template's own clip, shown by name, or "Geen" when the template has
        // none.
        row.Children.Add(Choice(own is null ? "Geen" : $"Van het sjabloon ({own})", current is null, () => set(null)));
        // The template's own clip is left out of the list, so it is not offered twice.
        foreach (var clip in StockClips.All.Where(c => c.Kind == kind && c.Name != own))
            row.Children.Add(Choice(clip.Name, current == clip.Name, () => set(clip.Name)));
    }

    // ---- The template galleries ------------------------------------------------------------

    private static (string Video, string Thumb) PreviewFiles(MotionTemplate template, OutputFormat format)
        => Pipeline.MotionPreviewFiles(template, format);

    /// <summary>An image file, decoded small and read at once (the file stays free); null when it is not there.</summary>
    private static BitmapImage? LoadThumb(string file, int width)
    {
        // A missing file gives null without raising an error.
        if (!File.Exists(file)) return null;
        try
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole file during EndInit, which is why the file stays free
            // afterwards.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(file);
            // Decoding at the given width keeps memory small for thumbnails.
            bitmap.DecodePixelWidth = width;
            bitmap.EndInit();
            // Freezing makes the image unchangeable and usable from any thread.
            bitmap.Freeze();
            return bitmap;
        }
        catch { return null; }
    }

    /// <summary>Makes the previews of every template in this format, one at a time in the heavy slot, once per session.</summary>
    private async void StartPreviews(OutputFormat format)
    {
        // The same guards as for the stock clips: no second run, one try per format, and nothing
        // to do when every thumbnail exists.
        if (previewsRunning || !previewsTried.Add(format) || MotionTemplates.All.All(t => File.Exists(PreviewFiles(t, format).Thumb))) return;
        previewsRunning = true;
        try
        {
            // Only templates without a thumbnail are made, one at a time.
            foreach (var template in MotionTemplates.All.Where(t => !File.Exists(PreviewFiles(t, format).Thumb)))
            {
                await Heavy.WaitAsync(appClosing.Token);
                // A failed template is skipped; only cancellation ends the loop.
                try { await Pipeline.MotionPreviewAsync(template, format, appClosing.Token); }
                catch (Exception e) when (e is not OperationCanceledException) { }
                finally { Heavy.Release(); }
                // The status is updated after each template.
                UpdatePreviewStatus();
                // The gallery is only touched while the Sjablonen tab shows a template project in
                // this same format.
                if (currentTab != Tab.Sjablonen || project?.Motion is null || project.Style.Format != format) continue;
                // The big preview is rebuilt when it is the one that came; otherwise only the cards.
                if (template.Name == (motionSelected ?? project.Motion.Template)) BuildPanel();
                else Filter();
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            // Cleared before the final status, so the text switches from "being made" to a count
            // of what is missing.
            previewsRunning = false;
            UpdatePreviewStatus();
        }
    }

    private void UpdatePreviewStatus()
    {
        if (project is null) return;
        var format = project.Style.Format;
        // With 3 of 20 thumbnails missing during a run, the text is "nog 3 van 20…"; with none
        // missing it is empty.
        var missing = MotionTemplates.All.Count(t => !File.Exists(PreviewFiles(t, format).Thumb));
        previewStatus.Text = missing == 0 ? ""
            : previewsRunning ? $"Voorbeelden worden gemaakt: nog {missing} van {MotionTemplates.All.Count}…"
            : $"{missing} voorbeelden zijn er nog niet.";
    }

    /// <summary>"Gebruik dit sjabloon": the template shown becomes the project's, then on to the slots.</summary>
    private void Use(object sender, RoutedEventArgs e)
    {
        if (project?.Motion is null) return;
        // The template looked at in the gallery, or else the project's current one.
        var selected = MotionTemplates.Find(motionSelected ?? project.Motion.Template);
        // Cleared so the gallery opens on the project's template next time.
        motionSelected = null;
        // Choosing the template the project already has does not reset it; only a different
        // template is applied, which can also change the project name.
        if (selected.Name != project.Motion.Template)
        {
            project.UseMotionTemplate(selected);
            FileLabel.Text = project.Name;
            StyleChanged(false);
            LoadPlayer();
        }
        // The Vakjes tab always opens next, also when the template did not change.
        ShowTab(Tab.Vakjes);
    }

    /// <summary>The template cards of the motion gallery (its last row) by category and search.</summary>
    private void Filter()
    {
        // Works only when the gallery's WrapPanel is the panel's last child; otherwise nothing
        // happens.
        if (project?.Motion is null || Panel.Children.Count == 0 || Panel.Children[^1] is not WrapPanel grid) return;
        grid.Children.Clear();
        var format = project.Style.Format;
        var shown = motionSelected ?? project.Motion.Template;
        // A null category shows every category; motionSearch is compared as stored against the
        // lower-cased name, description and category, with an ordinal, case-sensitive Contains.
        foreach (var t in MotionTemplates.All.Where(t => (motionCategory is null || t.Category == motionCategory)
                     && (t.Name + " " + t.Description + " " + t.Category).ToLowerInvariant().Contains(motionSearch)))
        {
            // Cards are 110 wide; the height follows the format: 196 for Staand (about 9:16), 62
            // for Liggend (about 16:9), 110 square.
            var canvas = new Border
            {
                Width = 110, Height = format == OutputFormat.Staand ? 196 : format == OutputFormat.Liggend ? 62 : 110,
                CornerRadius = new CornerRadius(8), ClipToBounds = true, Background = Brushes.Black,
            };
            // A missing or unreadable thumbnail gives "…" until StartPreviews makes it.
            var thumb = LoadThumb(PreviewFiles(t, format).Thumb, 220);
            canvas.Child = thumb is null
                ? new TextBlock { Text = "…", Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
                : new Image { Source = thumb, Stretch = Stretch.UniformToFill };
            var body = new StackPanel();
            body.Children.Add(canvas);
            body.Children.Add(new TextBlock { Text = t.Name, FontSize = 12, FontWeight = FontWeights.SemiBold, Margin = new Thickness(1, 5, 1, 0),
                TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 110 });
            body.Children.Add(new TextBlock { Text = t.Category, Style = (Style)FindResource("Muted"), FontSize = 11 });
            // The card marked active is the template being looked at, or else the project's own.
            var active = t.Name == shown;
            var card = new Border { Padding = new Thickness(7), Margin = new Thickness(5), CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(active ? 2 : 1), Child = body, Cursor = Cursors.Hand, ToolTip = t.Description };
            card.SetResourceReference(Border.BackgroundProperty, active ? "AccentSoftBrush" : "PanelBrush");
            card.SetResourceReference(Border.BorderBrushProperty, active ? "AccentBrush" : "PanelBrush");
            // A click only selects the template for viewing; the project changes only through Use.
            card.MouseLeftButtonUp += (_, _) => { motionSelected = t.Name; BuildPanel(); };
            grid.Children.Add(card);
        }
    }

    /// <summary>A small picture of a style: its letters on its card colour, the spoken word lit, where the captions sit.</summary>
    private UIElement TemplatePreview(VideoStyle t)
    {
        // The base look of the caption style decides font, weight, slant and box.
        var look = SubtitleWriter.BaseLook(t.Captions);
        // Upper case uses the Dutch culture, as in the other Dutch text handling here.
        string Case(string s) => t.Uppercase ? s.ToUpper(Dutch) : s;
        var text = new TextBlock
        {
            FontFamily = new FontFamily(look.Font), FontSize = 13, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center,
            FontWeight = look.Bold ? FontWeights.Bold : FontWeights.Normal, FontStyle = look.Italic ? FontStyles.Italic : FontStyles.Normal,
            Foreground = look.WhiteBox ? Brushes.Black : Brushes.White,
        };
        text.Inlines.Add(new Run(Case("Zo ziet het ")));
        // The second word shows the highlight colour, as the spoken word does in the captions.
        text.Inlines.Add(new Run(Case("eruit")) { Foreground = new SolidColorBrush(Hex(t.HighlightColor)) });
        // A white box has black letters; otherwise a box uses the card colour, and without a box
        // the letters are white on the background.
        var caption = new Border
        {
            Child = text, Padding = new Thickness(5, 2, 5, 2), CornerRadius = new CornerRadius(4), Margin = new Thickness(8),
            Background = look.WhiteBox ? Brushes.White : look.Box ? new SolidColorBrush(Hex(t.CardColor)) : null,
            VerticalAlignment = t.Position switch { CaptionPosition.Boven => VerticalAlignment.Top, CaptionPosition.Midden => VerticalAlignment.Center, _ => VerticalAlignment.Bottom },
        };
        // The height follows the format: 150 for Staand, 76 for Liggend, 120 for any other, on a
        // gradient from the card colour to black.
        return new Border
        {
            Height = t.Format == OutputFormat.Staand ? 150 : t.Format == OutputFormat.Liggend ? 76 : 120,
            CornerRadius = new CornerRadius(8), Child = caption,
            Background = new LinearGradientBrush(Hex(t.CardColor), Colors.Black, 90),
        };
    }

    // ---- Muziek --------------------------------------------------------------------------

    private bool MatchesMusicFilter((string File, string Sub) track)
        => musicTag is null || string.Equals(track.Sub, musicTag, StringComparison.OrdinalIgnoreCase);

    private void ChooseMusicTrack(string file)
    {
        if (project is null) return;
        // An own file replaces the built-in track, so only one of the two is set.
        project.Style.MusicFile = file;
        project.Style.BuiltInMusic = null;
        StyleChanged(true);
    }

    /// <summary>
    /// Previewing only plays the file; it does not change the project.
    /// </summary>
    private void PreviewTrack(string file) => PreviewFile(file);
}
