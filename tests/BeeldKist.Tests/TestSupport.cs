using System.Diagnostics;
using System.Runtime.CompilerServices;
using BeeldKist.Core;

// One data folder for the whole run (BEELDKIST_DATA is process-wide), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeeldKist.Tests;

/// <summary>The temporary data folder, generated media and the tiny models of ../shared.</summary>
static class TestSupport
{
    public static string Data { get; } = Path.Combine(Path.GetTempPath(), "BeeldKist-tests-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(Data);
        Environment.SetEnvironmentVariable("BEELDKIST_DATA", Data);
        // BibleText looks for translations beside the program once per run, so the module is
        // there before the first test asks.
        TestModule.Write(Path.Combine(AppContext.BaseDirectory, "Bijbels", "HSV"));
    }

    /// <summary>A new empty folder for one test's files.</summary>
    public static string NewFolder() => Paths.NewWorkFolder();

    /// <summary>Makes a media file with ffmpeg from the given arguments (inputs and options, the output last).</summary>
    public static async Task<string> Ffmpeg(string name, params string[] args)
    {
        var file = Path.Combine(NewFolder(), name);
        await Tools.RunAsync(Tools.Ffmpeg, ["-y", "-v", "error", "-nostdin", .. args, file], CancellationToken.None);
        return file;
    }

    /// <summary>Runs one of the tiny-model generators of ../shared/tiny-models.</summary>
    public static string TinyModel(string script, string output, params string[] args)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "shared", "tiny-models"))) dir = dir.Parent;
        var generator = Path.Combine(dir?.FullName ?? throw new DirectoryNotFoundException("shared/tiny-models"), "shared", "tiny-models", script);
        var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
        foreach (var a in new[] { generator, output }.Concat(args)) start.ArgumentList.Add(a);
        using var process = Process.Start(start)!;
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    public static async Task<double> Seconds(string file) => (await MediaProbe.ProbeAsync(file)).Duration.TotalSeconds;
}
