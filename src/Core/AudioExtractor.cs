using System.Runtime.InteropServices;

namespace BeeldKist.Core;

public static class AudioExtractor
{
    // Whisper verwacht 16 kHz mono; 32-bit float per sample.
    public const int SampleRate = 16000;

    /// <summary>
    /// Laadt een audio- of videobestand als mono 16 kHz floats.
    /// </summary>
    public static async Task<float[]> LoadAsync(string path, CancellationToken ct)
    {
        // Raw little-endian 32-bit floats go to standard output, so the bytes are samples with no
        // header.
        var bytes = await Tools.RunBinaryAsync(Tools.Ffmpeg,
            ["-v", "error", "-nostdin", "-i", path, "-vn", "-ac", "1", "-ar", SampleRate.ToString(), "-f", "f32le", "-"], ct);

        // A trailing byte count that is not a multiple of four is dropped by the cast.
        var f = MemoryMarshal.Cast<byte, float>(bytes);
        return f.ToArray();
    }
}
