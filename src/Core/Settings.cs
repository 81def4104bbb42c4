/*
 * Stores user preferences as indented JSON in instellingen.json under the data folder. Load falls
 * back to a fresh default instance whenever the file is missing or unreadable, or holds JSON null,
 * and Save swallows every error.
 */
using System.IO;
using System.Text.Json;

namespace BeeldKist.Core;

/// <summary>Onthouden instellingen (thema, templates, kanaal). Ontbreekt dit bestand, dan gelden de standaardwaarden.</summary>
public sealed class Settings
{
    /// <summary>
    /// Unlike ProjectStore, no field inclusion or enum converter is set, so only public properties
    /// are written.
    /// </summary>
    static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    static string FilePath => Path.Combine(Paths.DataFolder, "instellingen.json");

    public bool DarkTheme { get; set; }
    public string? Template { get; set; }
    /// <summary>De template voor een langer werk.</summary>
    public string? LongTemplate { get; set; }
    /// <summary>De template voor de audiogram.</summary>
    public string? AudiogramTemplate { get; set; }
    public string? Translation { get; set; }

    public bool InboxEnabled { get; set; } = true;

    public string ChannelName { get; set; } = "Voorbeeldkanaal";
    public string Handle { get; set; } = "@voorbeeldkanaal";

    public string Website { get; set; } = "voorbeeldkanaal.example";

    public static Settings Load()
    {
        // Properties absent from the file keep their initializer values: a file holding only
        // DarkTheme still yields InboxEnabled true and the default ChannelName.
        try { if (File.Exists(FilePath)) return JsonSerializer.Deserialize<Settings>(File.ReadAllText(FilePath)) ?? new Settings(); }
        catch { }
        return new Settings();
    }

    public void Save()
    {
        try { Directory.CreateDirectory(Paths.DataFolder); File.WriteAllText(FilePath, JsonSerializer.Serialize(this, Json)); }
        catch { }
    }
}
