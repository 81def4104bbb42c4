using System.Diagnostics;
using System.IO;

namespace BeeldKist.Core;

/// <summary>Runs the outside tools (ffmpeg, ffprobe).</summary>
public static class Tools
{
    public static string Ffmpeg => Find("ffmpeg");
    public static string Ffprobe => Find("ffprobe");

    /// <summary>The tool beside the program when it is there, otherwise the one on the PATH.</summary>
    private static string Find(string name)
    {
        var beside = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? name + ".exe" : name);
        return File.Exists(beside) ? beside : name;
    }

    /// <summary>Runs a tool to the end; a non-zero exit becomes a <see cref="ToolException"/>.</summary>
    public static Task RunAsync(string exe, IEnumerable<string> args, CancellationToken ct,
        string? workDir = null, Action<string>? onStdoutLine = null)
        => RunCoreAsync(exe, args, ct, workDir, async stdout =>
        {
            using var reader = new StreamReader(stdout, leaveOpen: true);
            while (await reader.ReadLineAsync(ct) is { } line) onStdoutLine?.Invoke(line);
        });

    /// <summary>Runs a tool and returns what it wrote to standard output.</summary>
    public static async Task<byte[]> RunBinaryAsync(string exe, IEnumerable<string> args, CancellationToken ct)
    {
        using var bytes = new MemoryStream();
        await RunCoreAsync(exe, args, ct, null, stdout => stdout.CopyToAsync(bytes, ct));
        return bytes.ToArray();
    }

    /// <summary>Runs a tool while <paramref name="readStdout"/> reads its standard output.</summary>
    public static Task RunStreamAsync(string exe, IEnumerable<string> args, Func<Stream, Task> readStdout, CancellationToken ct)
        => RunCoreAsync(exe, args, ct, null, readStdout);

    private static async Task RunCoreAsync(string exe, IEnumerable<string> args, CancellationToken ct,
        string? workDir, Func<Stream, Task> readStdout)
    {
        ct.ThrowIfCancellationRequested();
        var start = new ProcessStartInfo(exe)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = workDir ?? "",
        };
        foreach (var arg in args) start.ArgumentList.Add(arg);

        using var process = new Process { StartInfo = start };
        try { process.Start(); }
        catch (System.ComponentModel.Win32Exception e)
        {
            throw new ToolException($"{Path.GetFileName(exe)} is niet gevonden.", e.Message);
        }
        // Only the end of the error output is kept; ffmpeg puts the reason last.
        var errors = new Queue<string>();
        var stderr = Task.Run(async () =>
        {
            while (await process.StandardError.ReadLineAsync() is { } line)
                lock (errors) { errors.Enqueue(line); if (errors.Count > 30) errors.Dequeue(); }
        });
        using var kill = ct.Register(() => { try { process.Kill(true); } catch { } });
        try
        {
            await readStdout(process.StandardOutput.BaseStream);
            // Whatever the reader left unread is drained, so the tool never blocks on a full pipe.
            await process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            await process.WaitForExitAsync(CancellationToken.None);
            await stderr;
        }
        catch when (ct.IsCancellationRequested)
        {
            throw new OperationCanceledException(ct);
        }
        ct.ThrowIfCancellationRequested();
        if (process.ExitCode != 0)
            throw new ToolException(
                $"{Path.GetFileNameWithoutExtension(exe)} gaf een fout (code {process.ExitCode}).",
                string.Join("\n", errors));
    }
}
