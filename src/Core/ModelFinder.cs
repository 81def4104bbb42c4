using System.IO;

namespace BeeldKist.Core;

/// <summary>Finds the downloaded models.</summary>
public static class ModelFinder
{
    /// <summary>Where models are looked for: the download folder, a Modellen folder beside the program, then
    /// SpraakKist's (it keeps its data as <see cref="Paths.DataFolder"/> does).</summary>
    public static IEnumerable<string> Folders =>
        [ModelDownloader.Folder, Path.Combine(AppContext.BaseDirectory, "Modellen"),
         Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SpraakKist", "Modellen")];

    /// <summary>The complete speech model, or null. A half-downloaded <c>.part</c> file has another name and is never found.</summary>
    public static string? Find()
        => Folders.Select(f => Path.Combine(f, ModelDownloader.Speech.FileName)).FirstOrDefault(File.Exists);
}
