/*
 * Collects Bible references, one per line, and a first day in a modal window, then turns each line
 * it can parse into a verse video planned one day after the last. The constructor docks the
 * instructions and the date row at the top and the buttons at the bottom, and leaves the text box
 * to fill the rest. Ask shows the window and builds the projects from the box text. It fills each
 * verse from a single translation and lists all lines it could not parse in one message.
 */
using System.Windows;
using System.Windows.Controls;
using BeeldKist.Bible;
using BeeldKist.Core;

namespace BeeldKist.Ui;

/// <summary>
/// A series of verse videos: one reference per line, planned one a day from the first day on.
/// </summary>
public sealed class SeriesDialog : Window
{
    readonly TextBox box;
    readonly DatePicker first;

    SeriesDialog()
    {
        Title = "Reeks versvideo's";
        Width = 560;
        Height = 520;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.CanResizeWithGrip;
        SetResourceReference(BackgroundProperty, "SurfaceBrush");

        var panel = new DockPanel { Margin = new Thickness(24) };
        var text = new TextBlock
        {
            Text = "Eén bijbeltekst per regel, bijvoorbeeld “Psalm 23:1” of “Johannes 3:16-17”. " +
                   "Elke tekst wordt een versvideo, ingepland op een eigen dag.",
            TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12),
        };
        DockPanel.SetDock(text, Dock.Top);
        panel.Children.Add(text);

        var day = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };
        day.Children.Add(new TextBlock { Text = "Eerste dag", VerticalAlignment = VerticalAlignment.Center, Width = 90 });
        // The first day defaults to tomorrow.
        first = new DatePicker { SelectedDate = DateTime.Today.AddDays(1) };
        day.Children.Add(first);
        DockPanel.SetDock(day, Dock.Top);
        panel.Children.Add(day);

        // Not the default button, so Enter starts a new line in the box.
        var buttons = LinesDialog.ButtonRow(this, "Reeks maken", false, 14);
        DockPanel.SetDock(buttons, Dock.Bottom);
        panel.Children.Add(buttons);

        box = new TextBox
        {
            AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalContentAlignment = VerticalAlignment.Top,
        };
        // Added last, so the DockPanel gives the box all the space left between the date row and
        // the buttons.
        panel.Children.Add(box);

        Content = panel;
        Loaded += (_, _) => box.Focus();
    }

    /// <summary>The verse videos of the series, sorted by the day they are planned for; empty when cancelled.</summary>
    public static List<VideoProject> Ask(Window owner)
    {
        var dialog = new SeriesDialog { Owner = owner };
        // Cancelling gives an empty list and shows no message.
        if (dialog.ShowDialog() != true) return [];

        // Uses the translation from the settings, else the default one, else an empty string.
        var translation = App.Settings.Translation ?? BibleText.DefaultTranslation ?? "";
        // With no date picked the series starts today; .Date drops any time of day.
        var day = (dialog.first.SelectedDate ?? DateTime.Today).Date;
        var series = new List<VideoProject>();
        var unknown = new List<string>();
        // Trim also strips the '\r' of Windows line ends, and blank lines are dropped so they use
        // no day.
        foreach (var line in dialog.box.Text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
        {
            if (!BookNames.TryParse(line, out var verse, out int last, out _))
            {
                unknown.Add(line);
                continue;
            }
            var project = VideoProject.NewVerse(Templates.Find("Vers van de dag"));
            project.Verse!.Reference = MainWindow.VerseReference(verse, last);
            project.Verse.Translation = translation;
            // When no text is found for the reference, the verse text is left empty.
            project.Verse.Text = BibleText.Text(translation, verse.Book, verse.Chapter, verse.Verse, last) ?? "";
            project.Name = project.Verse.Reference;
            // The offset counts only parsed lines, so skipped lines leave no gap: "Psalm 23:1",
            // "abc", "Johannes 3:16" are planned on day and day + 1.
            project.PlannedFor = day.AddDays(series.Count);
            series.Add(project);
        }
        if (unknown.Count > 0)
            MessageBox.Show(owner, "Deze regels zijn geen bijbeltekst en zijn overgeslagen:\n" + string.Join("\n", unknown), "BeeldKist");
        return series.OrderBy(p => p.PlannedFor).ToList();
    }
}
