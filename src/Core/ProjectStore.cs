/*
 * Keeps each project as compact JSON in its own file, named after the project Id. Save writes
 * through a temporary file and ignores any failure. Load returns null for a missing or unreadable
 * file. All lists the folder newest-first, skipping files that fail to load.
 */
using System.IO;
using System.Text.Json;

namespace BeeldKist.Core;

/// <summary>De werkbak bewaart elk project als een los JSON-bestand in de map
/// <c>Projecten</c> onder de datamap.</summary>
public static class ProjectStore
{
    /// <summary>
    /// IncludeFields also serializes public fields, and enums are stored by name, so renaming an
    /// enum member makes older files fail to load.
    /// </summary>
    static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = false, IncludeFields = true,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
    };

    public static string Folder => Path.Combine(Paths.DataFolder, "Projecten");

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so each file name matches the
    /// "*.beeldkist" pattern that All searches for.
    /// </summary>
    static string FileOf(Guid id) => Path.Combine(Folder, id.ToString("N") + ".beeldkist");

    public static void Save(VideoProject project)
    {
        try
        {
            Directory.CreateDirectory(Folder);
            var file = FileOf(project.Id);
            // Writing to ".tmp" first and then moving it over the target with overwrite leaves the
            // previous file intact if serializing or writing throws.
            File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(project, Json));
            File.Move(file + ".tmp", file, true);
        }
        catch { /* opslaan mislukt: het werk blijft in beeld */ }
    }

    public static VideoProject? Load(string file)
    {
        try { return JsonSerializer.Deserialize<VideoProject>(File.ReadAllText(file), Json); }
        catch { return null; } // beschadigd bestand: niet de hele werkbak laten mislukken
    }

    public static VideoProject? Load(Guid id)
        => File.Exists(FileOf(id)) ? Load(FileOf(id)) : null;

    public static List<VideoProject> All()
    {
        if (!Directory.Exists(Folder)) return new();
        // A damaged file becomes null in Load and OfType drops it, so it simply disappears from
        // the list.
        return Directory.EnumerateFiles(Folder, "*.beeldkist")
            .OrderByDescending(File.GetLastWriteTime)
            .Select(Load).OfType<VideoProject>().ToList();
    }

    public static void Delete(VideoProject project)
    {
        var file = FileOf(project.Id);
        if (File.Exists(file)) File.Delete(file);
    }
}
