using System.Text.RegularExpressions;

namespace BeeldKist.Core;

/// <summary>A span of the original video, kept or cut, on the original timeline.</summary>
public readonly record struct TimeRange(TimeSpan Start, TimeSpan End)
{
    public TimeSpan Duration => End - Start;
    public bool Contains(TimeSpan t) => t >= Start && t < End;
}

/// <summary>What counts as a pause worth cutting, and how eagerly to cut one.</summary>
public sealed class CutOptions
{
    /// <summary>The shortest quiet stretch that counts as a pause.</summary>
    public TimeSpan MinSilence { get; init; } = TimeSpan.FromSeconds(0.45);

    /// <summary>Left of every interior cut, so the word before the gap lands in full.</summary>
    public TimeSpan KeepBefore { get; init; } = TimeSpan.FromSeconds(0.1);

    /// <summary>Right of every interior cut, so the word after the gap starts on its beginning.</summary>
    public TimeSpan KeepAfter { get; init; } = TimeSpan.FromSeconds(0.18);

    /// <summary>Shorter than this and a cut is a stutter, not an edit.</summary>
    public TimeSpan MinKeep { get; init; } = TimeSpan.FromSeconds(0.12);
}

/// <summary>
/// One silence dressed for a preview: the gap as heard, and the stretch the
/// planner would remove.
/// </summary>
public sealed class Silence
{
    public required TimeRange Pause { get; init; }
    public required TimeRange Cut { get; init; }
    public bool Enabled { get; set; } = true;
}

/// <summary>An edit decision: what to keep of the original, and why.</summary>
public sealed class CutPlan
{
    public required IReadOnlyList<TimeRange> Keep { get; init; }
    public required IReadOnlyList<TimeRange> Pauses { get; init; }
    public required int FillersRemoved { get; init; }
    public required int WordsRemoved { get; init; }
    public required TimeSpan OriginalDuration { get; init; }

    /// <summary>
    /// This is a sum of the kept spans, so it relies on Keep having no overlaps, as Build yields.
    /// </summary>
    public TimeSpan OutputDuration => TimeSpan.FromTicks(Keep.Sum(k => k.Duration.Ticks));
    public TimeSpan RemovedDuration => OriginalDuration - OutputDuration;

    /// <summary>Original time → time in the cut video, or null if that instant is cut away.</summary>
    public TimeSpan? ToOutput(TimeSpan t)
    {
        var pos = TimeSpan.Zero;
        foreach (var k in Keep)
        {
            if (k.Contains(t)) return pos + (t - k.Start);
            // Keep is ascending, so once t sits before a kept span it lies in a cut.
            if (t < k.Start) return null;
            pos += k.Duration;
        }
        return null;
    }

    /// <summary>Inverse of <see cref="ToOutput"/>; past the end maps to just before the last kept instant.</summary>
    public TimeSpan ToSource(TimeSpan output)
    {
        var pos = TimeSpan.Zero;
        foreach (var k in Keep)
        {
            if (output < pos + k.Duration) return k.Start + (output - pos);
            pos += k.Duration;
        }
        // The 40 ms back keeps the result inside the last kept span, whose End is exclusive.
        return Keep.Count > 0 ? Keep[^1].End - TimeSpan.FromMilliseconds(40) : TimeSpan.Zero;
    }

    /// <summary>Like <see cref="ToOutput"/> but snaps a cut instant forward to the next kept one. For caption timing.</summary>
    public TimeSpan ToOutputClamped(TimeSpan t)
    {
        var pos = TimeSpan.Zero;
        foreach (var k in Keep)
        {
            // A cut instant maps to the output time where the next kept span starts, so a caption
            // inside a cut is shown at the join.
            if (t < k.Start) return pos;
            if (k.Contains(t)) return pos + (t - k.Start);
            pos += k.Duration;
        }
        return pos;
    }
}

/// <summary>
/// The edit decision for a preek-opname: silences from the audio, fillers
/// from the transcript, and everything the preacher said worth keeping.
///
/// Deliberately plain data in and out, so the whole algorithm can be exercised
/// without a window, a microphone, or a Whisper model.
/// </summary>
public static partial class CutPlanner
{
    /// <summary>20 ms frames: short enough that a cut can sit on a syllable boundary.</summary>
    private const double FrameSeconds = 0.02;

    /// <summary>Every pause long enough to cut, with where the cut falls, for an editor to toggle.</summary>
    public static List<Silence> FindPauses(float[] samples, int sampleRate, TimeSpan duration, CutOptions? options = null)
    {
        var o = options ?? new CutOptions();
        var found = new List<Silence>();
        foreach (var (start, end) in FindSilences(samples, sampleRate, o.MinSilence))
        {
            // A pause at the very start or end is cut to the edge, with no margin kept against
            // speech that is not there.
            bool leading = start <= TimeSpan.FromSeconds(FrameSeconds);
            bool trailing = end >= duration - TimeSpan.FromSeconds(0.04);
            var from = leading ? TimeSpan.Zero : start + o.KeepBefore;
            var to = trailing ? duration : end - o.KeepAfter;
            // KeepAfter and KeepBefore together eat 0.28 s, so a 0.45 s pause leaves a 0.17 s cut;
            // under 0.15 s it is not worth one.
            if (to - from < TimeSpan.FromSeconds(0.15)) continue;
            found.Add(new Silence { Pause = new TimeRange(start, end), Cut = new TimeRange(from, to) });
        }
        return found;
    }

    /// <summary>Mark the filler words in place, before whatever the renderer does with them.</summary>
    public static void MarkFillers(IEnumerable<Word> words)
    {
        foreach (var w in words)
            w.Removed = IsFiller(w.Text);
    }

    public static CutPlan Build(IReadOnlyList<Word> words, IReadOnlyList<Silence> silences, TimeSpan duration, TimeRange? window = null, CutOptions? options = null)
    {
        // Enabled pauses and removed words are cut, and so is everything
        // outside the window.
        var o = options ?? new CutOptions();
        var cuts = silences.Where(s => s.Enabled).Select(s => s.Cut).ToList();
        if (window is TimeRange win)
        {
            if (win.Start > TimeSpan.Zero) cuts.Add(new TimeRange(TimeSpan.Zero, win.Start));
            if (win.End < duration) cuts.Add(new TimeRange(win.End, duration));
        }
        int fillers = 0, other = 0;
        foreach (var w in words.Where(w => w.Removed))
        {
            cuts.Add(new TimeRange(w.Start, w.End));
            if (IsFiller(w.Text)) fillers++; else other++;
        }
        // Pauses, removed words and the window overlap freely, so they are merged before the kept
        // gaps are read off.
        var merged = Merge(cuts);

        var keep = new List<TimeRange>();
        var at = TimeSpan.Zero;
        foreach (var cut in merged)
        {
            // A gap shorter than MinKeep between two cuts is dropped, so it is cut too.
            if (cut.Start - at >= o.MinKeep) keep.Add(new TimeRange(at, cut.Start));
            at = cut.End > at ? cut.End : at;
        }
        if (duration - at >= o.MinKeep) keep.Add(new TimeRange(at, duration));

        return new CutPlan
        {
            Keep = keep,
            Pauses = silences.Where(s => s.Enabled).Select(s => s.Pause).ToList(),
            FillersRemoved = fillers,
            WordsRemoved = other,
            OriginalDuration = duration
        };
    }

    /// <summary>Filled pauses: eh, ehm, euhm, um, mmm…</summary>
    public static bool IsFiller(string text) =>
        Filler().IsMatch(text.Trim().TrimEnd('.', ',', '!', '?', '…').ToLowerInvariant());

    [GeneratedRegex(@"^(e+u*h+m*|e+m+|u+h+m*|u+m+|h+m+|m+|a+h+)$")]
    private static partial Regex Filler();

    /// <summary>
    /// Silences between <see cref="FrameSeconds"/> frames, using a threshold
    /// that adapts to the recording: between the room's floor (the quietest
    /// tenth of the frames) and ordinary speech (the loudest tenth), 35% of
    /// the way up.
    /// </summary>
    private static IEnumerable<(TimeSpan Start, TimeSpan End)> FindSilences(float[] samples, int sampleRate, TimeSpan minLength)
    {
        int frame = (int)(sampleRate * FrameSeconds);
        int frames = samples.Length / frame;
        if (frames < 10) yield break;

        var db = new double[frames];
        for (int f = 0; f < frames; f++)
        {
            double sum = 0;
            for (int i = f * frame, n = i + frame; i < n; i++) sum += samples[i] * samples[i];
            db[f] = 10 * Math.Log10(sum / frame + 1e-12);
        }

        var ordered = db.OrderBy(x => x).ToArray();
        // Example: 1000 frames give floor = ordered[100] and speech = ordered[900]; with -60 and
        // -20 dB the threshold is -46 dB.
        double floor = ordered[(int)(frames * 0.10)];
        double speech = ordered[(int)(frames * 0.90)];
        // Under a 12 dB gap there is no clear speech-to-quiet contrast to split on, so nothing is
        // returned.
        if (speech - floor < 12) yield break;   // no pauses, or no speech: nothing to do

        var threshold = floor + 0.35 * (speech - floor);
        int minFrames = (int)Math.Ceiling(minLength.TotalSeconds / FrameSeconds);

        int start = -1;
        // Running one past the end closes a silence that lasts to the last frame.
        for (int f = 0; f <= frames; f++)
        {
            bool quiet = f < frames && db[f] < threshold;
            if (quiet && start < 0) start = f;
            else if (!quiet && start >= 0)
            {
                if (f - start >= minFrames)
                    yield return (TimeSpan.FromSeconds(start * FrameSeconds), TimeSpan.FromSeconds(f * FrameSeconds));
                start = -1;
            }
        }
    }

    private static List<TimeRange> Merge(List<TimeRange> spans)
    {
        var sorted = spans.OrderBy(s => s.Start).ToList();
        var merged = new List<TimeRange>();
        foreach (var s in sorted)
        {
            // Touching spans are joined too, so a cut ending where the next begins leaves no kept
            // sliver.
            if (merged.Count > 0 && s.Start <= merged[^1].End)
                merged[^1] = new TimeRange(merged[^1].Start, s.End > merged[^1].End ? s.End : merged[^1].End);
            else
                merged.Add(s);
        }
        return merged;
    }
}
