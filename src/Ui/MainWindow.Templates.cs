/*
 * Builds the side-panel controls for Bible verse mentions and for choosing, saving, sharing and
 * deleting style templates, and computes the length and framing text shown for the current
 * project. Every builder appends straight to Panel, so calls run in the order the rows should
 * appear. Most controls write their value through a callback and then call StyleChanged(true).
 * App.Settings remembers the chosen translation and template, while the fields clipLengths,
 * templateCategory and templateSearch carry state between panel rebuilds. MeasureClip fills
 * clipLengths in the background and calls Refresh once a length is known, so TotalLength can count
 * it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BeeldKist.Core;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace BeeldKist.Ui;

public partial class MainWindow : Window
{
    void BuildVerseMentions(VideoStyle s)
    {
        // The project is captured in a local so that the translation chip callbacks below
        // retranslate the verses of this same project.
        var p = project;
        var translations = BibleText.Available();
        Section("BIJBELVERZEN",
            translations.Count == 0
                ? "Noem je een bijbeltekst (“Johannes 8 vers 36”), dan kan de tekst in beeld. Daarvoor is " +
                  "Mijn Bijbelstudie nodig met een Nederlandse vertaling."
                : "Noem je een bijbeltekst (“Johannes 8 vers 36”), dan komt de tekst een paar seconden in beeld.");
        // Without any installed translation, only the header and its explanatory hint are shown.
        if (translations.Count == 0) return;

        Row(Chip("Verzen in beeld", s.ShowVerses, v => s.ShowVerses = v));

        // The saved translation decides which chip starts checked, falling back to
        // BibleText.DefaultTranslation when nothing is saved yet.
        var current = App.Settings.Translation ?? BibleText.DefaultTranslation;
        var translationRow = Row();
        foreach (var (abbr, name) in translations)
        {
            // Picking a translation saves it and rewrites every mention's text. A verse missing
            // from that translation gives null, stored as "", which shows "Niet gevonden" below
            // and disables that mention's chip.
            var chip = Choice(abbr, abbr == current, () =>
            {
                App.Settings.Translation = abbr;
                App.Settings.Save();
                // Elke genoemde tekst hertalen: zo blijft een gemengde video in een vertaling.
                foreach (var mention in p.Verses)
                {
                    mention.Text = BibleText.Text(abbr, mention.Book, mention.Chapter, mention.Verse,
                                                  mention.LastVerse) ?? "";
                    mention.Translation = abbr;
                }
            });
            chip.ToolTip = name;
            translationRow.Children.Add(chip);
        }

        // With translations but no mentions, a hint replaces the list and the method stops.
        if (p.Verses.Count == 0) { Hint("In deze opname is geen bijbeltekst met versnummer gevonden."); return; }

        foreach (var m in p.Verses)
        {
            var row = Row(Chip(m.Reference, m.Enabled, v => m.Enabled = v));
            ((Control)row.Children[0]).IsEnabled = s.ShowVerses && m.Text.Length > 0;
            var text = new TextBlock
            {
                Text = m.Text.Length > 0 ? m.Text : "Niet gevonden in deze vertaling.",
                FontFamily = (FontFamily)FindResource("TextFont"), FontSize = 14,
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6),
            };
            // A resource reference rather than a fixed brush, so the colour follows later changes
            // to the MutedBrush resource.
            text.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            Panel.Children.Add(text);
        }
    }

    // Een sjabloon is een hele stijl: kies je het, dan neemt de video die over. Wat
    // daarna aan Stijl of Muziek verandert, blijft toegestaan - het sjabloon is het
    // vertrekpunt, niet de straf.
    void ApplyTemplate(VideoStyle template)
    {
        // Without an open project there is nothing to apply the template to.
        if (project == null) return;
        project.Style = template.Clone();
        // Een clip is een clip: die blijft staand.
        if (project.Kind == ProjectKind.Clip)
            project.Style.Format = OutputFormat.Staand;

        // A title is only suggested when the template shows a title card and the project has no
        // title yet.
        if (template.TitleCard && string.IsNullOrWhiteSpace(project.Title))
            project.Title = project.SuggestTitle();

        // Van meegeleverde intro/outro hoort de lengte in de afspeellengte te tellen.
        MeasureClip(template.IntroFile);
        MeasureClip(template.OutroFile);

        // Wat je hier kiest, blijft het uitgangspunt tot je iets anders kiest.
        if (project.Kind == ProjectKind.LangeVideo) App.Settings.LongTemplate = template.Name;
        else if (project.Kind == ProjectKind.Audiogram) App.Settings.AudiogramTemplate = template.Name;
        else App.Settings.Template = template.Name;
        // The template name was stored per kind (LangeVideo to LongTemplate, Audiogram to
        // AudiogramTemplate, any other kind to Template) and is saved here before the style change
        // is signalled.
        App.Settings.Save();
        StyleChanged(true);
    }

    void SaveTemplate()
    {
        if (project == null) return;
        // A built-in style, or one named like a built-in, gets "Mijn stijl" as suggestion, since
        // the check below refuses built-in names.
        var suggestion = project.Style.IsBuiltIn || Templates.BuiltIn.Any(t => t.Name == project.Style.Name)
            ? "Mijn stijl" : project.Style.Name;
        var name = NameDialog.Ask(this, "Sjabloon bewaren", "Onder welke naam wil je deze stijl bewaren?",
                                  suggestion, "Bewaren");
        // A cancelled dialog or a blank name saves nothing.
        if (string.IsNullOrWhiteSpace(name)) return;
        // Names are trimmed and compared to built-in names ignoring case, so "mijn Stijl " and
        // "Mijn stijl" are treated as one name.
        if (Templates.BuiltIn.Any(t => t.Name.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            MessageBox.Show(this, "Die naam hoort bij een ingebouwd sjabloon. Kies een andere naam.",
                            "BeeldKist");
            return;
        }
        var saved = project.Style.Clone();
        saved.Name = name.Trim();
        Templates.Save(saved);
        // The project's style takes the saved name, so the template panel can still find it by
        // name once the look is changed.
        project.Style.Name = saved.Name;
        if (project.Kind == ProjectKind.LangeVideo) App.Settings.LongTemplate = saved.Name;
        else if (project.Kind == ProjectKind.Audiogram) App.Settings.AudiogramTemplate = saved.Name;
        else App.Settings.Template = saved.Name;
        App.Settings.Save();
        StyleChanged(true);
    }

    void DeleteTemplate(VideoStyle template)
    {
        // Anything but Yes leaves the template in place.
        if (MessageBox.Show(this,
                "Het sjabloon “" + template.Name + "” weggooien? Deze video houdt zijn stijl.",
                "BeeldKist", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
        Templates.Delete(template);
        // If the general template setting pointed at this template, that setting is cleared and
        // saved.
        if (App.Settings.Template == template.Name) { App.Settings.Template = null; App.Settings.Save(); }
        BuildStylePanel();
    }

    async void MeasureClip(string path)
    {
        // Blank paths, paths already measured and missing files are skipped, so each clip is
        // probed at most once while its measurement succeeds.
        if (string.IsNullOrWhiteSpace(path) || clipLengths.ContainsKey(path) || !File.Exists(path)) return;
        try
        {
            // The measured duration is cached by path and the view refreshed so TotalLength can
            // include it.
            clipLengths[path] = (await MediaProbe.ProbeAsync(path)).Duration;
            Refresh();
        }
        catch { }
    }

    TimeSpan TotalLength(CutPlan plan)
    {
        // Verse videos use VerseLength, template videos MotionLength, and all other kinds the
        // plan's output duration.
        var s = project.Style;
        // Een sjabloonvideo wordt op de maat van de muziek gemaakt; de sneden in het
        // plan zijn maar een voorbeeld en tellen niet mee.
        var length = project.Kind == ProjectKind.Versvideo ? VerseLength()
            : project.Kind == ProjectKind.Sjabloonvideo ? MotionLength()
            : plan.OutputDuration;
        // A template video ends with its music, so no end card or intro/outro is added.
        if (project.Kind == ProjectKind.Sjabloonvideo) return length;
        if (s.EndCard) length += VideoRenderer.EndCardLength;
        foreach (var clip in new[] { s.IntroFile, s.OutroFile })
            if (clip != null && clipLengths.TryGetValue(clip, out var d)) length += d;
        return length;
    }

    string FramingText()
    {
        var p = project;
        // Checks run in order: template video, verse video, landscape output, then portrait
        // output.
        if (p.Kind == ProjectKind.Sjabloonvideo)
        {
            // Until an output file exists the project only shows the template's preview.
            if (!File.Exists(p.OutputVideo))
                return "Dit is het voorbeeld van het sjabloon. Klik op Video maken voor je eigen video.";
            return "Sjabloon: " + p.Motion?.Template + ". Op de maat van de muziek.";
        }
        if (p.Kind == ProjectKind.Versvideo)
        {
            if (p.Verse?.Voice == VoiceMode.Windows) return "Voorgelezen door " + Voice.DutchVoiceName + ".";
            if (p.Verse?.Voice == VoiceMode.Eigen) return "Met je eigen stem.";
            return "Zonder stem: rustig leestempo.";
        }

        // Landscape output keeps a wide recording as it is and puts a portrait one between black
        // bars.
        if (p.Style.Format == OutputFormat.Liggend)
            return p.Info.IsPortrait
                ? "Staande opname in een liggende video: met zwarte randen."
                : "Liggend beeld, zoals opgenomen.";

        // Portrait output from a wide recording is cropped: around the face track when there is
        // one, otherwise at the centre.
        if (!p.Info.IsPortrait && p.Info.Width > p.Info.Height)
            return p.Track == null
                ? "Geen gezicht gevonden: het beeld is in het midden bijgesneden."
                : "Het beeld beweegt mee met je gezicht.";
        // Reached for recordings marked portrait or no wider than tall.
        return "Staande opname: er is niets bijgesneden.";
    }

    // ---- Opbouw van het paneel --------------------------------------------

    void Section(string title, string? hint = null, bool first = false)
    {
        // Every header but the first gets 24 px of space above it.
        Panel.Children.Add(new TextBlock { Text = title, Style = (Style)FindResource("PanelHeader"),
            Margin = new Thickness(0, first ? 0 : 24, 0, 4) });
        if (hint != null) Hint(hint);
    }

    void Hint(string text)
    {
        Panel.Children.Add(new TextBlock { Text = text, Style = (Style)FindResource("Muted"),
            FontSize = 12, Margin = new Thickness(0, 0, 0, 8) });
    }

    WrapPanel Row(params UIElement[] children)
    {
        // The row is added to Panel at once and returned, so callers can append more children
        // later.
        var row = new WrapPanel { Margin = new Thickness(-3, 2, 0, 2) };
        foreach (var child in children) row.Children.Add(child);
        Panel.Children.Add(row);
        return row;
    }

    ToggleButton Chip(string text, bool isChecked, Action<bool> set)
    {
        var chip = new ToggleButton { Content = text, IsChecked = isChecked,
            Style = (Style)FindResource("Chip"), Margin = new Thickness(3) };
        // The chip's new checked state is passed to the setter before the style change is
        // signalled.
        chip.Click += (_, _) => { set(chip.IsChecked == true); StyleChanged(true); };
        return chip;
    }

    ToggleButton Choice(string text, bool isChecked, Action select)
    {
        var chip = new ToggleButton { Content = text, IsChecked = isChecked,
            Style = (Style)FindResource("Chip"), Margin = new Thickness(3) };
        // The callback gets no state: a Choice always means "select this", whatever the toggle now
        // shows.
        chip.Click += (_, _) => { select(); StyleChanged(true); };
        return chip;
    }

    Button Button(string text, string tooltip, Action click)
    {
        var button = new Button { Content = text, ToolTip = tooltip,
            Style = (Style)FindResource("ActionButton"), Margin = new Thickness(3) };
        // Plain buttons do not call StyleChanged; the action itself decides what to update.
        button.Click += (_, _) => click();
        return button;
    }

    // Een rondje met alleen de kleur: genoeg om te zien waar je bent, zonder dat
    // dertig namen het paneel vullen.
    Button Swatch(string hex, string name, string current, Action pick)
    {
        // Hex strings are compared ignoring case, so "#ffcc00" marks "#FFCC00" as chosen.
        var chosen = string.Equals(current, hex, StringComparison.OrdinalIgnoreCase);
        var ellipse = new Ellipse { Width = 22, Height = 22, Fill = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString(hex)), StrokeThickness = 1 };
        ellipse.SetResourceReference(Shape.StrokeProperty, "LineBrush");
        var border = new Border
        {
            Width = 32, Height = 32, CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(2),
            Child = ellipse,
        };
        // The chosen swatch gets an accent ring; the others a ring in the surface colour.
        border.SetResourceReference(Border.BorderBrushProperty, chosen ? "AccentBrush" : "SurfaceBrush");

        // A template holding only a ContentPresenter drops the default button look, leaving just
        // the ringed circle.
        var button = new Button { Content = border, ToolTip = name, Cursor = Cursors.Hand,
            Margin = new Thickness(3),
            Template = new ControlTemplate(typeof(Button))
                { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) } };
        button.Click += (_, _) => { pick(); StyleChanged(true); };
        return button;
    }

    void FileRow(string label, string? current, Action<string?> set, string filter, string? hint = null)
    {
        // Only the file name is shown, trimmed with an ellipsis; the full path is in the tooltip.
        var name = new TextBlock { Text = string.IsNullOrEmpty(current) ? "Geen" : Path.GetFileName(current),
            VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 4, 0),
            TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 260, ToolTip = current };
        // A set path whose file no longer exists turns red and gets " (niet gevonden)" appended.
        name.SetResourceReference(TextBlock.ForegroundProperty,
            string.IsNullOrEmpty(current) || File.Exists(current) ? "MutedBrush" : "ErrorBrush");
        if (!string.IsNullOrEmpty(current) && !File.Exists(current)) name.Text += " (niet gevonden)";

        var left = new TextBlock { Text = label, Width = 60, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 0, 0) };

        var row = Row(left,
            Button("Kiezen…", label + " kiezen", () =>
            {
                var dialog = new OpenFileDialog { Title = label + " kiezen", Filter = filter };
                // A cancelled dialog leaves the value unchanged.
                if (dialog.ShowDialog(this) != true) return;
                set(dialog.FileName);
                StyleChanged(true);
            }), name);

        // The remove button only appears when a file is set; clicking it sets the value to null.
        if (!string.IsNullOrEmpty(current))
        {
            var remove = new Button
            {
                Content = new TextBlock { Text = "\uE711", FontFamily = (FontFamily)FindResource("IconFont"),
                    FontSize = 11 },
                Style = (Style)FindResource("ToolButton"), ToolTip = "Geen " + label.ToLowerInvariant(),
                Padding = new Thickness(8, 6, 8, 6),
            };
            remove.Click += (_, _) => { set(null); StyleChanged(true); };
            row.Children.Add(remove);
        }

        if (hint != null) Hint(hint);
    }

    // ---- Sjablonen ---------------------------------------------------------

    void BuildTemplatesPanel()
    {
        // The whole panel is rebuilt from scratch on each call.
        Panel.Children.Clear();
        if (project == null) return;
        // buildingStyle is set for the duration of the build and cleared at its end.
        buildingStyle = true;

        var s = project.Style;
        var templates = Templates.All();
        // The chosen template is found by comparing looks first, so a template applied under
        // another name is still marked; a look changed for this video finds it by name.
        var current = templates.FirstOrDefault(t => t.SameLook(s)) ?? templates.FirstOrDefault(t => t.Name == s.Name);

        Section("GEKOZEN", "Een sjabloon onthoudt de hele stijl: letters, kleuren, beeld, titel, eindkaart en muziek. " +
            "Daarna kun je alles nog aanpassen onder Stijl en Muziek.", first: true);

        // Without a matching template, the style's own name is shown.
        Row(new TextBlock { Text = current?.Name ?? s.Name, FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(3, 0, 8, 0) });
        if (!string.IsNullOrEmpty(current?.Description)) Hint(current.Description);
        // A template found by name but with a different look means the style was changed for this
        // video.
        if (current != null && !current.SameLook(s))
            Hint("Aangepast voor deze video. Bewaar als sjabloon om deze stijl te onthouden.");

        var actions = Row(
            Button("Bewaar als sjabloon…", "Deze stijl onthouden onder een eigen naam", SaveTemplate),
            Button("Delen…", "Dit sjabloon als bestand bewaren, om te delen of als reservekopie", ExportTemplate),
            Button("Inlezen…", "Een sjabloon inlezen dat iemand met je gedeeld heeft", ImportTemplate));
        // Only own templates offer a delete button.
        if (current is { IsBuiltIn: false })
            actions.Children.Add(Button("Verwijderen", "Dit eigen sjabloon weggooien", () => DeleteTemplate(current)));

        Section("KIES EEN SJABLOON", null);
        var templateCategories = Templates.Categories.ToList();
        // The own-templates category appears only when at least one template is not built in.
        if (templates.Any(t => !t.IsBuiltIn)) templateCategories.Add(MyTemplates);
        // "Alles" carries a null category, which the filter treats as no filter.
        var categories = Row(TemplateCategoryChip("Alles", null));
        foreach (var c in templateCategories)
            categories.Children.Add(TemplateCategoryChip(c, c));

        var search = new TextBox { Text = templateSearch, Width = 320, ToolTip = "Zoeken op naam of omschrijving" };
        Row(Label("Zoeken"), search);

        var grid = new WrapPanel { Margin = new Thickness(-5, 6, 0, 0) };
        Panel.Children.Add(grid);
        var empty = new TextBlock { Text = "Geen sjablonen gevonden.", Style = (Style)FindResource("Muted"),
            Visibility = Visibility.Collapsed };
        Panel.Children.Add(empty);

        // Fill only redraws the grid from the list loaded above, so typing in the search box does
        // not rebuild the panel or replace the box.
        void Fill()
        {
            grid.Children.Clear();
            var shown = 0;
            foreach (var t in templates)
            {
                // Null shows all; MyTemplates shows the non-built-in templates; any other value
                // must equal the template's category.
                var inCategory = templateCategory == null
                    ? true
                    : templateCategory == MyTemplates ? !t.IsBuiltIn : t.Category == templateCategory;
                if (!inCategory || !t.Matches(templateSearch)) continue;
                shown++;
                grid.Children.Add(TemplateCard(t, project.Style.SameLook(t)));
            }
            empty.Visibility = shown == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        Fill();
        // The trimmed search is kept in templateSearch, so it survives a rebuild through the
        // search box's initial text.
        search.TextChanged += (_, _) => { templateSearch = search.Text.Trim(); Fill(); };
        buildingStyle = false;
    }

    ToggleButton TemplateCategoryChip(string text, string category)
    {
        var chip = new ToggleButton { Content = text, IsChecked = templateCategory == category,
            Style = (Style)FindResource("Chip"), Margin = new Thickness(3) };
        // Changing the category rebuilds the whole panel, which also updates which category chip
        // is checked.
        chip.Click += (_, _) => { templateCategory = category; BuildPanel(); };
        return chip;
    }

    Border TemplateCard(VideoStyle t, bool chosen)
    {
        var body = new StackPanel();
        body.Children.Add(TemplatePreview(t));
        body.Children.Add(new TextBlock { Text = t.Name, FontWeight = FontWeights.SemiBold, FontSize = 13,
            Margin = new Thickness(2, 8, 2, 0), TextTrimming = TextTrimming.CharacterEllipsis });
        // The line under the name shows the built-in music, "Zonder muziek" for built-ins without
        // it, or "Eigen sjabloon" for own templates.
        var extra = t.BuiltInMusic != null ? "♪ " + t.BuiltInMusic
            : t.IsBuiltIn ? "Zonder muziek" : "Eigen sjabloon";
        body.Children.Add(new TextBlock { Text = extra, Style = (Style)FindResource("Muted"),
            FontSize = 11.5, Margin = new Thickness(2, 1, 2, 0) });

        var card = new Border
        {
            Width = 154, Padding = new Thickness(9), Margin = new Thickness(5), CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(chosen ? 2 : 1), Child = body, Cursor = Cursors.Hand,
            ToolTip = t.Description.Length > 0 ? t.Name + "\n" + t.Description : t.Name,
        };
        card.SetResourceReference(Border.BackgroundProperty, chosen ? "AccentSoftBrush" : "PanelBrush");
        card.SetResourceReference(Border.BorderBrushProperty, chosen ? "AccentBrush" : "PanelBrush");
        // Clicking a card applies that template at once.
        card.MouseLeftButtonUp += (_, _) => ApplyTemplate(t);
        return card;
    }

    static Color Hex(string hex)
    {
        // An unreadable colour string falls back to goldenrod instead of throwing; only
        // FormatException is caught.
        try { return (Color)ColorConverter.ConvertFromString(hex); }
        catch (FormatException) { return Colors.Goldenrod; }
    }
}
