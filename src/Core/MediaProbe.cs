using System.Globalization;
using System.Text.Json;

namespace BeeldKist.Core;

public static class MediaProbe
{
    /// <summary>Size, duration and streams of a media file, read with ffprobe.</summary>
    public static async Task<MediaInfo> ProbeAsync(string path, CancellationToken ct = default)
    {
        var json = await Tools.RunBinaryAsync(Tools.Ffprobe,
            ["-v", "error", "-print_format", "json", "-show_format", "-show_streams", path], ct);
        using var doc = JsonDocument.Parse(json);
        int width = 0, height = 0;
        bool video = false, audio = false;
        foreach (var stream in doc.RootElement.GetProperty("streams").EnumerateArray())
        {
            var type = stream.GetProperty("codec_type").GetString();
            // A cover picture in an audio file is a video stream too, but not a video.
            bool picture = stream.TryGetProperty("disposition", out var d)
                           && d.TryGetProperty("attached_pic", out var p) && p.GetInt32() == 1;
            // Only the first real video stream sets the size and marks the file as video; later
            // video streams are ignored.
            if (type == "video" && !picture && !video)
            {
                video = true;
                width = stream.GetProperty("width").GetInt32();
                height = stream.GetProperty("height").GetInt32();
            }
            else if (type == "audio") audio = true;
        }
        // ffprobe gives the duration as a string of seconds, read with the invariant culture so
        // the decimal point parses in a Dutch locale; with no duration the length is zero.
        var duration = doc.RootElement.GetProperty("format").TryGetProperty("duration", out var dur)
            ? TimeSpan.FromSeconds(double.Parse(dur.GetString()!, CultureInfo.InvariantCulture))
            : TimeSpan.Zero;
        return new MediaInfo(width, height, duration, video, audio);
    }
}
