namespace BeeldKist.Core;

public static class BeatDetector
{
    // Energie per 10 ms: voor een tempo volstaat dat ruim.
    private const int Rate = 8000, Hop = 80;
    /// <summary>
    /// Results are cached per file and modification time; a failed estimate is stored as 0 so it is
    /// not retried.
    /// </summary>
    private static readonly Dictionary<string, double> cache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Het tempo in slagen per minuut, of <see langword="null"/> als het niet te horen valt. Alleen de eerste minuut wordt beluisterd.</summary>
    public static async Task<double?> EstimateBpmAsync(string file, CancellationToken ct = default)
    {
        var key = $"{file}|{File.GetLastWriteTimeUtc(file).Ticks}";
        // The lock guards the shared dictionary, since several estimates can run at once.
        lock (cache) if (cache.TryGetValue(key, out var known)) return known > 0 ? known : null;

        var raw = Path.Combine(Paths.NewWorkFolder(), "maat.raw");
        try
        {
            await Tools.RunAsync(Tools.Ffmpeg,
                ["-y", "-hide_banner", "-nostdin", "-t", "60", "-i", file, "-ac", "1", "-ar", Rate.ToString(), "-f", "s16le", raw], ct);

            var bpm = Estimate(await File.ReadAllBytesAsync(raw, ct));
            lock (cache) cache[key] = bpm ?? 0;
            return bpm;
        }
        catch (ToolException) { return null; }
        finally
        {
            // The whole work folder is removed, even when ffmpeg fails or the call is cancelled.
            try { Directory.Delete(Path.GetDirectoryName(raw)!, true); } catch { }
        }
    }

    private static double? Estimate(byte[] bytes)
    {
        var count = bytes.Length / 2;
        var frames = count / Hop;
        // Under 600 frames, six seconds of audio, there is too little to measure.
        if (frames < 600) return null;

        var energy = new double[frames];
        for (var f = 0; f < frames; f++)
        {
            double sum = 0;
            for (var i = 0; i < Hop; i++) { var s = BitConverter.ToInt16(bytes, (f * Hop + i) * 2) / 32768.0; sum += s * s; }
            // The small constant keeps the logarithm finite during silence.
            energy[f] = Math.Log(1e-6 + sum);
        }

        var onset = new double[frames];
        // Only rises in energy count as onsets; falls are clipped to zero.
        for (var f = 1; f < frames; f++) onset[f] = Math.Max(0, energy[f] - energy[f - 1]);
        var mean = onset.Average();
        for (var f = 0; f < frames; f++) onset[f] -= mean;

        // Autocorrelatie van de aanzetten bij een vertraging in frames, geïnterpoleerd tussen twee frames.
        double Sum(double lag)
        {
            var shift = (int)lag;
            var frac = lag - shift;
            var score = 0.0;
            if (shift + 1 >= frames) return 0;
            for (var f = shift + 1; f < frames; f++) score += onset[f] * (onset[f - shift] * (1 - frac) + onset[f - shift - 1] * frac);
            return score / (frames - shift);
        }

        // Per halve slag per minuut; naast de eigen tel tellen ook de halve, dubbele en viervoudige vertraging mee.
        double best = 0, bpm = 0;
        for (var b = 60.0; b <= 180.0; b += 0.5)
        {
            // Lag in frames for one beat: at 120 bpm, 60 * 100 / 120 = 50 frames.
            var lag = 60.0 * Rate / Hop / b;
            var s = Sum(lag) + 0.5 * Sum(lag / 2) + 0.5 * Sum(lag * 2) + 0.5 * Sum(lag * 4);
            // Lichtelijk naar rond de 100 slagen per minuut getrokken.
            s *= Math.Exp(-Math.Pow(Math.Log(b / 100), 2) / 0.6);
            if (s > best) { best = s; bpm = b; }
        }
        return best > 0 ? bpm : null;
    }
}
