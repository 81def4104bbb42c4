/*
 * Builds the main window's home screen and runs its actions: the start cards, a card of models
 * still to download, the list of saved projects with optional search and kind filters, items
 * planned for the coming week, the job queue and the inbox switch. BuildHome clears HomePanel and
 * rebuilds everything from the window's current fields (projects, downloads, downloadError, jobs,
 * homeSearch, homeKind), so a change of state is shown by calling it again. DownloadModel does
 * exactly that when a download starts, on each new whole percent and when it ends. UseClip and
 * IdentityRow serve the stock clips: UseClip is guarded by clipBusy and the current project, and
 * IdentityRow resets StockClips.Identity, which the next clip is made with.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using BeeldKist.Core;
using Orientation = System.Windows.Controls.Orientation;
using MediaBrushes = System.Windows.Media.Brushes;
using UiColor = System.Windows.Media.Color;

namespace BeeldKist.Ui;

public partial class MainWindow : Window
{
    private async Task UseClip(StockClip clip, Action<string> set)
    {
        // Dezelfde regel als de andere actieknoppen: tijdens het maken van een voorbeeldclip
        // zijn ze uit, en een tweede klik start dus geen tweede clip. Ook als het maken
        // mislukt, gaat clipBusy weer uit. Is het project intussen gewisseld, dan wordt het
        // bestand niet meer gebruikt.
        if (project is null || clipBusy is not null)
        {
            return;
        }

        // The project is captured before the await so that it can be compared with the field
        // afterwards, and so that its format is used even if the field changes meanwhile.
        var current = project;
        clipBusy = clip.Name;
        // Rebuilt before the await, so the disabled buttons are already shown while the clip is
        // being made.
        BuildPanel();
        try
        {
            // Uses the identity as it is at this moment; appClosing.Token cancels the work when
            // the window closes, and that cancellation is not caught below, so it leaves this task
            // after the finally block has run.
            var file = await StockClips.FileForAsync(clip, current.Style.Format, StockClips.Identity,
                appClosing.Token);
            if (!ReferenceEquals(project, current))
            {
                return;
            }
            set(file);
            MeasureClip(file);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            MessageBox.Show(this,
                "Dit filmpje kon niet gemaakt worden: " + ex.Message, "BeeldKist");
        }
        finally
        {
            // The finally block also runs after the early return on a project switch and on
            // cancellation, so clipBusy is cleared and StyleChanged(true) runs on every path.
            clipBusy = null;
            StyleChanged(true);
        }
    }

    // Een naamregel voor de filmpjes: na een wijziging wordt StockClips.Identity opnieuw gezet.
    private void IdentityRow(string label, string value, Action<string> set)
    {
        // Each row owns its own box and keeps the last saved text in the captured value parameter.
        var box = new TextBox { Text = value, Width = 300 };
        // Saves only on leaving the box, not per keystroke. Text that trims to the saved value is
        // not a change, so padding with spaces alone writes nothing.
        box.LostFocus += (_, _) =>
        {
            if (box.Text.Trim() == value)
            {
                return;
            }
            set(value = box.Text.Trim());
            App.Settings.Save();
            // Nieuwe naam: de volgende clip wordt met de nieuwe naam gemaakt.
            StockClips.Identity = new StockIdentity(App.Settings.ChannelName, App.Settings.Handle,
                App.Settings.Website);
        };
        Row(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, Width = 80,
            Margin = new Thickness(3, 0, 0, 0) }, box);
    }

    // Opent de map met de filmpjes in Verkenner, zodat je ze met de hand kunt overnemen.

    private static void OpenClipFolder(OutputFormat format)
    {
        // CreateDirectory does nothing when the folder already exists, and it makes sure the file
        // explorer opens a real folder even before any clip has been made for this format.
        var folder = StockClips.FolderFor(format);
        Directory.CreateDirectory(folder);
        Process.Start("explorer.exe", folder);
    }

    private void OnHome(object sender, RoutedEventArgs e)
    {
        // While cts is set, the click does nothing and the current screen stays.
        if (cts is not null)
        {
            return;
        }

        // Saves before leaving, so the home screen's project list includes the latest state of the
        // open project.
        SaveNow();
        ShowStart();
    }

    private void OnHelp(object sender, RoutedEventArgs e) => HelpWindow.Show(this);

    // Bouwt het beginscherm opnieuw op.
    private void BuildHome()
    {
        // Clearing first lets this be called repeatedly, for example on every percent of a
        // download, without duplicating any element.
        HomePanel.Children.Clear();
        HomePanel.Children.Add(new TextBlock { Text = "Wat ga je maken?",
            FontSize = 22, FontWeight = FontWeights.SemiBold });
        HomePanel.Children.Add(new TextBlock
        {
            Text = "Sleep een opname of foto's in dit venster, of kies hieronder. Alles gebeurt op deze laptop.",
            Style = (Style)FindResource("Muted"), FontSize = 14,
            Margin = new Thickness(0, 4, 0, 20)
        });

        // The negative side margins cancel the 8-unit margin of each card, so the outer card edges
        // line up with the heading text; five cards in three columns give two rows, the second
        // with two cards.
        var grid = new UniformGrid { Columns = 3, Margin = new Thickness(-8, 0, -8, 0) };
        grid.Children.Add(StartCard("\uE714", "Praatvideo", "TikTok · Shorts · Reels",
            "Jezelf opgenomen? Ondertitels erin, stiltes eruit, staand beeld dat je gezicht volgt.",
            "Opname kiezen", () => OpenPath(false), true));
        grid.Children.Add(StartCard("\uE80A", "Sjabloonvideo", "Foto's en clips · zoals in CapCut",
            "Kies een sjabloon, zet je foto's en filmpjes erin, klaar: op de maat, met overgangen, "
            + "effecten en tekst. Of sleep foto's in dit venster.", "Sjabloon kiezen",
            NewMotionVideo, false));
        grid.Children.Add(StartCard("\uE7F4", "Lange video", "YouTube · preek of bijbelstudie",
            "Liggend, met ondertitels en hoofdstukken. Daarna zoekt BeeldKist er korte clips uit voor TikTok.",
            "Opname kiezen", () => OpenPath(true), false));
        grid.Children.Add(StartCard("\uE93C", "Audiogram", "Preek zonder beeld (mp3)",
            "Een opname zonder beeld wordt een video met een bewegende geluidsgolf, ondertitels en je naam.",
            "Geluid kiezen", () => OpenAudioPath(false), false));
        grid.Children.Add(StartCard("\uE82D", "Versvideo", "Zonder camera",
            "Een bijbeltekst in beeld, stukje voor stukje, met een rustige achtergrond. "
            + "Eventueel voorgelezen.", "Vers kiezen", NewVerseVideo,
            false, ("Reeks maken", NewVerseSeries)));

        HomePanel.Children.Add(grid);
        HomePanel.Children.Add(StartMessage);

        // De downloadknoppen zitten hier, zodat ze geen eigen scherm nodig hebben, en zitten
        // boven de twee kolommen: het zijn de voorwaarden voor alles wat hieronder staat.
        BuildMissingModels();

        // With columns of 3*, 32 and 2*, the fixed 32-unit gap is taken first and the rest is
        // split 3:2; at a width of 1032 the left gets 600 and the right 400.
        var lower = new Grid { Margin = new Thickness(0, 28, 0, 0) };
        lower.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
        lower.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
        lower.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
        var left = new StackPanel();
        var right = new StackPanel();
        Grid.SetColumn(right, 2);
        lower.Children.Add(left);
        lower.Children.Add(right);
        HomePanel.Children.Add(lower);

        // The project list is read from the store again on every rebuild and kept in the projects
        // field.
        projects = ProjectStore.All();
        // With four projects the header reads "MIJN VIDEO'S (4)"; with none the count is left out.
        left.Children.Add(Header("MIJN VIDEO'S" + (projects.Count > 0 ? $" ({projects.Count})" : ""), 0));
        if (projects.Count == 0)
        {
            left.Children.Add(MutedText("Nog geen video's. Je eerste video verschijnt hier, zodat je hem later kunt aanpassen of plaatsen."));
            // Alleen zolang er nog geen video is: een korte uitleg voor de eerste video.
            left.Children.Add(new Border
            {
                Style = (Style)FindResource("Card"),
                Padding = new Thickness(18, 14, 18, 14),
                Margin = new Thickness(0, 12, 0, 0),
                Child = new StackPanel
                {
                    Children =
                    {
                        new TextBlock { Text = "Nieuw hier? Zo heb je in een minuut je eerste video",
                            FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) },
                        MutedText("1. Sleep een paar foto's in dit venster.\n2. BeeldKist maakt er een foto-dump van, "
                            + "op de maat van de muziek.\n3. Klik op Video maken. Klaar om te plaatsen.\n"
                            + "Of neem jezelf op met je telefoon en kies Praatvideo. Meer uitleg: druk op F1.")
                    }
                }
            });
        }

        // A new list panel is created on every build; RefreshList fills it, and the search box and
        // chips call it again without rebuilding the whole screen.
        list = new StackPanel();
        // The search box and kind chips are only shown once there are more than six projects;
        // homeSearch and homeKind are fields, so their values survive rebuilds.
        if (projects.Count > 6)
        {
            var search = new TextBox { Text = homeSearch, Margin = new Thickness(0, 4, 0, 6),
                ToolTip = "Zoeken op naam" };
            search.TextChanged += (_, _) =>
            {
                homeSearch = search.Text;
                RefreshList();
            };
            left.Children.Add(search);

            var kinds = new WrapPanel { Margin = new Thickness(-3, 0, 0, 6) };
            foreach (var (kindFilter, label) in new (ProjectKind?, string)[]
            {
                (null, "Alles"),
                (ProjectKind.Praatvideo, "Praatvideo's"),
                (ProjectKind.Sjabloonvideo, "Sjabloonvideo's"),
                (ProjectKind.LangeVideo, "Lange video's"),
                (ProjectKind.Clip, "Clips"),
                (ProjectKind.Versvideo, "Versvideo's"),
                (ProjectKind.Audiogram, "Audiogrammen")
            })
            {
                // A chip for a specific kind is skipped when no project has that kind; the "Alles"
                // chip, with a null filter, is always added.
                if (kindFilter is not null && !projects.Any(p => p.Kind == kindFilter))
                {
                    continue;
                }
                // The checked state is taken from homeKind at build time.
                var chip = new ToggleButton { Content = label, IsChecked = homeKind == kindFilter,
                    Style = (Style)FindResource("Chip"), Margin = new Thickness(3) };
                chip.Click += (_, _) =>
                {
                    homeKind = kindFilter;
                    RefreshList();
                };
                kinds.Children.Add(chip);
            }
            left.Children.Add(kinds);
        }
        left.Children.Add(list);
        RefreshList();

        right.Children.Add(Header("VANDAAG EN BINNENKORT", 0));
        // Keeps unposted items whose planned day is at most seven days after today, and earlier
        // days are not excluded, so an overdue unposted item also appears; the earliest come
        // first.
        var planned = projects.Where(p => p.PlannedFor is { } planDate
                && !p.Posted
                && planDate.Date <= DateTime.Today.AddDays(7))
            .OrderBy(p => (DateTime?)p.PlannedFor)
            .ToList();
        if (planned.Count == 0)
        {
            right.Children.Add(MutedText("Niets gepland. Plan een video onder Plaatsen."));
        }
        foreach (var item in planned)
        {
            right.Children.Add(PlannedRow(item));
        }

        // De taken die nog wachten of bezig zijn, en de taken die mislukt zijn.
        var notDone = jobs.Where(j => !j.Done || j.State.StartsWith("Mislukt")).ToList();
        if (notDone.Count > 0)
        {
            right.Children.Add(Header("WACHTRIJ", 24));
            foreach (var job in notDone)
            {
                // Progress is formatted as a percentage, so 0.42 shows as "bezig 42%"; any other
                // state, such as a failed one, is shown as its own text after the label.
                right.Children.Add(MutedText(job.State switch
                {
                    "Bezig" => $"{job.Label} · bezig {job.Progress:0%}",
                    "Wacht" => job.Label + " · wacht",
                    _ => job.Label + " · " + job.State
                }));
            }
        }

        // Inkomende opnamen: een opname in de inbox-map wordt vanzelf een video.
        right.Children.Add(Header("INBOX-MAP", 24));
        right.Children.Add(MutedText("Zet een opname in de inbox-map en BeeldKist maakt er vanzelf "
            + "een video van, in je laatst gekozen sjabloon. Ook als je hem vanaf je telefoon naar die "
            + "map kopieert."));
        var inboxRow = new WrapPanel { Margin = new Thickness(-3, 6, 0, 0) };
        // The toggle field is replaced on every build and its checked state is read from the saved
        // setting; OnToggle handles the click.
        toggle = new ToggleButton { Content = "Inbox aan", IsChecked = App.Settings.InboxEnabled,
            Style = (Style)FindResource("Chip"), Margin = new Thickness(3) };
        toggle.Click += OnToggle;
        inboxRow.Children.Add(toggle);
        inboxRow.Children.Add(SmallButton("Map openen", () =>
        {
            // Creates the inbox folder when needed before opening it, just as OpenClipFolder does.
            Directory.CreateDirectory(Paths.InboxFolder);
            Process.Start("explorer.exe", Paths.InboxFolder);
        }));
        right.Children.Add(inboxRow);
    }

    // De modellen die nog ontbreken, elk met een knop om hem te downloaden.
    private void BuildMissingModels()
    {
        var missing = ModelDownloader.Missing();
        // The card is left out only when no model is missing and no download is running, so it
        // stays visible until a running download has finished.
        if (missing.Count == 0 && downloads.Count == 0)
        {
            return;
        }

        var card = new Border
        {
            Style = (Style)FindResource("Card"), Padding = new Thickness(24, 18, 24, 18),
            Margin = new Thickness(0, 16, 0, 0)
        };
        var stack = new StackPanel();
        card.Child = stack;

        stack.Children.Add(Header("NOG KLAARZETTEN", 0));
        stack.Children.Add(MutedText("Eén keer downloaden; daarna werkt alles zonder internet. "
            + "Heb je SpraakKist met deze modellen, dan gebruikt BeeldKist die en hoef je niets te doen."));

        foreach (var model in missing)
        {
            var row = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
            var text = new StackPanel();
            text.Children.Add(new TextBlock { Text = model.Name, FontWeight = FontWeights.SemiBold, FontSize = 14 });
            text.Children.Add(new TextBlock { Text = model.Purpose + " · " + model.SizeText,
                Style = (Style)FindResource("Muted"), FontSize = 12 });

            // downloads maps a model's file name to its progress fraction; while an entry exists,
            // the row shows the percentage instead of the button, so a second download of the same
            // model cannot be started from here.
            if (downloads.TryGetValue(model.FileName, out var fraction))
            {
                var label = new TextBlock { Text = $"Bezig · {fraction:0%}",
                    VerticalAlignment = VerticalAlignment.Center };
                label.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
                DockPanel.SetDock(label, Dock.Right);
                row.Children.Add(label);
            }
            else
            {
                var get = SmallButton("Downloaden", () => DownloadModel(model));
                get.Style = (Style)FindResource("PrimaryButton");
                DockPanel.SetDock(get, Dock.Right);
                row.Children.Add(get);
            }
            // The text is added after the docked label or button because a DockPanel's last child
            // fills the remaining space, which leaves the right side to the button.
            row.Children.Add(text);
            stack.Children.Add(row);
        }

        // The error stays visible across rebuilds until the next download starts, which resets it.
        if (downloadError is not null)
        {
            var error = new TextBlock { Text = downloadError, TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 8, 0, 0) };
            error.SetResourceReference(TextBlock.ForegroundProperty, "ErrorBrush");
            stack.Children.Add(error);
        }

        // The card lands where BuildHome calls this, after the start cards and StartMessage and
        // before the two columns.
        HomePanel.Children.Add(card);
    }

    /// <summary>
    /// Every exception from the download is caught inside, so nothing escapes this async void
    /// method.
    /// </summary>
    private async void DownloadModel(ModelInfo model)
    {
        if (downloads.ContainsKey(model.FileName))
        {
            return; // al bezig: niet nog een keer tegelijk
        }
        // The entry is added before the first rebuild so the row shows "Bezig · 0%" at once.
        downloads[model.FileName] = 0;
        downloadError = null;
        BuildHome();

        // Per procent, niet per fractie: de voortgang komt voortdurend binnen, en elke
        // hertekening van het scherm kost een rondje renderen.
        var lastPercent = -1;
        var progress = new Progress<double>(f =>
        {
            downloads[model.FileName] = f;
            // The cast truncates, so 0.374 becomes 37; the dictionary is always updated, but the
            // screen is rebuilt only on a new whole percent while the start view is visible.
            if ((int)(f * 100) != lastPercent && StartView.Visibility == Visibility.Visible)
            {
                lastPercent = (int)(f * 100);
                BuildHome();
            }
        });

        try
        {
            await ModelDownloader.DownloadAsync(model, progress, appClosing.Token);
        }
        catch (OperationCanceledException)
        {
            // Het venster sluit: het deel dat al binnen is blijft staan voor de volgende keer.
        }
        catch (Exception ex)
        {
            downloadError = $"Downloaden van {model.Name} lukte niet: {ex.Message} "
                + "Probeer het later opnieuw; hij gaat verder waar hij gebleven was.";
        }

        // Runs after success, cancellation and failure alike; the row then goes back to a button,
        // or disappears if Missing no longer reports the model.
        downloads.Remove(model.FileName);
        // Alleen opnieuw opbouwen als het beginscherm zichtbaar is.
        if (StartView.Visibility == Visibility.Visible)
        {
            BuildHome();
        }
    }

    private Border StartCard(string glyph, string title, string subtitle, string text,
        string button, Action click, bool primary,
        (string Label, Action Action)? second = null)
    {
        var card = new Border
        {
            Style = (Style)FindResource("Card"), Padding = new Thickness(24), Margin = new Thickness(8)
        };
        var stack = new StackPanel();
        card.Child = stack;

        var icon = new TextBlock
        {
            Text = glyph, FontFamily = (FontFamily)FindResource("IconFont"), FontSize = 28
        };
        icon.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        stack.Children.Add(icon);
        stack.Children.Add(new TextBlock
        {
            Text = title, FontSize = 18, FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 12, 0, 0)
        });
        var sub = new TextBlock
        {
            Text = subtitle, FontSize = 12, FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 2, 0, 8)
        };
        sub.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        stack.Children.Add(sub);
        // MinHeight keeps space for at least 54 units of text, so a card with a short description
        // still keeps its button lower down.
        stack.Children.Add(new TextBlock
        {
            Text = text, Style = (Style)FindResource("Muted"), FontSize = 13, MinHeight = 54
        });

        var mainButton = new Button
        {
            Content = button, Style = (Style)FindResource(primary ? "PrimaryButton" : "ActionButton"),
            HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(-3, 16, 0, 0),
            Padding = new Thickness(18, 6, 18, 6)
        };
        mainButton.Click += (_, _) => click();

        // With a second action, both buttons go into a wrap panel that takes over the top margin,
        // and the main button's margin becomes a 6-unit gap before the extra button.
        if (second is { } secondButton)
        {
            var row = new WrapPanel { Margin = new Thickness(-3, 16, 0, 0) };
            mainButton.Margin = new Thickness(0, 0, 6, 0);
            var extra = new Button
            {
                Content = secondButton.Label, Style = (Style)FindResource("ActionButton"),
                Padding = new Thickness(18, 6, 18, 6)
            };
            extra.Click += (_, _) => secondButton.Action();
            row.Children.Add(mainButton);
            row.Children.Add(extra);
            stack.Children.Add(row);
        }
        else
        {
            stack.Children.Add(mainButton);
        }

        return card;
    }
}
