using System.Windows;
using System.Windows.Controls;

namespace BeeldKist.Ui;

/// <summary>
/// A small dialog with one line of text: a name for a template, or a correction of the words.
/// </summary>
public sealed class NameDialog : Window
{
    readonly TextBox box;

    NameDialog(string title, string prompt, string initial, string okText)
    {
        Title = title;
        Width = 480;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        SetResourceReference(BackgroundProperty, "SurfaceBrush");

        var panel = new StackPanel { Margin = new Thickness(24) };
        panel.Children.Add(new TextBlock { Text = prompt, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
        box = new TextBox { Text = initial };
        panel.Children.Add(box);

        // The default button, so Enter in the box confirms.
        panel.Children.Add(LinesDialog.ButtonRow(this, okText, true, 16));

        Content = panel;
        Loaded += (_, _) => { box.Focus(); box.SelectAll(); };
    }

    /// <summary>returns null when cancelled, otherwise the text as typed</summary>
    public static string? Ask(Window owner, string title, string prompt, string initial, string okText)
    {
        var dialog = new NameDialog(title, prompt, initial, okText) { Owner = owner };
        return dialog.ShowDialog() == true ? dialog.box.Text : null;
    }
}
