/*
 * Shows the in-app guide by reading a text resource embedded in the exe and turning it line by
 * line into a FlowDocument. Each line becomes a heading, a list item or a paragraph. Consecutive
 * list items share one List until a heading or paragraph line ends it. AddFormatted turns text
 * between "**" pairs into bold accent-coloured runs. Show reuses the instance kept in a static
 * field, which is cleared when that window closes, while CreateForScreenshot always builds a
 * separate one.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BeeldKist.Ui;

/// <summary>
/// In-app handleiding ('Hoe werkt BeeldKist?'). The guide is one file
/// (Help/Handleiding.txt, embedded into the exe) that this window renders
/// with a few simple rules —
///
///     # Kop
///     - bulletpunt
///     1. genummerde stap
///     **vet** markeert woorden
///
/// Anything else is gewone alinea-tekst.
/// </summary>
public sealed class HelpWindow : Window
{
    /// <summary>
    /// The window Show opened, or null once it has closed.
    /// </summary>
    static HelpWindow? open;

    HelpWindow()
    {
        Title = "BeeldKist · Handleiding";
        Width = 720;
        Height = 760;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // Resource references rather than fixed brushes, so a theme switch recolours an open
        // window.
        SetResourceReference(BackgroundProperty, "PageBrush");
        // the title bar goes light/dark with the rest of this theme, not with
        // the Windows-wide setting
        SourceInitialized += (_, _) => ZenreTec.ZenreTecTheme.SetDarkTitleBar(this, ZenreTec.ZenreTecTheme.IsDark);

        var document = new FlowDocument
        {
            FontFamily = (FontFamily)FindResource("TextFont"),
            FontSize   = 16,
            PagePadding = new Thickness(40, 28, 40, 40),
            LineHeight  = 26,
            TextAlignment = TextAlignment.Left,
        };
        document.SetResourceReference(FlowDocument.ForegroundProperty, "TextBrush");
        document.SetResourceReference(FlowDocument.BackgroundProperty, "PageBrush");

        using var stream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("BeeldKist.Help.Handleiding.txt");
        // A missing resource gives empty text, so no blocks are added and the window shows a blank
        // page.
        string text = stream == null ? "" : new StreamReader(stream).ReadToEnd();

        // The list now being filled; null means the next list line starts a new List.
        List? list = null;
        foreach (string raw in text.Split('\n'))
        {
            // Splitting on '\n' leaves a trailing '\r' on CRLF files, which would otherwise end up
            // in the rendered text.
            string l = raw.TrimEnd('\r');
            if (l.StartsWith("# "))
            {
                list = null;
                document.Blocks.Add(new Paragraph(new Run(l[2..]))
                {
                    FontFamily = (FontFamily)FindResource("UiFont"),
                    FontSize = 19,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0, 22, 0, 6),
                });
            }
            else if (l.StartsWith("- ") || (l.Length > 2 && char.IsDigit(l[0]) && l[1] == '.'))
            {
                // The marker style comes from the first item only, so a "1." line right after "- "
                // lines joins the disc list. Blank lines do not reset the list, so items separated
                // by them still share one List.
                if (list == null)
                {
                    list = new List
                    {
                        MarkerStyle = l.StartsWith("- ") ? TextMarkerStyle.Disc : TextMarkerStyle.Decimal,
                        Margin = new Thickness(0, 0, 0, 8),
                    };
                    document.Blocks.Add(list);
                }
                // The list check needs a single digit then '.', so "12. Stap" falls through to a
                // plain paragraph. For "3. Open map" the body is "Open map": the Decimal marker
                // renders the numbers itself, by position, not from the text.
                string body = l.StartsWith("- ") ? l[2..] : l[(l.IndexOf('.') + 1)..].TrimStart();
                var item = new Paragraph { Margin = new Thickness(0, 0, 0, 4) };
                AddFormatted(item.Inlines, body);
                list.ListItems.Add(new ListItem(item));
            }
            else if (l.Trim().Length > 0)
            {
                // A plain paragraph ends the current list, so a list line after it starts a new
                // one.
                list = null;
                var p = new Paragraph { Margin = new Thickness(0, 0, 0, 10) };
                AddFormatted(p.Inlines, l);
                document.Blocks.Add(p);
            }
        }

        Content = new FlowDocumentScrollViewer
        {
            Document = document,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };

        // Clearing the field lets the next Show build a fresh window instead of activating a
        // closed one.
        Closed += (_, _) => open = null;
    }

    /// <summary>**vet** as real bold in the guide's accent colour, the rest as plain text.</summary>
    void AddFormatted(InlineCollection inlines, string text)
    {
        // Odd-indexed parts lie between markers: "a **b** c" splits into "a ", "b", " c", and only
        // "b" is bold.
        var parts = text.Split("**");
        for (int i = 0; i < parts.Length; i++)
        {
            var run = new Run(parts[i]);
            if (i % 2 == 1)
            {
                run.FontWeight = FontWeights.SemiBold;
                run.SetResourceReference(Run.ForegroundProperty, "AccentBrush");
            }
            inlines.Add(run);
        }
    }

    /// <summary>a fresh instance for screenshots, separate from the one Show keeps open</summary>
    internal static Window CreateForScreenshot() => new HelpWindow();

    public static void Show(Window owner)
    {
        // A second call only brings the existing window forward; a new owner is not applied.
        if (open != null)
        {
            open.Activate();
            return;
        }
        open = new HelpWindow { Owner = owner };
        open.Show();
    }
}
