using System.IO;

namespace BeeldKist.Core;

public static class Paths {
    /// <summary>Data and logs. In the <c>BEELDKIST_DATA</c> folder when that environment variable is set,
    /// otherwise in the user's local application-data folder.</summary>
    public static string DataFolder {
        get {
            // When the variable is set, data goes straight into that folder. Output and music go
            // into the subfolders "Videos" and "Muziekmap" under it, so one variable moves every
            // folder together.
            string? custom = Environment.GetEnvironmentVariable("BEELDKIST_DATA");
            return string.IsNullOrEmpty(custom)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeeldKist")
                : custom;
        }
    }

    /// <summary>Where the rendered videos go. In the <c>BEELDKIST_DATA</c> folder when that environment variable
    /// is set, otherwise in Videos\BeeldKist.</summary>
    public static string OutputFolder {
        get {
            // This reads the same variable as DataFolder. Changing its name in only one place
            // would split the folders between two roots.
            string? custom = Environment.GetEnvironmentVariable("BEELDKIST_DATA");
            return string.IsNullOrEmpty(custom)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "BeeldKist")
                : Path.Combine(custom, "Videos");
        }
    }

    /// <summary>The inbox folder inside the output folder.</summary>
    public static string InboxFolder => Path.Combine(OutputFolder, "Inbox");

    /// <summary>The music library. In the <c>BEELDKIST_DATA</c> folder when that environment variable
    /// is set, otherwise in Music\BeeldKist.</summary>
    public static string MusicLibrary {
        get {
            // An empty variable counts as unset, so the standard Music folder is used.
            string? custom = Environment.GetEnvironmentVariable("BEELDKIST_DATA");
            return string.IsNullOrEmpty(custom)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "BeeldKist")
                : Path.Combine(custom, "Muziekmap");
        }
    }

    public static string NewWorkFolder() {
        // Each call makes a new folder under the temp path, named with the first 8 of the 32 hex
        // digits of a fresh GUID, so two jobs never share one.
        string path = Path.Combine(Path.GetTempPath(), "BeeldKist", Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(path);
        return path;
    }
}
