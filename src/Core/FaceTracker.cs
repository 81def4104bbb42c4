using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;
using WFaceDetector = Windows.Media.FaceAnalysis.FaceDetector;

namespace BeeldKist.Core;

/// <summary>
/// Vindt waar het gezicht is, en bepaalt daarmee waar het 9:16-venster van een
/// liggende opname het beste uitkomt.
/// 
/// Gebruikt de gezichtsdetectie die in Windows zit; er is geen extra pakket nodig.
/// </summary>
public static class FaceTracker
{
    /// <summary>Aantal beelden per seconde dat op gezichten wordt onderzocht.</summary>
    private const double SampleFps = 5;
    private const int AnalyzeWidth = 480;

    /// <summary>Breder dan 9:16 (met wat marge) moet bijgesneden worden.</summary>
    public static bool NeedsCrop(MediaInfo info)
        => (double)info.Width / Math.Max(1, info.Height) > (9.0 / 16.0) + 0.01;

    /// <summary>Breedte van het 9:16-venster, afgerond op een even aantal pixels.</summary>
    public static int CropWidth(MediaInfo info)
        => (int)(info.Height * 9.0 / 16.0 / 2.0) * 2;

    /// <summary>
    /// Reken uit waar het 9:16-venster heen moet; null als er geen gezicht in beeld komt
    /// of gezichtsdetectie niet beschikbaar is.
    /// </summary>
    public static async Task<CropTrack?> TrackAsync(
        string input, MediaInfo info, Action<double>? onProgress, CancellationToken ct)
    {
        if (!WFaceDetector.IsSupported) return null;

        var detector = await WFaceDetector.CreateAsync();
        var w = AnalyzeWidth;
        // Height is scaled to the 480-pixel analysis width and kept even, so 1920x1080 becomes
        // 480x270. The Gray8 buffer below relies on each frame being exactly w*h bytes.
        var h = (int)Math.Round(info.Height * (double)AnalyzeWidth / info.Width / 2.0) * 2;
        var expected = Math.Max(1, (int)(info.Duration.TotalSeconds * SampleFps));

        var centers = new List<double>();
        await Tools.RunStreamAsync(Tools.Ffmpeg, new[] {
            "-v", "error", "-nostdin", "-i", input, "-an", "-vf",
            $"fps={SampleFps},scale={w}:{h},format=gray",
            "-f", "rawvideo", "-"
        }, async stdout =>
        {
            var frame = new byte[w * h];
            var previous = double.NaN;
            // A short final read ends the loop, so a partial last frame is dropped instead of
            // being analysed.
            while (await stdout.ReadAtLeastAsync(frame, frame.Length, false, ct) == frame.Length)
            {
                using var bitmap = SoftwareBitmap.CreateCopyFromBuffer(
                    frame.AsBuffer(), BitmapPixelFormat.Gray8, w, h);
                var faces = await detector.DetectFacesAsync(bitmap);
                var center = Pick(faces, previous, w);
                centers.Add(center);
                // The previous centre is updated only on a detection, so after frames with no face
                // it still refers to the last face seen.
                if (!double.IsNaN(center)) previous = center;
                // This is capped at 1 because the expected count comes from the duration and may
                // undercount frames.
                onProgress?.Invoke(Math.Min(1.0, (double)centers.Count / expected));
            }
        }, ct);

        var detected = centers.Count(c => !double.IsNaN(c));
        if (detected == 0) return null;

        return new CropTrack
        {
            Moves = CameraPath(Smooth(centers), info, CropWidth(info)),
            FramesChecked = centers.Count,
            FramesWithFace = detected
        };
    }

    /// <summary>
    /// Kiest het grootste gezicht; gezichten ver van het vorige midden tellen minder zwaar.
    /// Geeft het horizontale midden (0..1) of NaN als er geen gezicht is.
    /// </summary>
    private static double Pick(
        IList<Windows.Media.FaceAnalysis.DetectedFace> faces, double previous, int width)
    {
        var best = double.NaN;
        var bestScore = 0.0;
        foreach (var face in faces)
        {
            var center = (face.FaceBox.X + face.FaceBox.Width / 2.0) / width;
            var score = (double)face.FaceBox.Width * face.FaceBox.Height;
            if (!double.IsNaN(previous))
                score *= 1.0 - 0.6 * Math.Min(1.0, Math.Abs(center - previous) * 3.0);
            if (score > bestScore)
            {
                bestScore = score;
                best = center;
            }
        }
        return best;
    }

    /// <summary>Vult gaten met het laatst bekende midden en neemt daarna een lopende mediaan over vijf beelden.</summary>
    private static double[] Smooth(List<double> centers)
    {
        var filled = new double[centers.Count];
        // First cannot throw because TrackAsync returns early when no frame has a face. Leading
        // gaps take the first detected centre.
        var last = centers.First(c => !double.IsNaN(c));
        for (var i = 0; i < centers.Count; i++)
        {
            if (!double.IsNaN(centers[i])) last = centers[i];
            filled[i] = last;
        }

        var smoothed = new double[filled.Length];
        for (var i = 0; i < filled.Length; i++)
        {
            // Near either end the window holds fewer than five values. At i=0 it is three, and an
            // even count picks the upper middle.
            var neighbours = filled.Skip(Math.Max(0, i - 2)).Take(5).OrderBy(x => x).ToArray();
            smoothed[i] = neighbours[neighbours.Length / 2];
        }
        return smoothed;
    }

    /// <summary>
    /// Laat een virtuele camera het midden volgen: pas bij een grote afwijking gaat hij bewegen,
    /// en hij stopt zodra hij dichtbij genoeg is. Levert per beeld (30 per seconde) alleen de wijzigingen.
    /// </summary>
    private static List<(TimeSpan At, int X)> CameraPath(double[] target, MediaInfo info, int cropWidth)
    {
        double TargetAt(double seconds)
        {
            var t = seconds * SampleFps;
            var index = Math.Clamp((int)t, 0, target.Length - 1);
            var next = Math.Min(index + 1, target.Length - 1);
            var fraction = Math.Clamp(t - index, 0.0, 1.0);
            return target[index] + (target[next] - target[index]) * fraction;
        }

        var cropFraction = (double)cropWidth / info.Width;
        // Thresholds are relative to the window's share of the frame. At 1920 wide with a 606
        // crop, the camera starts above 0.057 and stops below 0.0063.
        var startThreshold = 0.18 * cropFraction;
        var stopThreshold = 0.02 * cropFraction;
        var frames = (int)Math.Ceiling(info.Duration.TotalSeconds * VideoRenderer.Fps);

        var moves = new List<(TimeSpan At, int X)>();
        var position = TargetAt(0);
        var moving = false;
        var lastX = -1;
        for (var frame = 0; frame <= frames; frame++)
        {
            var time = (double)frame / VideoRenderer.Fps;
            var delta = TargetAt(time) - position;
            if (!moving && Math.Abs(delta) > startThreshold) moving = true;
            if (moving)
            {
                // Each output frame closes 12% of the remaining gap, which eases the camera in and
                // out.
                position += delta * 0.12;
                if (Math.Abs(delta) < stopThreshold) moving = false;
            }

            // X is the tracked centre in source pixels, not the window's left edge.
            var x = (int)Math.Round(position * info.Width);
            x = Math.Clamp(x, 0, info.Width);
            if (x != lastX)
            {
                moves.Add((TimeSpan.FromSeconds(time), x));
                lastX = x;
            }
        }
        return moves;
    }
}
