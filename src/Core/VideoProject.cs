using System.IO;
using System.Text.Json.Serialization;

namespace BeeldKist.Core;

/// <summary>Everything that belongs to one video project.</summary>
public sealed class VideoProject {
    public Guid Id { get; init; } = Guid.NewGuid();
    public DateTime Created { get; init; } = DateTime.Now;
    public ProjectKind Kind { get; set; } = ProjectKind.Praatvideo;
    public string Name { get; set; } = "";
    public string SpeechRuntime { get; init; } = "?";
    public required string Input { get; set; }
    public required MediaInfo Info { get; init; }
    public required List<Word> Words { get; init; }
    public required List<Silence> Silences { get; init; }
    public required CropTrack? Track { get; init; }

    /// <summary>The part of the original recording an edit (<see cref="ProjectKind.Clip"/>) uses.</summary>
    public TimeRange? Window { get; init; }

    /// <summary>The project from which this one is derived.</summary>
    public Guid? ParentId { get; init; }
    public required VideoStyle Style { get; set; }
    public VerseVideo? Verse { get; set; }

    /// <summary>The verse key at the last render (verse video only): when it differs from the current verse,
    /// the project is changed.</summary>
    public string? RenderedVerseVideo { get; set; }

    /// <summary>The template and clips of a <c>Sjabloonvideo</c> (that template as <c>Style</c>).</summary>
    public MotionFill? Motion { get; set; }
    public string? RenderedMotion { get; set; }

    /// <summary>The length of the last rendered video (the template video has no timeline).</summary>
    public TimeSpan RenderedLength { get; set; }

    public DateTime? PlannedFor { get; set; }
    public bool Posted { get; set; }

    /// <summary>The title of the video.</summary>
    public string Title { get; set; } = "";

    /// <summary>The verses mentioned; the enabled ones count for <see cref="VersesKey"/>.</summary>
    public List<VerseMention> Verses { get; set; } = [];

    /// <summary>The suggested publishing texts, saved in the project.</summary>
    public PublishTexts Publish { get; set; } = new();

    /// <summary>Suggested chapters.</summary>
    public List<Chapter> Chapters { get; set; } = [];

    /// <summary>Suggested short clips.</summary>
    public List<ClipSuggestion> Clips { get; set; } = [];

    /// <summary>The inserted videos.</summary>
    public List<Insert> Inserts { get; set; } = [];

    /// <summary>Further output files, alongside <see cref="OutputVideo"/>.</summary>
    public List<string> ExtraOutputs { get; set; } = [];

    /// <summary>Cover images.</summary>
    public List<string> Covers { get; set; } = [];

    public string? OutputVideo { get; set; }
    [JsonIgnore] public string? OutputSubtitles => OutputVideo is null ? null : Path.ChangeExtension(OutputVideo, ".srt");
    [JsonIgnore] public CutPlan Plan => CutPlanner.Build(Words, Silences, Info.Duration, Window);

    public CutPlan? RenderedPlan { get; set; }
    public VideoStyle? RenderedStyle { get; set; }
    public string? RenderedTitle { get; set; }
    public string? RenderedVerses { get; set; }

    /// <summary>Whether the project differs from its last render.</summary>
    [JsonIgnore] public bool IsChanged => Kind switch {
        ProjectKind.Sjabloonvideo => RenderedStyle?.SameLook(Style) != true || RenderedMotion != Motion?.Key,
        ProjectKind.Versvideo => RenderedStyle?.SameLook(Style) != true || RenderedVerseVideo != Verse?.Key,
        _ => RenderedPlan is null || !RenderedPlan.Keep.SequenceEqual(Plan.Keep) || RenderedStyle is null
            || !RenderedStyle.SameLook(Style) || RenderedTitle != Title || RenderedVerses != VersesKey
            || RenderedContent is not null && RenderedContent != ContentKey };

    /// <summary>A hash of the words (with their emphasis) and the inserts.</summary>
    [JsonIgnore] public string ContentKey {
        get {
            // Emphasis is marked by a leading "*", so toggling it alone changes the hash. Inserts
            // are keyed by file and by start and end ticks, so moving an insert changes the hash
            // too.
            string data = string.Join("|", Words.Select(w => w.Emphasis ? "*" + w.Text : w.Text))
                + "#" + string.Join("|", Inserts.Select(i => $"{i.File}@{i.Range.Start.Ticks}-{i.Range.End.Ticks}"));
            // The result is the uppercase hex of a SHA-1 hash, always 40 characters.
            return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(data)));
        }
    }

    /// <summary>The speed at the last render.</summary>
    public double RenderedSpeed { get; set; } = 1;

    public string? RenderedContent { get; set; }
    public TimeSpan RenderedIntro { get; set; }
    public string? Encoder { get; set; }
    /// <summary>
    /// Only enabled verses count, each keyed by its word index and translation. Disabling a verse
    /// therefore changes the key and marks the project changed.
    /// </summary>
    [JsonIgnore] public string VersesKey => string.Join(";", Verses.Where(v => v.Enabled).Select(v => $"{v.WordIndex}:{v.Translation}"));

    /// <summary>Length of the finished video.</summary>
    [JsonIgnore] public TimeSpan Length => Kind is ProjectKind.Versvideo or ProjectKind.Sjabloonvideo
        ? RenderedLength : Plan.OutputDuration / Math.Clamp(Style.Speed, 0.5, 2);

    /// <summary>No recording underneath: verse and template videos.</summary>
    [JsonIgnore] public bool WithoutRecording => Kind is ProjectKind.Versvideo or ProjectKind.Sjabloonvideo;

    /// <summary>A new template-video project: the template as the look, an empty clip per slot.</summary>
    public static VideoProject NewMotion(MotionTemplate template) {
        VideoStyle look = template.Look.Clone();
        look.Name = template.Name;
        return new VideoProject {
            Input = "", Info = new MediaInfo(0, 0, TimeSpan.Zero, false, false), Words = [], Silences = [],
            Track = null, Style = look, Kind = ProjectKind.Sjabloonvideo, Name = template.Name,
            Motion = new MotionFill {
                Template = template.Name,
                Media = [.. template.Slots.Select(_ => (string?)null)],
                Texts = [.. template.Slots.Select(s => s.Text)]
            },
            RenderedLength = TimeSpan.FromSeconds(Pipeline.MotionSeconds(template, look, template.Slots.Count))
        };
    }

    /// <summary>Choose (another) template: the look comes along, the set clips keep their order, hand-typed texts stay,
    /// the new slots start blank.</summary>
    public void UseMotionTemplate(MotionTemplate template) {
        MotionTemplate? previous = Motion is null ? null : MotionTemplates.Find(Motion.Template);
        // Empty slots are dropped, so the set clips move forward in their old order and no gaps
        // are carried over.
        List<string?> media = (Motion?.Media.Where(f => f is not null).ToList()) ?? [];
        VideoStyle look = template.Look.Clone();
        look.Name = template.Name;
        look.Format = Style.Format; // the format belongs to the project, not to the template
        Style = look;
        // Asking for at least as many slots as there are set clips means no clip is lost when the
        // new template has fewer slots.
        List<MotionSlot> slots = template.SlotsFor(Math.Max(media.Count, template.Slots.Count));
        List<string> texts = [.. slots.Select(s => s.Text)];
        // A text counts as typed by hand when it is not empty and differs from the previous template's standard text.
        if (Motion is not null && previous is not null)
            for (int i = 0; i < Math.Min(texts.Count, Motion.Texts.Count); i++)
                if (i < previous.Slots.Count && Motion.Texts[i] != previous.Slots[i].Text && Motion.Texts[i].Length > 0)
                    texts[i] = Motion.Texts[i];
        Motion = new MotionFill {
            Template = template.Name,
            Media = [.. slots.Select((_, i) => i < media.Count ? media[i] : null)],
            Texts = texts,
            Intro = Motion?.Intro, Outro = Motion?.Outro
        };
        // The name follows the template only while it is empty or still equal to the previous
        // template's name. A name typed by hand stays.
        if (Name.Length == 0 || (previous is not null && Name == previous.Name)) Name = template.Name;
        // The length is recomputed with the new look and slot count, because the template video
        // has no timeline to measure.
        RenderedLength = TimeSpan.FromSeconds(Pipeline.MotionSeconds(template, Style, slots.Count));
    }

    /// <summary>A new verse-video project without a recording.</summary>
    public static VideoProject NewVerse(VideoStyle style) => new() {
        Input = "", Info = new MediaInfo(0, 0, TimeSpan.Zero, false, false), Words = [], Silences = [],
        Track = null, Style = style.Clone(), Kind = ProjectKind.Versvideo, Name = "Versvideo",
        Verse = new VerseVideo()
    };

    /// <summary>The opening sentence of the kept words; empty when it runs past ten words.</summary>
    public string SuggestTitle() {
        List<string> words = [];
        foreach (Word x in Words.Where(w => !w.Removed)) {
            words.Add(x.Text);
            // The word that ends the sentence is included. Because the break comes before the
            // count check, a sentence ending exactly on the tenth word is still accepted.
            if (x.Text.EndsWith('?') || x.Text.EndsWith('.')) break;
            if (x.Text.EndsWith('!')) break;
            if (words.Count >= 10) return "";
        }
        // Only trailing full stops are trimmed, so a question mark or exclamation mark stays. With
        // no kept words the result is empty.
        return string.Join(" ", words).TrimEnd('.');
    }
}
