/*
 * Describes the two model files the app needs, reports which ones are absent, and fetches one over
 * HTTP. DownloadAsync streams into a .part file beside the target in Folder and resumes from that
 * file's current length with a Range request. It reports a 0–1 fraction to progress and renames
 * the file to its final name only once the stream ends, so a failure or cancellation leaves the
 * .part file for the next attempt.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace BeeldKist.Core;

/// <summary>
/// De modellen die BeeldKist nodig heeft — eenmalig, op aanvraag.
/// </summary>
public static class ModelDownloader
{
    public static readonly ModelInfo Speech = new(
        "ggml-large-v3-q5_0.bin", "Spraakherkenning (Whisper Large v3)", "nodig voor ondertitels", 1_081_140_203,
        "https://huggingface.co/ggerganov/whisper.cpp/resolve/main/ggml-large-v3-q5_0.bin");

    public static readonly ModelInfo Language = new(
        "google_gemma-3-4b-it-Q4_K_M.gguf", "Taalmodel (Gemma 3 4B)", "voor clips, hoofdstukken, titels en hashtags", 2_489_758_112,
        "https://huggingface.co/bartowski/google_gemma-3-4b-it-GGUF/resolve/main/google_gemma-3-4b-it-Q4_K_M.gguf");

    public static string Folder => Path.Combine(Paths.DataFolder, "Modellen");

    /// <summary>
    /// A model counts as missing only when its finder returns null, so those finders decide, not
    /// the contents of Folder. The list keeps Speech before Language.
    /// </summary>
    public static List<ModelInfo> Missing()
    {
        var missing = new List<ModelInfo>();
        if (ModelFinder.Find() is null) missing.Add(Speech);
        if (Assistant.FindModel() is null) missing.Add(Language);
        return missing;
    }

    /// <summary>Downloadt het bestand naar een .part-bestand en verplaatst het pas als het volledig is.
    /// Een .part van een eerdere poging gaat verder waar hij gebleven was.</summary>
    public static async Task DownloadAsync(ModelInfo model, IProgress<double> progress, CancellationToken ct)
    {
        Directory.CreateDirectory(Folder);
        var target = Path.Combine(Folder, model.FileName);
        var temp = target + ".part";

        using var http = new HttpClient { Timeout = TimeSpan.FromHours(4) };
        long have = File.Exists(temp) ? new FileInfo(temp).Length : 0;
        using var request = new HttpRequestMessage(HttpMethod.Get, model.Url);
        if (have > 0) request.Headers.Range = new RangeHeaderValue(have, null);
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();
        // A server that ignores the range sends the whole file again.
        if (response.StatusCode != HttpStatusCode.PartialContent) have = 0;
        // Content-Length covers only the bytes still to come, so have is added back; without that
        // header the total falls back to model.Bytes. Example: 400,000,000 bytes on disk and a 206
        // with length 681,140,203 give 1,081,140,203.
        var total = have + (response.Content.Headers.ContentLength ?? model.Bytes - have);

        await using var source = await response.Content.ReadAsStreamAsync(ct);
        await using var output = new FileStream(temp, have > 0 ? FileMode.Append : FileMode.Create);
        var buffer = new byte[1 << 16];
        long read = have;
        while (true)
        {
            var n = await source.ReadAsync(buffer, ct);
            if (n == 0) break;
            await output.WriteAsync(buffer.AsMemory(0, n), ct);
            read += n;
            progress?.Report(total > 0 ? (double)read / total : 0);
        }
        await output.FlushAsync(ct);
        // The file handle must be released before the rename, because the await using disposal
        // would run only after File.Move.
        output.Close();
        File.Move(temp, target, overwrite: true);
    }
}
