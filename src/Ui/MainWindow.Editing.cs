using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BeeldKist.Core;
using ZenreTec;
using Microsoft.Win32;

namespace BeeldKist.Ui;

public partial class MainWindow : Window
{
  // -------------------------------------------------- editing the transcript

  /// <summary>
  /// Select the text you want, then add the picture or video that goes with
  /// it. Doing this again on the same text takes it off.
  /// </summary>
  private void OnInsert(object sender, RoutedEventArgs e)
  {
    if (project is null || rendering) return;

    var selected = SelectedPieces().Where(p => p.Word != null).Select(p => p.Word!).ToList();
    if (selected.Count == 0) return;

    var existing = InsertAt(selected);
    if (existing != null)
    {
      project.Inserts.Remove(existing);
      Refresh();
      return;
    }

    var dialog = new OpenFileDialog
    {
      Title = "Foto of filmpje bij dit stuk",
      Filter = "Foto of filmpje|*.jpg;*.jpeg;*.png;*.webp;*.mp4;*.mov;*.m4v|Alle bestanden|*.*"
    };
    if (dialog.ShowDialog(this) != true) return;

    project.Inserts.Add(new Insert { File = dialog.FileName, Range = new TimeRange(selected[0].Start, selected[^1].End) });
    Refresh();
  }

  /// <summary>
  /// Corrects what it says without changing how long it takes. The new words
  /// share the time of the old ones and the silences are untouched, so the rest
  /// of the video stays in step.
  /// </summary>
  private void OnEditText(object sender, RoutedEventArgs e)
  {
    if (project is null || rendering) return;
    var selected = SelectedPieces().Where(p => p.Word != null).Select(p => p.Word!).ToList();
    if (selected.Count == 0) return;

    var text = NameDialog.Ask(this, "Tekst verbeteren", "Verbeter wat er staat. De tijden blijven kloppen; alleen de woorden veranderen.", string.Join(" ", selected.Select(w => w.Text)), "Verbeteren");
    if (text == null) return;

    var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var start = project.Words.IndexOf(selected[0]);
    var from = selected[0].Start;
    var length = selected[^1].End - from;
    // At least 1 so the division below never divides by zero. If the text is cleared, no words are
    // added and the selected words are only removed.
    var letters = Math.Max(1, parts.Sum(p => p.Length));

    // Each new word gets a share of the time by its number of letters.
    var words = new List<Word>();
    var at = from;
    foreach (var part in parts)
    {
      // Example: 1.2 s over "de" and "heer" (6 letters) gives 0.4 s and 0.8 s; each word starts
      // where the previous one ended, so the last one ends at the old end.
      var duration = length * ((double)part.Length / letters);
      // Emphasis carries over to all the new words if any of the old ones had it.
      words.Add(new Word { Start = at, End = at + duration, Text = part, Emphasis = selected.Any(w => w.Emphasis) });
      at += duration;
    }

    // The range is found by position in the list, so the selected words must be consecutive in it;
    // the new words take the same slot, and a correction to fewer or more words changes the word
    // count.
    project.Words.RemoveRange(start, project.Words.IndexOf(selected[^1]) - start + 1);
    project.Words.InsertRange(start, words);

    // Look for verse mentions again; the ones that were switched off stay off.
    var off = project.Verses.Where(v => !v.Enabled).Select(v => v.Reference).ToHashSet();
    project.Verses = BibleText.FindMentions(project.Words, App.Settings.Translation ?? BibleText.DefaultTranslation);
    foreach (var verse in project.Verses.Where(v => off.Contains(v.Reference)))
      verse.Enabled = false;

    // The list of words has changed, so the old undo states no longer fit.
    undo.Clear();
    BuildTranscript();
    Refresh();
  }

  /// <summary>Cuts the selected words and silences out of the video.</summary>
  private void OnCutSelection(object sender, RoutedEventArgs e)
  {
    SetCut(SelectedPieces(), true);
  }

  /// <summary>Puts back the text that was cut out.</summary>
  private void OnRestoreSelection(object sender, RoutedEventArgs e)
  {
    SetCut(SelectedPieces(), false);
  }

  /// <summary>Cuts what is selected out of the video, or puts it back.</summary>
  private void SetCut(List<Piece> selected, bool cut)
  {
    // Nothing happens when every selected piece already has the wanted state, so no empty undo
    // step is pushed.
    if (project is null || rendering || !selected.Any(p => p.IsCut != cut)) return;

    // The snapshot is taken before the change, so popping it returns to this state.
    undo.Push(Snapshot());
    foreach (var piece in selected)
    {
      if (piece.Word is not null) piece.Word.Removed = cut;
      // A silence is cut when Enabled is true, the reverse of how words are marked.
      if (piece.Silence is not null) piece.Silence.Enabled = cut;
    }

    Refresh();
  }

  /// <summary>The cut state of every word and silence, for undo.</summary>
  private (bool[] Words, bool[] Silences) Snapshot() =>
    (project!.Words.Select(w => w.Removed).ToArray(), project.Silences.Select(s => s.Enabled).ToArray());

  /// <summary>Undoes the last cut or restore; in a template video, the last change to it.</summary>
  private void OnUndo(object sender, RoutedEventArgs e)
  {
    // Template videos keep their own undo, separate from the cut history.
    if (project?.Motion != null)
    {
      if (!rendering) UndoMotion();
      return;
    }
    if (project is null || rendering || undo.Count == 0) return;

    var (words, silences) = undo.Pop();
    // Assumes the word and silence lists have the same length as when the snapshot was taken,
    // which is why editing the text clears the undo stack.
    for (var i = 0; i < words.Length; i++) project.Words[i].Removed = words[i];
    for (var i = 0; i < silences.Length; i++) project.Silences[i].Enabled = silences[i];

    Refresh();
  }

  // ------------------------------------------------------------ misc

  /// <summary>Click a word to jump to it in the video.</summary>
  private void OnTranscriptClick(object sender, MouseButtonEventArgs e)
  {
    // A click that ends a selection does not jump, and there is nothing to jump to before a video
    // with a plan exists.
    if (!TranscriptBox.Selection.IsEmpty || project?.RenderedPlan is not { } plan || Player.Source == null) return;
    if (TranscriptBox.GetPositionFromPoint(e.GetPosition(TranscriptBox), snapToText: true)?.Parent is not Run { } run
      || !pieceOf.TryGetValue(run, out var piece) || piece.Word is not { } word
      || plan.ToOutput(word.Start) is not { } at) return;
    Player.Position = InVideo(at);
    UpdateTime();
    HighlightPlaying();
  }

  // ------------------------------------------------------------ video

  /// <summary>
  /// Rebuilds the video with the current changes. This is the one step that
  /// takes a while.
  /// </summary>
  private async void OnUpdateVideo(object sender, RoutedEventArgs e)
  {
    // A non-null token means a render is already running from this window.
    if (project is null || cts != null || !project.IsChanged) return;

    // Kept so the finish can tell whether the same project is still open after the wait.
    var current = project;
    cts = new CancellationTokenSource();
    rendering = true;
    // The player is closed first so its file is released before the video is rebuilt.
    StopPlayer();
    RenderProgress.Value = 0;
    RenderProgress.Visibility = Visibility.Visible;
    Refresh();

    // Only one video is made at a time; the others wait their turn.
    if (Heavy.CurrentCount == 0) ChangedLabel.Text = "Wacht op de wachtrij…";
    string? error = null;
    await Heavy.WaitAsync();
    try
    {
      ChangedLabel.Text = "Video wordt gemaakt…";
      var progress = new Progress<StageProgress>(p => RenderProgress.Value = p.Fraction);

      if (current.Kind == ProjectKind.Versvideo)
        await Pipeline.RenderVerseAsync(current, progress, cts.Token);
      else if (current.Kind == ProjectKind.Sjabloonvideo)
        await Pipeline.RenderMotionAsync(current, progress, cts.Token);
      else
        await Pipeline.RenderAsync(current, progress, cts.Token);
      // Saved only after a successful render; a cancelled or failed one leaves the stored project
      // as it was.
      ProjectStore.Save(current);
    }
    catch (OperationCanceledException)
    {
      // Stopped.
    }
    catch (Exception ex)
    {
      error = "Dat lukte niet: " + ex.Message;
    }
    finally
    {
      // Released in finally so a failure or cancel never blocks the queue for other renders.
      Heavy.Release();
      cts.Dispose();
      cts = null;
      rendering = false;
      RenderProgress.Visibility = Visibility.Collapsed;
    }

    // Another project may have been opened in the meantime.
    if (!ReferenceEquals(project, current)) return;

    FileLabel.Text = current.Name;
    LoadPlayer();
    Refresh();

    if (error != null)
    {
      ChangedLabel.Text = error;
      ChangedLabel.SetResourceReference(TextBlock.ForegroundProperty, "ErrorBrush");
    }
  }

  /// <summary>How long a template video runs.</summary>
  private TimeSpan MotionLength()
  {
    // The rendered file gives the real length; fall back to an estimate otherwise.
    if (project?.Motion is not null && !project.IsChanged && project.RenderedLength > TimeSpan.Zero)
      return project.RenderedLength;
    // Without a rendered file, or after changes, the length is estimated from the template, style,
    // number of media and pace.
    if (project?.Motion is not { } m) return TimeSpan.Zero;
    return TimeSpan.FromSeconds(Pipeline.MotionSeconds(MotionTemplates.Find(m.Template), project.Style, m.Media.Count, m.Pace));
  }

  /// <summary>How long a verse video runs: the rendered length, or else the time to read the verse.</summary>
  private TimeSpan VerseLength()
  {
    if (project?.Verse is not null && !project.IsChanged && project.RenderedLength > TimeSpan.Zero)
      return project.RenderedLength;
    // An empty verse gives zero instead of a reading time.
    TimeSpan Length(string text) => text.Length == 0 ? TimeSpan.Zero : Pipeline.ReadingTime(text);
    if (project?.Verse is { } v) return Length(v.Text);
    return TimeSpan.Zero;
  }

  private void OnOpenFolder(object sender, RoutedEventArgs e)
  {
    if (project is null) return;
    if (File.Exists(project.OutputVideo))
      System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{project.OutputVideo}\"")?.Dispose();
    else
      System.Diagnostics.Process.Start("explorer.exe", Paths.OutputFolder)?.Dispose();
  }

  // ------------------------------------------------------------ player

  private void LoadPlayer()
  {
    if (project is null) return;

    if (!File.Exists(project.OutputVideo))
    {
      // No video made yet: show the template's preview, if there is one.
      var preview = project.Motion is { } m ? PreviewFiles(MotionTemplates.Find(m.Template), project.Style.Format).Item1 : null;
      Player.Source = preview != null && File.Exists(preview) ? new Uri(preview) : null;
      playback = [];
      // Play then Pause loads the first frame so the player shows a picture instead of staying
      // blank.
      if (Player.Source != null)
      {
        Player.Play();
        Player.Pause();
      }
      SetPlaying(false);
      return;
    }

    Player.Source = new Uri(project.OutputVideo);
    Player.Play();
    Player.Pause();
    SetPlaying(false);

    var plan = project.RenderedPlan;
    // Pairs each word that survives the cut with its position in the rendered video, in word
    // order; HighlightPlaying relies on this order.
    playback = plan == null ? [] : pieces
      .Where(p => p.Word != null)
      .Select(p => (At: plan.ToOutput(p.Word!.Start) is { } at ? InVideo(at) : default(TimeSpan?), Piece: p))
      .Where(x => x.At.HasValue)
      .Select(x => (x.At!.Value, x.Piece))
      .ToList();
    UpdateTime();
  }

  private void OnPlayPause(object? sender, RoutedEventArgs e)
  {
    if (project is null || Player.Source == null || rendering) return;

    if (playing)
      Player.Pause();
    else
      Player.Play();

    SetPlaying(!playing);
  }

  private void OnPreviewKeyDown(object sender, KeyEventArgs e)
  {
    var ctrl = Keyboard.Modifiers == ModifierKeys.Control;
    if (e.Key == Key.F1) { OnHelp(sender, e); e.Handled = true; return; }
    if (ctrl && e.Key == Key.H) { OnHome(sender, e); e.Handled = true; return; }
    if (ResultView.Visibility != Visibility.Visible) return;
    var typing = Keyboard.FocusedElement is TextBox;
    // Tab keys work even while typing; only the editing keys further down are held back.
    if (ctrl && e.Key == Key.D1) ShowTab(FirstTab);
    else if (ctrl && e.Key == Key.D2) ShowTab(Tab.Sjablonen);
    else if (ctrl && e.Key == Key.D3) ShowTab(Tab.Stijl);
    else if (ctrl && e.Key == Key.D4) ShowTab(Tab.Muziek);
    else if (ctrl && e.Key == Key.D5) ShowTab(Tab.Effecten);
    else if (ctrl && e.Key == Key.D6) ShowTab(Tab.Clips);
    else if (ctrl && e.Key == Key.D7) ShowTab(Tab.Plaatsen);
    else if (ctrl && e.Key == Key.Z && !typing) OnUndo(sender, e);
    else if (ctrl && e.Key == Key.S) OnUpdateVideo(sender, e);
    else
    {
      // The editing keys only work when no text box is being typed in.
      if (typing) return;
      if (e.Key is Key.Back or Key.Delete) OnCutSelection(sender, e);
      else if (e.Key == Key.Enter) OnRestoreSelection(sender, e);
      else if (e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.None) OnEmphasis(sender, e);
      else if (e.Key == Key.F2) OnEditText(sender, e);
      else if (e.Key == Key.Space) OnPlayPause(sender, e);
      else
        return;
    }
    e.Handled = true;
  }

  private void SetPlaying(bool value)
  {
    playing = value;
    PlayGlyph.Text = value ? "\uE769" : "\uE768"; // pause / play
    PlayText.Text = value ? "Pauzeren" : "Afspelen";
    if (value) playerTimer.Start(); else playerTimer.Stop();
  }

  private void OnMediaOpened(object sender, RoutedEventArgs e) => UpdateTime();

  private void OnMediaEnded(object sender, RoutedEventArgs e)
  {
    Player.Pause();
    Player.Position = TimeSpan.Zero;
    SetPlaying(false);
    UpdateTime();
    HighlightPlaying();
  }

  private void UpdateTime()
  {
    var total = Player.NaturalDuration.HasTimeSpan ? Player.NaturalDuration.TimeSpan : project?.RenderedPlan?.OutputDuration ?? TimeSpan.Zero;
    var at = Player.Source != null ? Player.Position : TimeSpan.Zero;
    // Minutes are whole minutes, so a video longer than an hour reads as 75:03 and not 1:15:03.
    TimeLabel.Text = $"{(int)at.TotalMinutes:0}:{at.Seconds:00} / {(int)total.TotalMinutes:0}:{total.Seconds:00}";
  }

  /// <summary>Lights up the word the player is at in the transcript.</summary>
  private void HighlightPlaying()
  {
    var at = Player.Source != null ? Player.Position : TimeSpan.Zero;
    Run? match = null;
    foreach (var (output, piece) in playback)
    {
      // Stops at the first word that starts after the player position; the last one before it is
      // the word being played.
      if (output > at) break;
      match = piece.Run;
    }

    // Nothing lit at the very start unless the video is playing.
    if (at == TimeSpan.Zero && !playing) match = null;
    // Skips the work when the same word is still playing, since this runs on every timer tick.
    if (match == playingRun) return;

    playingRun?.ClearValue(TextElement.BackgroundProperty);
    match?.SetResourceReference(TextElement.BackgroundProperty, "DiffBrush");
    playingRun = match;
  }

  private void StopPlayer()
  {
    SetPlaying(false);
    Player.Close();
    Player.Source = null;
    playingRun?.ClearValue(TextElement.BackgroundProperty);
    playingRun = null;
  }

  /// <summary>Selects the text of the words from first to last, for the check.</summary>
  internal void SelectWords(int first, int last)
  {
    var words = pieces.Where(p => p.Word != null).ToList();
    TranscriptBox.Focus();
    // first and last count words only, skipping silences; they must be inside the word count.
    TranscriptBox.Selection.Select(words[first].Run.ContentStart, words[last].Run.ContentEnd);
    UpdateSelectionBar();
  }

  /// <summary>Cuts the words from first to last, for the check.</summary>
  internal void CutWords(int first, int last)
  {
    // last is inclusive; a range past the end just takes fewer words.
    var words = pieces.Where(p => p.Word != null).Skip(first).Take(last - first + 1).ToList();
    SetCut(words, true);
  }

  // ------------------------------------------------------------ window

  private void OnToggleTheme(object sender, RoutedEventArgs e)
  {
    App.Settings.DarkTheme = !App.Settings.DarkTheme;
    ZenreTecTheme.Apply(App.Settings.DarkTheme);
    App.Settings.Save();
  }

  protected override void OnClosed(EventArgs e)
  {
    // Cancel the render and other work before saving, so the save does not race a running render.
    cts?.Cancel();
    appClosing.Cancel();
    SaveNow();
    inboxWatcher?.Dispose();
    base.OnClosed(e);
  }
}
