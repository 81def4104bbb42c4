using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BeeldKist.Core;
using Microsoft.Win32;
using ZenreTec;

namespace BeeldKist.Ui;

/// <summary>The window itself and its start side: the home screen, the busy view, opening and dropping files, saving.</summary>
public partial class MainWindow
{
    /// <summary>The tabs of the result view, in the order of the tab bar.</summary>
    public enum Tab { Tekst, Vers, Vakjes, Sjablonen, Stijl, Muziek, Effecten, Clips, Plaatsen }

    private const string MyTemplates = "Mijn sjablonen";
    private const string VideoFilter = "Video|*.mp4;*.mov;*.m4v;*.mkv;*.avi;*.wmv;*.webm;*.3gp|Alle bestanden|*.*";
    private const string MediaFilter = "Foto's en filmpjes|*.jpg;*.jpeg;*.png;*.webp;*.bmp;*.mp4;*.mov;*.m4v;*.webm|Alle bestanden|*.*";
    /// <summary>At most this many cards of the music folder are shown at once.</summary>
    private const int MaxTracks = 100;

    private VideoProject? project;
    private Tab currentTab = Tab.Tekst;
    private CancellationTokenSource? cts;
    private readonly CancellationTokenSource appClosing = new();
    private readonly DispatcherTimer playerTimer = new() { Interval = TimeSpan.FromMilliseconds(100) };
    private readonly DispatcherTimer saveTimer = new() { Interval = TimeSpan.FromSeconds(2) };

    // The start screen.
    private readonly TextBlock StartMessage = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0), Visibility = Visibility.Collapsed };
    private List<VideoProject> projects = [];
    private StackPanel list = new();
    private string homeSearch = "";
    private ProjectKind? homeKind;
    private readonly List<Job> jobs = [];
    private bool pumping;
    private ToggleButton toggle = new();
    private readonly Dictionary<string, double> downloads = [];
    private string? downloadError;
    private FileSystemWatcher? inboxWatcher;
    private readonly HashSet<string> inboxSeen = new(StringComparer.OrdinalIgnoreCase);

    // The panels.
    private bool buildingStyle;
    private readonly Dictionary<string, TimeSpan> clipLengths = [];
    private string templateSearch = "";
    private string? templateCategory;
    private string? motionSelected;
    private TextBlock previewStatus = new();
    private string motionSearch = "";
    private string? motionCategory;
    private bool previewsRunning;
    private readonly HashSet<OutputFormat> previewsTried = [];
    private string? motionState;
    private DateTime motionLastPush;
    private readonly List<string> motionUndo = [];
    private string? assistantBusy;
    private string? assistantError;
    private string? coverTitle;
    private string? musicBusy;
    private string? previewing;
    private string musicSearch = "";
    private string? musicTag;
    private Instrument midiInstrument = Instrument.Piano;
    private readonly MediaPlayer musicPreview = new();

    // The transcript and the player.
    private bool rendering;
    private readonly Stack<(bool[] Words, bool[] Silences)> undo = new();
    private readonly List<Piece> pieces = [];
    private readonly Dictionary<Run, Piece> pieceOf = [];
    private List<(TimeSpan At, Piece Piece)> playback = [];
    private bool playing;
    private Run? playingRun;

    public MainWindow()
    {
        InitializeComponent();
        playerTimer.Tick += OnPlayerTick;
        saveTimer.Tick += OnSaveTick;
        PreviewKeyDown += OnPreviewKeyDown;
        // The title bar follows the theme, from the moment the window has a handle.
        SourceInitialized += OnThemeChanged;
        ZenreTecTheme.ThemeChanged += OnThemeChanged;
        Closed += (_, _) => ZenreTecTheme.ThemeChanged -= OnThemeChanged;
        // The inbox starts once the window is there, so its first files find a queue to show.
        Loaded += OnInboxClick;
        ShowStart();
    }

    /// <summary>The start screen, with the list of projects rebuilt.</summary>
    private void ShowStart()
    {
        if (project != null) StopPlayer();
        project = null;
        StartView.Visibility = Visibility.Visible;
        BusyView.Visibility = ResultView.Visibility = Visibility.Collapsed;
        FileLabel.Text = "Eén opname erin en het filmpje maakt zich vanzelf.";
        BuildHome();
    }

    /// <summary>A message on the start screen, in the accent colour or, when something failed, the error colour.</summary>
    private void ShowStartMessage(string text, bool ok)
    {
        StartMessage.Text = text;
        StartMessage.SetResourceReference(TextBlock.ForegroundProperty, ok ? "AccentBrush" : "ErrorBrush");
        StartMessage.Visibility = Visibility.Visible;
    }

    /// <summary>The projects that match the search box and the kind chip.</summary>
    private void RefreshList()
    {
        list.Children.Clear();
        var needle = homeSearch.Trim();
        foreach (var p in projects.Where(p => (homeKind is null || p.Kind == homeKind)
                     && (needle.Length == 0 || p.Name.Contains(needle, StringComparison.CurrentCultureIgnoreCase))))
            list.Children.Add(ProjectRow(p));
    }

    private void OnToggle(object sender, RoutedEventArgs e)
    {
        App.Settings.InboxEnabled = toggle.IsChecked == true;
        App.Settings.Save();
        StartInbox();
    }

    private void OpenPath(bool longVideo)
    {
        var dialog = new OpenFileDialog { Title = "Opname kiezen", Filter = VideoFilter };
        if (dialog.ShowDialog(this) == true) Start(dialog.FileName, longVideo ? ProjectKind.LangeVideo : ProjectKind.Praatvideo);
    }

    private void OpenAudioPath(bool longVideo)
    {
        var dialog = new OpenFileDialog
        {
            Title = "Geluid kiezen",
            Filter = "Geluid|" + string.Join(";", AudioExtensions.Select(e => "*" + e)) + "|Alle bestanden|*.*",
        };
        // A recording without picture becomes an audiogram; Start sees to that.
        if (dialog.ShowDialog(this) == true) Start(dialog.FileName, longVideo ? ProjectKind.LangeVideo : ProjectKind.Audiogram);
    }

    private void NewVerseVideo()
    {
        if (cts is not null) return;
        var verse = VideoProject.NewVerse(Templates.Find("Vers van de dag"));
        verse.Verse!.Translation = App.Settings.Translation ?? BibleText.DefaultTranslation ?? "";
        ShowResult(verse);
    }

    /// <summary>The template a new recording of this kind starts from: the one chosen last for that kind.</summary>
    private static VideoStyle TemplateFor(ProjectKind kind) => kind switch
    {
        ProjectKind.LangeVideo => Templates.Find(App.Settings.LongTemplate ?? "YouTube · Liggend"),
        ProjectKind.Audiogram => Templates.Find(App.Settings.AudiogramTemplate ?? "Audiogram · Preek"),
        _ => Templates.Find(App.Settings.Template ?? ""),
    };

    private static bool IsAudio(string file) => AudioExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());

    /// <summary>
    /// A recording made into a video while the busy view shows the steps; the result opens when it
    /// is done. Terug cancels it.
    /// </summary>
    internal async void Start(string file, ProjectKind kind)
    {
        if (cts is not null) return;
        if (IsAudio(file)) kind = ProjectKind.Audiogram;
        cts = new CancellationTokenSource();
        ShowBusy(Path.GetFileName(file));
        var progress = new Progress<StageProgress>(s => SetStep(s.Stage, s.Fraction));
        var taken = false;
        try
        {
            // The queue and the assistant share the heavy slot: this waits its turn.
            if (Heavy.CurrentCount == 0) BusyHint.Text = "Wacht op de wachtrij…";
            await Heavy.WaitAsync(cts.Token);
            taken = true;
            BusyHint.Text = "Dit duurt ongeveer zo lang als de opname zelf. Terug breekt het af.";
            var made = await Pipeline.AnalyzeAsync(file, TemplateFor(kind), progress, cts.Token);
            made.Kind = kind;
            ProjectStore.Save(made);
            await Pipeline.RenderAsync(made, progress, cts.Token);
            ProjectStore.Save(made);
            cts.Dispose();
            cts = null;
            ShowResult(made);
        }
        catch (OperationCanceledException) { ShowStart(); }
        catch (Exception ex)
        {
            ShowStart();
            ShowStartMessage("Dat lukte niet: " + ex.Message, false);
        }
        finally
        {
            if (taken) Heavy.Release();
            cts?.Dispose();
            cts = null;
        }
    }

    private void OnCancel(object sender, RoutedEventArgs e) => cts?.Cancel();

    /// <summary>The busy view: the file's name and the steps still to come.</summary>
    internal void ShowBusy(string name)
    {
        StartView.Visibility = ResultView.Visibility = Visibility.Collapsed;
        BusyView.Visibility = Visibility.Visible;
        BusyTitle.Text = name;
        BusyHint.Text = "Dit duurt ongeveer zo lang als de opname zelf. Terug breekt het af.";
        BusyProgress.Maximum = 1;
        SetStep(Stage.Opname, 0);
    }

    /// <summary>The steps done, the one at work with how far it is, and the rest; the bar by the steps' weights.</summary>
    internal void SetStep(Stage stage, double fraction)
    {
        StepsPanel.Children.Clear();
        double done = 0;
        foreach (var (step, label, weight) in Steps)
        {
            var line = new TextBlock { FontSize = 14, Margin = new Thickness(0, 3, 0, 3) };
            if (step < stage) { line.Text = "✓  " + label; done += weight; line.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush"); }
            else if (step == stage) { line.Text = $"●  {label} · {fraction:0%}"; done += weight * fraction; line.FontWeight = FontWeights.SemiBold; }
            else { line.Text = "○  " + label; line.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush"); }
            StepsPanel.Children.Add(line);
        }
        BusyProgress.Value = done;
    }

    private void OnDragOver(object sender, DragEventArgs e)
    {
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) && cts is null ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    /// <summary>
    /// Photos become a template video (or go into the open one); one recording is made at once, more
    /// recordings go into the queue.
    /// </summary>
    private void OnDrop(object sender, DragEventArgs e)
    {
        if (cts is not null || e.Data.GetData(DataFormats.FileDrop) is not string[] files || files.Length == 0) return;
        if (files.Any(IsImageFile))
        {
            if (project?.Motion is not null && ResultView.Visibility == Visibility.Visible)
            {
                AddMediaFiles(files);
                return;
            }
            var dump = VideoProject.NewMotion(MotionTemplates.Find("Foto-dump"));
            for (int i = 0; i < files.Length; i++)
                if (i < dump.Motion!.Media.Count) dump.Motion.Media[i] = files[i];
                else dump.Motion.Media.Add(files[i]);
            dump.UseMotionTemplate(MotionTemplates.Find(dump.Motion!.Template));
            ShowResult(dump);
            return;
        }
        var recordings = files.Where(f => IsAudio(f) || VideoExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).ToList();
        if (recordings.Count == 1) Start(recordings[0], ProjectKind.Praatvideo);
        else
        {
            foreach (var file in recordings) EnqueueRecording(file, ProjectKind.Praatvideo);
            if (recordings.Count > 0 && StartView.Visibility == Visibility.Visible)
                ShowStartMessage($"{recordings.Count} opnamen staan in de wachtrij. Je kunt gewoon doorwerken.", true);
        }
    }

    private void OnOpen(object sender, ExecutedRoutedEventArgs e) => OpenPath(false);

    /// <summary>Saves the open project in a moment, so a burst of typing is one save.</summary>
    private void SaveSoon()
    {
        saveTimer.Stop();
        saveTimer.Start();
    }

    private void SaveNow()
    {
        saveTimer.Stop();
        if (project is not null) ProjectStore.Save(project);
    }
}
