/*
 * Holds the settings for a video and the data for one render of it. MotionJob pairs a VideoStyle
 * with slots, media, texts, tempo and paths. VideoStyle maps its format to a pixel size and a name
 * suffix. It copies, loads and compares itself by round-tripping through JSON with the shared Json
 * options, so every setting in the JSON takes part in cloning and in SameLook.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace BeeldKist.Core;
public sealed class MotionJob
{
    public required VideoStyle Style { get; init; }
    public required IReadOnlyList<MotionSlot> Slots { get; init; }
    public required IReadOnlyList<string> Media { get; init; }
    public required IReadOnlyList<string> Texts { get; init; }
    public string? IntroFile { get; init; }
    public string? OutroFile { get; init; }
    public required double Bpm { get; init; }
    public required string WorkDir { get; init; }
    public required string Output { get; init; }
    public double Scale { get; init; } = 1.0;
}
/// <summary>Een filmpje-opzet.</summary>
public sealed class VideoStyle
{
    public string Name { get; set; } = "Nieuw sjabloon";
    public string Category { get; set; } = "";
    public string Description { get; set; } = "";
    public OutputFormat Format { get; set; }
    /// <summary>Naast Format ook in deze formaten renderen.</summary>
    public List<OutputFormat> AlsoFormats { get; set; } = new();
    public CaptionLook Captions { get; set; }
    public CaptionPosition Position { get; set; }
    public CaptionSize TextSize { get; set; } = CaptionSize.Normaal;
    /// <summary>Hex-kleur van de accentkleur in de onderschriften.</summary>
    public string HighlightColor { get; set; } = "#D9A46A";
    public bool ShowVerses { get; set; } = true;
    public bool Uppercase { get; set; }
    public bool PunchIn { get; set; } = true;
    public bool BlurBackground { get; set; } = true;
    public string CardColor { get; set; } = "#1C1B19";
    public bool VoiceEnhance { get; set; } = true;
    public bool ProgressBar { get; set; }
    public string? LogoFile { get; set; }
    public ColorFilter Filter { get; set; }
    public bool Vignette { get; set; }
    public bool LightLeak { get; set; }
    public bool Grain { get; set; }
    public bool Dust { get; set; }
    /// <summary>1.0 = normaal.</summary>
    public double Speed { get; set; } = 1.0;
    public CaptionAnimation CaptionMotion { get; set; }
    public Transition PartTransition { get; set; }
    public bool ShakeOnEmphasis { get; set; }
    public bool FlashOnCuts { get; set; }
    public bool TitleCard { get; set; } = true;
    public bool EndCard { get; set; } = true;
    public string EndCardText { get; set; } = "Volg @voorbeeldkanaal";
    public bool GlitchStart { get; set; }
    public string NameTag { get; set; } = "";
    public string? IntroFile { get; set; }
    public string? OutroFile { get; set; }
    public string? MusicFile { get; set; }
    public string? BuiltInMusic { get; set; }
    public double MusicStart { get; set; }
    public double MusicVolume { get; set; } = 0.25;
    public int MusicDucking { get; set; } = 2;

    /// <summary>Een ingebouwde opzet wordt niet bewaard.</summary>
    [JsonIgnore]
    public bool IsBuiltIn { get; set; }

    /// <summary>Afmetingen van het formaat.</summary>
    public (int W, int H) Size => SizeOf(Format);

    /// <summary>
    /// Any format other than Vierkant or Liggend, including an undefined enum value, falls through
    /// to portrait 1080×1920.
    /// </summary>
    public static (int W, int H) SizeOf(OutputFormat format) => format switch
    {
        OutputFormat.Vierkant  => (1080, 1080),
        OutputFormat.Liggend   => (1920, 1080),
        _                      => (1080, 1920),
    };

    /// <summary>
    /// Falls through the same way as SizeOf, so a format that gets a 1080×1920 size also gets the
    /// "TikTok" suffix.
    /// </summary>
    public static string Suffix(OutputFormat format) => format switch
    {
        OutputFormat.Liggend   => "YouTube",
        OutputFormat.Vierkant  => "Vierkant",
        _                      => "TikTok",
    };

    /// <summary>
    /// Makes a deep copy by serializing and deserializing, so the clone shares no AlsoFormats list
    /// with the original. IsBuiltIn is not serialized, so a clone always has IsBuiltIn false.
    /// </summary>
    public VideoStyle Clone() => JsonSerializer.Deserialize<VideoStyle>(ToJson(), Json)!;

    public string ToJson() => JsonSerializer.Serialize(this, Json);

    /// <summary>
    /// Malformed JSON, or an enum name the converter does not know, yields null instead of an
    /// exception. A JSON literal null also yields null. Exceptions other than JsonException still
    /// propagate.
    /// </summary>
    public static VideoStyle? FromJson(string json)
    {
        try { return JsonSerializer.Deserialize<VideoStyle>(json, Json); }
        catch (JsonException) { return null; }
    }

    /// <summary>Of het sjabloon past bij wat er in het zoekvak staat: naam, omschrijving of categorie.</summary>
    public bool Matches(string search)
        => string.IsNullOrWhiteSpace(search)
           || new[] { Name, Description, Category }.Any(t => t.Contains(search.Trim(), StringComparison.CurrentCultureIgnoreCase));

    /// <summary>Dezelfde opmaak, los van naam, beschrijving en categorie.</summary>
    public bool SameLook(VideoStyle other)
    {
        // Blanks the three descriptive fields on clones, so neither the original nor other is
        // changed.
        var a = Clone(); a.Name = ""; a.Description = ""; a.Category = "";
        var b = other.Clone(); b.Name = ""; b.Description = ""; b.Category = "";
        // Compares the serialized text, so IsBuiltIn is ignored. The order of AlsoFormats matters,
        // so [Vierkant, Liggend] and [Liggend, Vierkant] count as different looks.
        return a.ToJson() == b.ToJson();
    }

    /// <summary>
    /// Enums are written by member name, not by number. Renaming a member makes previously saved
    /// JSON fail to load in FromJson.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };
}
