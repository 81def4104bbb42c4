/*
 * Drives the main window's side panel. Tab clicks go to ShowTab, which adjusts the requested tab
 * to the project kind, sets the toggle and card states, then calls BuildPanel to refill the panel
 * for the current tab. The style panel is built from project.Style, and each of its controls
 * writes straight into that object and calls StyleChanged. StyleChanged records a combined
 * motion-and-style snapshot for undo, refreshes, and usually rebuilds the panel. The buildingStyle
 * flag silences StyleChanged while the panel is being filled, and template import and export go
 * through file dialogs and Templates.
 */
using BeeldKist.Core;
using Microsoft.Win32;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
namespace BeeldKist.Ui;

public partial class MainWindow : Window
{
    // Een tabblad opent direct, zonder aparte knop ernaast
    private void OnTab(object sender, RoutedEventArgs e) => ShowTab(
        sender == SlotsTab ? Tab.Vakjes : sender == EffectsTab ? Tab.Effecten : sender == TemplatesTab ? Tab.Sjablonen
        : sender == StyleTab ? Tab.Stijl : sender == MusicTab ? Tab.Muziek : sender == ClipsTab ? Tab.Clips
        : sender == PublishTab ? Tab.Plaatsen : sender == VerseTab ? Tab.Vers : Tab.Tekst);

    /// <summary>
    /// Test hook that shows the start view as the app itself would.
    /// </summary>
    internal void ShowHomeForTest() => ShowStart();

    /// <summary>
    /// Test hook that runs the same handler as the undo button, with this window as sender.
    /// </summary>
    internal void UndoForTest() => OnUndo(this, new RoutedEventArgs());

    /// <summary>
    /// Lists every toggle button under HomePanel, at any depth of the logical tree, not only the
    /// direct children.
    /// </summary>
    internal IEnumerable<System.Windows.Controls.Primitives.ToggleButton> HomeToggles()
        => Descendants(HomePanel).OfType<System.Windows.Controls.Primitives.ToggleButton>();
    internal IEnumerable<TextBox> HomeTextBoxes()
        => Descendants(HomePanel).OfType<TextBox>();

    /// <summary>
    /// Walks the logical tree depth-first and lazily, yielding each node before its own
    /// descendants. OfType drops logical children that are not DependencyObjects, such as plain
    /// string content, so they are never visited or recursed into.
    /// </summary>
    private static IEnumerable<DependencyObject> Descendants(
        DependencyObject parent)
    {
        foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
        {
            yield return child;
            foreach (var c in Descendants(child)) yield return c;
        }
    }

    /// <summary>
    /// Same walk over the side panel, so callers can inspect the combo boxes the current tab
    /// builder created.
    /// </summary>
    internal IEnumerable<ComboBox> PanelCombos()
        => Descendants(Panel).OfType<ComboBox>();
    internal IEnumerable<System.Windows.Controls.Primitives.ToggleButton> PanelToggles()
        => Descendants(Panel).OfType<System.Windows.Controls.Primitives.ToggleButton>();
    /// <summary>
    /// Shows a tab and optionally scrolls, for screenshots. scrollPart is a fraction of the content
    /// height: 0.5 with an ExtentHeight of 2000 scrolls to 1000. A value of zero or less leaves the
    /// view at the top, because ShowTab already scrolled there.
    /// </summary>
    internal void ShowTabForScreenshot(Tab tab, bool scrollToEnd = false,
        double scrollPart = 0.0)
    {
        ShowTab(tab);
        // Forces layout first so ExtentHeight and ScrollToEnd refer to the freshly built panel,
        // not the content of the previous tab.
        PanelScroll.UpdateLayout();
        if (scrollToEnd) PanelScroll.ScrollToEnd();
        else if (scrollPart > 0) PanelScroll.ScrollToVerticalOffset(PanelScroll.ExtentHeight * scrollPart);
    }

    /// <summary>
    /// Shows or hides tab buttons by project kind. With no project, both flags are false, so Text,
    /// Clips and the undo button stay visible.
    /// </summary>
    private void UpdateTabs()
    {
        bool verse = project?.Kind == ProjectKind.Versvideo;
        bool template = project?.Kind == ProjectKind.Sjabloonvideo;

        TextTab.Visibility = verse || template ? Visibility.Collapsed : Visibility.Visible;
        VerseTab.Visibility = verse ? Visibility.Visible : Visibility.Collapsed;
        SlotsTab.Visibility = template ? Visibility.Visible : Visibility.Collapsed;
        ClipsTab.Visibility = verse || template || project?.Kind == ProjectKind.Clip
            ? Visibility.Collapsed : Visibility.Visible;

        // Undo is hidden for verse projects only; every other kind keeps the button.
        UndoButton.Visibility = verse ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Normalises the requested tab, marks exactly one toggle as checked, switches between the text
    /// card and the panel card, then rebuilds and scrolls to the top.
    /// </summary>
    private void ShowTab(Tab tab)
    {
        // Requests for Tekst, Vers or Vakjes all resolve to whatever FirstTab gives for this
        // project, so callers never have to know which of the three applies.
        if (tab is Tab.Tekst or Tab.Vers or Tab.Vakjes) tab = FirstTab;
        // Projects without a recording cannot land on Clips.
        if (project?.WithoutRecording == true && tab == Tab.Clips) tab = FirstTab;
        // Runs after the FirstTab mapping, so a Clip project that is sent to Tekst here is not
        // redirected again.
        if (project?.Kind == ProjectKind.Clip && tab == Tab.Clips) tab = Tab.Tekst;
        // BuildPanel reads currentTab, so it must be set before the rebuild below.
        currentTab = tab;

        TextTab.IsChecked = tab == Tab.Tekst;
        VerseTab.IsChecked = tab == Tab.Vers;
        SlotsTab.IsChecked = tab == Tab.Vakjes;
        EffectsTab.IsChecked = tab == Tab.Effecten;
        TemplatesTab.IsChecked = tab == Tab.Sjablonen;
        StyleTab.IsChecked = tab == Tab.Stijl;
        MusicTab.IsChecked = tab == Tab.Muziek;
        ClipsTab.IsChecked = tab == Tab.Clips;
        PublishTab.IsChecked = tab == Tab.Plaatsen;

        // The text tab uses its own card and header; every other tab shares PanelCard.
        bool text = tab == Tab.Tekst;
        PanelCard.Visibility = text ? Visibility.Collapsed : Visibility.Visible;
        TextCard.Visibility = TextHeader.Visibility = text ? Visibility.Visible
            : Visibility.Collapsed;

        // Also called for the text tab, but BuildPanel has no case for Tekst, so the panel
        // contents are left as they were.
        BuildPanel();
        PanelScroll.ScrollToTop();
    }

    /// <summary>
    /// Refills Panel according to currentTab. A tab without a case, such as Tekst, does nothing
    /// here.
    /// </summary>
    private void BuildPanel()
    {
        switch (currentTab)
        {
            case Tab.Sjablonen:
                // For template-video projects, the templates tab shows the motion gallery in place
                // of the style templates.
                if (project?.Kind == ProjectKind.Sjabloonvideo) BuildMotionGalleryPanel();
                else BuildTemplatesPanel();
                break;
            case Tab.Vakjes: BuildSlotsPanel(); break;
            case Tab.Effecten: BuildEffectsPanel(); break;
            case Tab.Stijl: BuildStylePanel(); break;
            case Tab.Muziek: BuildMusicPanel(); break;
            case Tab.Clips: BuildClipsPanel(); break;
            case Tab.Plaatsen: BuildPublishPanel(); break;
            case Tab.Vers: BuildVersePanel(); break;
        }
    }

    /// <param name="rebuild">Niet bij elk tekstteken - dan sluit de klavier weer.</param>
    private void StyleChanged(bool rebuild = true)
    {
        // Skipped while BuildStylePanel is setting control values, so initialising a chip or text
        // box neither records undo nor triggers a nested rebuild.
        if (buildingStyle) return;
        // Takes the snapshot before refreshing, so the undo history sees every change the controls
        // make.
        RememberMotion();
        Refresh();
        // Text box handlers pass false; every other control rebuilds so dependent controls, such
        // as enabled states, follow the new values.
        if (rebuild) BuildPanel();
    }

    /// <summary>
    /// Joins the Motion JSON and the Style JSON with a U+0001 separator. Valid JSON must escape
    /// control characters inside strings, so the raw separator cannot appear in either part, and
    /// UndoMotion can split on it safely.
    /// </summary>
    private static string MotionSnapshot(VideoProject p) =>
        System.Text.Json.JsonSerializer.Serialize(p.Motion)
        + "\u0001" + p.Style.ToJson();

    /// <summary>
    /// Debounced undo recording. motionState holds the last seen snapshot; when it changes, the
    /// previous snapshot is pushed only if the last change was more than 1.2 s ago. The timestamp
    /// moves on every change, so edits at 0, 0.5 and 1.0 s push only once, at 0 s, and the whole
    /// burst becomes one undo step.
    /// </summary>
    private void RememberMotion()
    {
        if (project?.Motion == null) return;
        string now = MotionSnapshot(project);
        // The first call only sets the baseline; there is nothing earlier to undo to.
        if (motionState == null) { motionState = now; return; }
        if (now == motionState) return;

        if (DateTime.Now - motionLastPush > TimeSpan.FromSeconds(1.2))
        {
            motionUndo.Add(motionState);
            // Caps the history at 50 entries by dropping the oldest.
            if (motionUndo.Count > 50) motionUndo.RemoveAt(0);
        }
        motionLastPush = DateTime.Now;
        motionState = now;
    }

    /// <summary>
    /// Pops the newest snapshot and restores both Motion and Style from it, then refreshes and
    /// rebuilds so the controls show the restored values.
    /// </summary>
    private void UndoMotion()
    {
        if (project == null || motionUndo.Count == 0) return;
        string back = motionUndo[^1];
        motionUndo.RemoveAt(motionUndo.Count - 1);
        var parts = back.Split('\u0001');

        project.Motion = System.Text.Json.JsonSerializer.Deserialize<MotionFill>(parts[0]);
        var style = VideoStyle.FromJson(parts[1]);
        // If the style part cannot be read, the current style is kept while Motion is still
        // restored.
        if (style != null) project.Style = style;

        // Makes the restored snapshot the baseline, so RememberMotion does not push it back onto
        // the stack on the next refresh.
        motionState = back;
        motionLastPush = DateTime.MinValue;   // volgende verandering meteen onthouden
        Refresh();
        BuildPanel();
    }

    /// <summary>
    /// Rebuilds the style panel from scratch. Which sections appear depends on the kind: verse
    /// projects skip captions, title and sound; template projects stop after the image and logo
    /// settings.
    /// </summary>
    private void BuildStylePanel()
    {
        Panel.Children.Clear();
        if (project == null) return;

        buildingStyle = true;   // programmatisch bijwerken, niet opnieuw bouwen
        var s = project.Style;
        bool verse = project.Kind == ProjectKind.Versvideo;
        bool template = project.Kind == ProjectKind.Sjabloonvideo;

        Section("SJABLOON", "Kies een sjabloon onder Sjablonen; hier pas je de stijl verder aan.", true);
        var templates = Templates.All();
        // Looks first for a template whose look matches, then falls back to one with the same
        // name. The hint below appears only when the name matches but the look has been changed.
        var matched = templates.FirstOrDefault(t => t.SameLook(s)) ?? templates.FirstOrDefault(t => t.Name == s.Name);
        Row(new UIElement[]
        {
            new TextBlock { Text = s.Name, FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(3,0,8,0) },
            Button("Ander sjabloon…", "Naar het tabblad Sjablonen", () => ShowTab(Tab.Sjablonen)),
            Button("Bewaar als sjabloon…", "Deze stijl onthouden onder een eigen naam", SaveTemplate)
        });
        if (matched != null && !matched.SameLook(s))
            Hint("Aangepast voor deze video. Bewaar als sjabloon om deze stijl te onthouden.");

        if (!verse && !template)
        {
            Section("TITEL BOVENIN", "De eerste 3 seconden. Een vraag of belofte laat mensen blijven kijken.");
            var title = new TextBox { Text = project.Title,
                Margin = new Thickness(0, 6, 0, 0), IsEnabled = s.TitleCard };
            // Writes the title directly, without StyleChanged, so typing neither records an undo
            // step nor refreshes the preview.
            title.TextChanged += delegate
            {
                if (project is null) return;
                project.Title = title.Text;
            };
            // Toggling the title chip rebuilds the panel, which recreates the title box with the
            // new IsEnabled value.
            Row(new UIElement[] { Chip("Titel tonen", s.TitleCard,
                on => { s.TitleCard = on; StyleChanged(); }) });
            Panel.Children.Add(title);
        }

        Section("FORMAAT", "Ook maken als: na het maken komt dezelfde video er ook in die formaten bij.");
        // The format table is shared by the main choice and the extra formats.
        var formats = new (OutputFormat Format, string Label)[]
        {
            (OutputFormat.Staand, "Staand · TikTok, Shorts, Reels"),
            (OutputFormat.Liggend, "Liggend · YouTube"),
            (OutputFormat.Vierkant, "Vierkant · Instagram, Facebook")
        };
        var formatRow = Row();
        // foreach gives each iteration its own variable, so every Choice lambda captures its own
        // format.
        foreach (var (format, label) in formats)
            formatRow.Children.Add(Choice(label, s.Format == format, () => { s.Format = format; StyleChanged(); }));
        // Same condition as "not a verse project": extra formats are offered for all other kinds.
        if (project.Kind != ProjectKind.Versvideo)
        {
            var alsoRow = Row(new UIElement[]
            {
                new TextBlock { Text = "Ook maken als", VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(3,0,8,0) }
            });
            // Only formats other than the current main one get an extra-format chip.
            foreach (var (format, _) in formats.Where(f => f.Format != s.Format))
                alsoRow.Children.Add(Chip(format.ToString(), s.AlsoFormats.Contains(format), on =>
                {
                    if (on) s.AlsoFormats.Add(format);
                    else s.AlsoFormats.Remove(format);
                    StyleChanged();
                }));
        }

        if (!verse)
        {
            // The default arm describes the one look not listed above.
            string about = s.Captions switch
            {
                CaptionLook.Krachtig => "Krachtig: dikke letters, het woord dat je zegt springt even op. Echte TikTok-stijl.",
                CaptionLook.Klassiek => "Klassiek: hele zinnen op een donker vlak, rustig te lezen. Goed voor YouTube.",
                CaptionLook.Markeerstift => "Markeerstift: het woord dat je zegt krijgt een gekleurd vlak, alsof het is aangestreept.",
                CaptionLook.Minimaal => "Minimaal: kleine, rustige letters zonder rand. Voor gebed en stille momenten.",
                CaptionLook.Handschrift => "Handschrift: persoonlijke, handgeschreven letters.",
                CaptionLook.Kader => "Kader: zwarte letters op een wit vlak, zoals de tekst in de TikTok-app. Goed leesbaar zonder geluid.",
                CaptionLook.Typemachine => "Typemachine: letters van een oude schrijfmachine. Rustig en eerlijk.",
                CaptionLook.Gloed => "Gloed: witte letters met een gloed in de accentkleur, als neonlicht.",
                CaptionLook.Sierlijk => "Sierlijk: schuine, plechtige letters. Mooi voor bijbelteksten.",
                CaptionLook.Stoer => "Stoer: hoge blokletters met een dikke rand. Valt op.",
                _ => "Rustig: Georgia, het woord dat je zegt licht op. De huisstijl."
            };
            // Template projects call this section "letters", since they have no spoken captions.
            Section(template ? "LETTERS" : "ONDERTITELS", about);
            var lookRow = Row();
            // One choice per enum value, labelled with the enum name itself.
            foreach (var look in Enum.GetValues<CaptionLook>())
                lookRow.Children.Add(Choice(look.ToString(), s.Captions == look, () => { s.Captions = look; StyleChanged(); }));
            // Template projects get no caption position row.
            if (!template)
            {
                var placeRow = Row(new UIElement[] { new TextBlock { Text = "Plek", VerticalAlignment = VerticalAlignment.Center,
                    Width = 60, Margin = new Thickness(3,0,0,0) } });
                foreach (var position in Enum.GetValues<CaptionPosition>())
                    placeRow.Children.Add(Choice(position.ToString(), s.Position == position,
                        () => { s.Position = position; StyleChanged(); }));
            }
            var sizeRow = Row(new UIElement[] { new TextBlock { Text = "Grootte", VerticalAlignment = VerticalAlignment.Center,
                Width = 60, Margin = new Thickness(3,0,0,0) } });
            foreach (var textSize in Enum.GetValues<CaptionSize>())
                sizeRow.Children.Add(Choice(textSize.ToString(), s.TextSize == textSize,
                    () => { s.TextSize = textSize; StyleChanged(); }));
        }
        else Section("KLEUR", "Voor de verwijzing en het stukje tekst dat net verschijnt.");

        var fx = Row();
        // Highlight colour swatches; each marks itself against the current s.HighlightColor.
        foreach (var (hex, tip) in Swatches)
            fx.Children.Add(Swatch(hex, tip, s.HighlightColor, () => { s.HighlightColor = hex; StyleChanged(); }));
        fx.Children.Add(Chip("HOOFDLETTERS", s.Uppercase, on => { s.Uppercase = on; StyleChanged(); }));
        // Verse mention settings only apply to normal recorded projects.
        if (!verse && !template)
            BuildVerseMentions(s);

        // Verse and template projects get the heading without an explanation.
        Section("BEELD", verse || template ? null
            : "Inzoomen: na elke knip komt het beeld afwisselend iets dichterbij. Dat verbergt de sprong en houdt het levendig.");
        if (!verse && !template)
            Row(new UIElement[]
            {
                Chip("Inzoomen bij elke knip", s.PunchIn, on => { s.PunchIn = on; StyleChanged(); }),
                Chip("Voortgangsbalk bovenin", s.ProgressBar, on => { s.ProgressBar = on; StyleChanged(); })
            });

        var h = Row(new UIElement[]
        {
            new TextBlock { Text = "Filter", VerticalAlignment = VerticalAlignment.Center, Width = 60, Margin = new Thickness(3,0,0,0) }
        });
        // The typed loop variable casts each value from the non-generic Enum.GetValues. Only
        // ZwartWit gets a hand-written label.
        foreach (ColorFilter cf in Enum.GetValues(typeof(ColorFilter)))
            h.Children.Add(Choice(cf == ColorFilter.ZwartWit ? "Zwart-wit" : cf.ToString(),
                s.Filter == cf, () => { s.Filter = cf; StyleChanged(); }));
        var vig = Row(new UIElement[] { Chip("Vignet (donkere randen)", s.Vignette,
            on => { s.Vignette = on; StyleChanged(); }) });
        // The blurred background option is not offered for template projects.
        if (!template)
            vig.Children.Add(Chip("Wazige achtergrond als iets niet past", s.BlurBackground,
                on => { s.BlurBackground = on; StyleChanged(); }));

        var cr = Row(new UIElement[]
        {
            new TextBlock { Text = "Kaartkleur", VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3,0,8,0),
                ToolTip = "Kleur van de eindkaart en van het vlak achter de titel" }
        });
        foreach (var (hex, tip) in CardColors)
            cr.Children.Add(Swatch(hex, tip, s.CardColor, () => { s.CardColor = hex; StyleChanged(); }));

        FileRow("Logo", s.LogoFile, path => { s.LogoFile = path; StyleChanged(); },
            "Afbeelding|*.png;*.jpg;*.jpeg;*.webp|Alle bestanden|*.*",
            "Een PNG met doorzichtige achtergrond werkt het mooist. Komt klein rechtsboven en groot op de eindkaart.");
        if (!verse && !template)
        {
            Section("GELUID",
                "Stem verbeteren haalt brom en ruis weg en maakt je stem gelijkmatiger. " +
                "Sneller afspelen houdt het tempo hoog; 1,1 of 1,2 klinkt nog natuurlijk.");
            Row(new UIElement[] { Chip("Stem verbeteren", s.VoiceEnhance,
                on => { s.VoiceEnhance = on; StyleChanged(); }) });
            var sp = Row(new UIElement[] { new TextBlock { Text = "Snelheid", VerticalAlignment = VerticalAlignment.Center,
                Width = 60, Margin = new Thickness(3,0,0,0) } });
            // Speeds are doubles, so the selected one is found within 0.001 instead of by exact
            // equality. Labels use the Dutch format: 1.15 becomes "1,15×" and 1.2 becomes "1,2×".
            foreach (var speed in new[] { 1d, 1.1, 1.15, 1.20, 1.25 })
                sp.Children.Add(Choice(speed == 1 ? "Normaal" : speed.ToString("0.0#", Dutch) + "×", Math.Abs(s.Speed - speed) < 0.001,
                    () => { s.Speed = speed; StyleChanged(); }));
        }

        // Template projects end here, so the flag must be cleared on this path too; otherwise
        // every later StyleChanged call would be ignored.
        if (template)
        {
            Hint("Begin en einde kies je onder Vakjes; lichtlek, korrel en stofjes onder Effecten.");
            buildingStyle = false; return;
        }

        Section("NAAMBALK",
            "Linksonder in beeld, een paar seconden na de titel (bij een audiogram de hele tijd). Wat na | staat, komt kleiner eronder.");
        var nameTag = new TextBox { Text = s.NameTag, Margin = new Thickness(0, 4, 0, 0) };
        // Passes false so typing does not rebuild the panel and replace this text box.
        nameTag.TextChanged += delegate { s.NameTag = nameTag.Text; StyleChanged(false); };
        Panel.Children.Add(nameTag);
        Hint("Bijvoorbeeld: Sanne Visser | TalteRen. Leeg laten = geen naambalk.");

        Section("BEGIN EN EIND");
        FileRow("Intro", s.IntroFile, path => { s.IntroFile = path; StyleChanged(); }, VideoFilter);
        Row(new UIElement[] { Chip("Eindkaart", s.EndCard, on => { s.EndCard = on; StyleChanged(); }) });
        // Enabled only while the end card chip is on; toggling the chip rebuilds the panel and
        // updates this.
        var endText = new TextBox { Text = s.EndCardText, Margin = new Thickness(0, 6, 0, 0), IsEnabled = s.EndCard };
        endText.TextChanged += delegate { s.EndCardText = endText.Text; StyleChanged(false); };
        Panel.Children.Add(endText);
        // Shows the end card length with at most one decimal, formatted in the current culture.
        Hint($"{VideoRenderer.EndCardLength.TotalSeconds:0.#} seconden aan het eind, met je logo als je dat hebt gekozen.");
        FileRow("Outro", s.OutroFile, path => { s.OutroFile = path; StyleChanged(); }, VideoFilter);
        // Clears the flag so user edits from now on reach StyleChanged.
        buildingStyle = false;
    }

    /// <summary>
    /// Saves the current style as a template file, named after the style or "Mijn stijl" when the
    /// name is empty.
    /// </summary>
    private void ExportTemplate()
    {
        if (project == null) return;

        var dlg = new SaveFileDialog
        {
            Title = "Sjabloon delen",
            FileName = (project.Style.Name.Length > 0 ? project.Style.Name : "Mijn stijl") + ".beeldkist-sjabloon",
            Filter = "Sjabloon van BeeldKist|*.beeldkist-sjabloon"
        };
        // ShowDialog returns bool?, so cancel and null both stop here.
        if (dlg.ShowDialog(this) != true) return;

        Templates.Export(project.Style, dlg.FileName);
    }

    /// <summary>
    /// Also accepts plain .json files as well as the app's own template extension.
    /// </summary>
    private void ImportTemplate()
    {
        var dlg = new OpenFileDialog
        {
            Title = "Sjabloon inlezen",
            Filter = "Sjabloon van BeeldKist|*.beeldkist-sjabloon;*.json"
        };
        if (dlg.ShowDialog(this) != true) return;

        // Any error from reading or applying the template is shown to the user instead of being
        // thrown.
        try
        {
            var style = Templates.Import(dlg.FileName);
            ApplyTemplate(style);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Dit sjabloon kan ik niet lezen: " + ex.Message, "BeeldKist");
        }
    }
}
