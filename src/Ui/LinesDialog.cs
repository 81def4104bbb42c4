using System.Windows;
using System.Windows.Controls;

namespace BeeldKist.Ui;

/// <summary>
/// A small dialog with a text box: one entry per line goes in, the cleaned
/// list comes out.
/// </summary>
public sealed class LinesDialog : Window
{
    readonly TextBox box;

    LinesDialog(string title, string explanation)
    {
        Title = title;
        Width = 560;
        Height = 480;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.CanResizeWithGrip;
        SetResourceReference(BackgroundProperty, "SurfaceBrush");

        var panel = new DockPanel { Margin = new Thickness(24) };

        var text = new TextBlock { Text = explanation, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) };
        DockPanel.SetDock(text, Dock.Top);
        panel.Children.Add(text);

        // Not the default button, so Enter inserts a newline in the text box instead of closing
        // the dialog.
        var buttons = ButtonRow(this, "In de vakjes zetten", false, 14);
        DockPanel.SetDock(buttons, Dock.Bottom);
        panel.Children.Add(buttons);

        // the list gets the fill — it is the thing you came here for
        box = new TextBox
        {
            AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalContentAlignment = VerticalAlignment.Top,
        };
        // Added last so the DockPanel gives it the remaining space.
        panel.Children.Add(box);

        Content = panel;
        Loaded += (_, _) => box.Focus();
    }

    /// <summary>The confirm button and "Annuleren" at the foot of the small dialogs.</summary>
    internal static StackPanel ButtonRow(Window dialog, string okText, bool isDefault, double top)
    {
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, top, 0, 0),
        };
        var save = new Button
        {
            Content = okText, IsDefault = isDefault,
            Style = (Style)dialog.FindResource("PrimaryButton"),
            Margin = new Thickness(0, 0, 8, 0), Padding = new Thickness(18, 6, 18, 6),
        };
        // Setting DialogResult closes the dialog and makes ShowDialog return true.
        save.Click += (_, _) => { dialog.DialogResult = true; };
        var cancel = new Button
        {
            Content = "Annuleren", IsCancel = true,
            Style = (Style)dialog.FindResource("ActionButton"), Padding = new Thickness(18, 6, 18, 6),
        };
        buttons.Children.Add(save);
        buttons.Children.Add(cancel);
        return buttons;
    }

    /// <summary>returns null when cancelled, otherwise the non-empty, trimmed lines</summary>
    public static List<string>? Ask(Window owner, string title, string explanation)
    {
        var dialog = new LinesDialog(title, explanation) { Owner = owner };
        if (dialog.ShowDialog() != true) return null;
        // Trim also removes the '\r' of Windows line breaks; blank and whitespace-only lines are
        // dropped.
        return dialog.box.Text.Split('\n').Select(l => l.Trim())
                .Where(l => l.Length > 0).ToList();
    }
}
