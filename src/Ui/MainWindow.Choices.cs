/*
 * Holds the fixed choice tables the window offers as value–label pairs: effects, text animations,
 * colours, music levels, accepted file extensions and weighted work stages. A few one-line
 * handlers pass timer ticks and clicks on to other window methods. It also declares the Job record
 * that the program-wide work queue holds, and the Piece type that ties a text Run to a word, a
 * silence or a marker.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Media;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using BeeldKist.Core;
using Microsoft.Win32;

namespace BeeldKist.Ui;

/// <summary>
/// Het hele programma in één scherm.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Each entry pairs an enum value with its Dutch label, kept in this array's order.
    /// </summary>
    private static readonly (MediaEffect Effect, string Label)[] EffectChoices = new (MediaEffect, string)[]
    {
        (MediaEffect.Inzoomen, "Inzoomen"),
        (MediaEffect.Uitzoomen, "Uitzoomen"),
        (MediaEffect.Schuiven, "Schuiven"),
        (MediaEffect.Schudden, "Schudden"),
        (MediaEffect.OpDeMaat, "Op de maat"),
        (MediaEffect.Glitch, "Glitch"),
        (MediaEffect.Flits, "Flits"),
        (MediaEffect.Slowmotion, "Slowmotion"),
        (MediaEffect.ZwartWit, "Zwart-wit"),
        (MediaEffect.Stil, "Stilstaand"),
    };

    private static readonly (TextAnimation Animation, string Label)[] TextChoices = new (TextAnimation, string)[]
    {
        (TextAnimation.Opkomen, "Opkomen"),
        (TextAnimation.Typen, "Typen"),
        (TextAnimation.Stuiteren, "Stuiteren"),
        (TextAnimation.Invliegen, "Invliegen"),
        (TextAnimation.PerWoord, "Woord voor woord"),
        (TextAnimation.Oplichten, "Oplichten"),
        (TextAnimation.Inzoomen, "Inzoomen"),
    };

    /// <summary>
    /// Same list as AudioExtensions below except that .wma is left out.
    /// </summary>
    private static readonly string[] MusicExtensions = { ".mp3", ".m4a", ".wav", ".aac", ".flac", ".ogg" };

    private static readonly CultureInfo Dutch = CultureInfo.GetCultureInfo("nl-NL");
    /// <summary>
    /// Static with a count of one, so only one holder at a time across every window instance.
    /// </summary>
    private static readonly SemaphoreSlim Heavy = new(1, 1);

    private static readonly (string Hex, string Label)[] Swatches = new (string, string)[]
    {
        ("#D9A46A", "Warm bruin (huisstijl)"),
        ("#FFD54A", "Geel"),
        ("#FFFFFF", "Wit"),
        ("#7FB8E6", "Hemelsblauw"),
        ("#E08070", "Koraal"),
    };

    /// <summary>
    /// Levels are fractions rising from 0.15 to 0.4.
    /// </summary>
    private static readonly (double Level, string Label)[] MusicLevels = new (double, string)[]
    {
        (0.15, "Zacht"),
        (0.25, "Normaal"),
        (0.4, "Luid"),
    };

    private static readonly (string Hex, string Label)[] CardColors = new (string, string)[]
    {
        ("#1C1B19", "Donker (huisstijl)"),
        ("#8A5A2B", "Warm bruin"),
        ("#5A1A12", "Dieprood"),
        ("#26352A", "Donkergroen"),
        ("#1F2A44", "Nachtblauw"),
    };

    private static readonly string[] VideoExtensions = { ".mp4", ".mov", ".m4v", ".mkv", ".avi", ".wmv", ".webm", ".3gp" };
    private static readonly string[] AudioExtensions = { ".mp3", ".m4a", ".wav", ".aac", ".flac", ".wma", ".ogg" };

    /// <summary>
    /// The weights add up to exactly 1.0 (0.04 + 0.55 + 0.08 + 0.01 + 0.32), so subtitle making
    /// alone is weighted at 0.55.
    /// </summary>
    private static readonly (Stage Stage, string Label, double Weight)[] Steps = new (Stage, string, double)[]
    {
        (Stage.Opname, "Opname lezen", 0.04),
        (Stage.Ondertitels, "Ondertitels maken", 0.55),
        (Stage.Gezicht, "Gezicht zoeken (voor het staande beeld)", 0.08),
        (Stage.Knippen, "Stiltes en stopwoordjes zoeken", 0.01),
        (Stage.Video, "Video maken", 0.32),
    };

    /// <summary>
    /// Re-applies the title bar darkness from the current theme each time the theme changes.
    /// </summary>
    private void OnThemeChanged(object? sender, EventArgs e) =>
        ZenreTec.ZenreTecTheme.SetDarkTitleBar(this, ZenreTec.ZenreTecTheme.IsDark);

    /// <summary>
    /// Refreshes the time display first, then the highlighted item.
    /// </summary>
    private void OnPlayerTick(object? sender, EventArgs e) { UpdateTime(); HighlightPlaying(); }
    private void OnSaveTick(object? sender, EventArgs e) => SaveNow();
    private void OnInboxClick(object? sender, RoutedEventArgs e) => StartInbox();

    // --- Whole-program work queue -------------------------------------------

    internal sealed class Job
    {
        public required string Label { get; init; }
        /// <summary>
        /// Receives a progress reporter and a cancellation token.
        /// </summary>
        public required Func<IProgress<double>, CancellationToken, Task> Work { get; init; }
        public Guid? ProjectId { get; set; }
        public double Progress { get; set; }
        public string State { get; set; } = "Wacht";
        /// <summary>
        /// A job counts as done only for exactly "Klaar" or any state beginning with "Mislukt", so
        /// "Mislukt: reden" is done while the default "Wacht" is not.
        /// </summary>
        public bool Done => State == "Klaar" || State.StartsWith("Mislukt");
    }

    /// <summary>
    /// Links one Run in the document to the word, silence or marker it stands for.
    /// </summary>
    private sealed class Piece
    {
        public Word? Word { get; init; }
        public Silence? Silence { get; init; }
        public Word? MarkerFor { get; init; }
        /// <summary>
        /// A set Word decides through Removed, otherwise Silence through Enabled; a marker-only
        /// piece is never cut.
        /// </summary>
        public bool IsCut => Word?.Removed ?? Silence?.Enabled ?? false;
        public required Run Run { get; init; }
    }
}
