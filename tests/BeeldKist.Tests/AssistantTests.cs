/*
 * Exercises the assistant's chapter, clip and text suggestions, and the model downloader. The
 * suggestion tests use a tiny local model that replies with one fixed string. Sermon supplies a
 * transcript with a known layout, so the times the assistant derives from that reply can be
 * checked. The chapter, clip and text tests each write the model with ModelThatSays before calling
 * Assistant. The no-model test deletes that same file under ModelDownloader.Folder. The download
 * test runs an HttpListener on a random local port that answers three requests in order: a whole
 * file, a broken first try, and the resumed rest.
 */
using System.Net;
using BeeldKist.Core;

namespace BeeldKist.Tests;

/// <summary>The assistant (--ai, the Plaatsen and Clips tabs) and the model downloads (the start screen).</summary>
public class AssistantTests
{
    static string LanguageModel => Path.Combine(ModelDownloader.Folder, "proefmodel.gguf");

    /// <summary>A tiny language model that answers this, whatever it is asked.</summary>
    static void ModelThatSays(string reply)
    {
        // The model folder may not exist yet on a fresh machine, and the model script writes into
        // it.
        Directory.CreateDirectory(ModelDownloader.Folder);
        TestSupport.TinyModel("gen_gguf.py", LanguageModel, "fixed", reply, "gemma3");
    }

    /// <summary>36 sentences of six seconds: 3.6 minutes of speech.</summary>
    static List<Word> Sermon()
    {
        var words = new List<Word>();
        for (int s = 0; s < 36; s++)
            for (int w = 0; w < 5; w++)
            {
                // Each sentence starts on a six-second grid, and its five words are 0.96 s apart
                // and 0.9 s long. For example, s = 2, w = 4 gives 15.84 s to 16.74 s. Only the
                // fifth word ends in a full stop, which marks where a sentence ends.
                double at = s * 6 + w * 0.96;
                words.Add(new Word { Start = TimeSpan.FromSeconds(at), End = TimeSpan.FromSeconds(at + 0.9), Text = w == 4 ? $"zin{s}." : "woord" });
            }
        return words;
    }

    [Fact]
    public async Task Chapters_take_the_model_titles_and_number_the_rest()
    {
        ModelThatSays("1 | Genade voor iedereen");
        var words = Sermon();
        // 216 s is the end of the 36 six-second sentences.
        var chapters = await Assistant.FindChaptersAsync(words, CutPlanner.Build(words, [], TimeSpan.FromSeconds(216)));

        // The reply titles only chapter 1, so the other two chapters fall back to "Deel" and their
        // number.
        Assert.Equal(["Genade voor iedereen", "Deel 2", "Deel 3"], chapters.Select(c => c.Title));
        Assert.Equal(TimeSpan.Zero, chapters[0].Start);
        Assert.True(chapters[1].Start > TimeSpan.FromSeconds(50) && chapters[2].Start < TimeSpan.FromSeconds(170));
        Assert.Contains("Genade voor iedereen", Assistant.LastAnswer);
    }

    [Fact]
    public async Task A_clip_is_fitted_to_sentences_and_at_least_25_seconds()
    {
        // The reply names sentences 2-3, a title and a reason, separated by bars. Two six-second
        // sentences are too short, so the clip must grow to at least 25 s.
        ModelThatSays("2-3 |Hoop in God| sterke belofte");
        var words = Sermon();
        var clip = Assert.Single(await Assistant.FindClipsAsync(words, 4));

        Assert.Equal(("Hoop in God", "sterke belofte"), (clip.Title, clip.Why));
        var sentences = Assistant.Sentences(words);
        // Reply numbers count from 1, so sentence 2 is index 1. The clip opens 0.2 s before that
        // sentence's start.
        Assert.Equal(sentences[1].Start - TimeSpan.FromSeconds(0.2), clip.Range.Start);
        Assert.InRange(clip.Range.Duration.TotalSeconds, 25, 60);
        // The end lands 0.3 s after some sentence's end, not at an arbitrary time.
        Assert.Contains(sentences, s => s.End + TimeSpan.FromSeconds(0.3) == clip.Range.End);
    }

    [Fact]
    public async Task Texts_without_hashtags_get_the_fixed_set_and_the_chapters()
    {
        // The reply holds only a title line, so no hashtags come from the model.
        ModelThatSays("TITEL: Genade voor iedereen");
        var chapters = new List<Chapter> { new(TimeSpan.Zero, "Begin"), new(TimeSpan.FromSeconds(80), "Midden"), new(TimeSpan.FromSeconds(150), "Slot") };
        var texts = await Assistant.WriteTextsAsync(Sermon(), true, chapters);

        Assert.Equal("Genade voor iedereen", texts.Title);
        Assert.Equal("#geloof #bijbel #jezus #christelijk #hoop", texts.Hashtags);
        // Chapter starts are written as m:ss, one per line: 80 s gives 1:20 and 150 s gives 2:30.
        Assert.EndsWith("0:00 Begin\n1:20 Midden\n2:30 Slot", texts.Description);
    }

    [Fact]
    public async Task Without_a_language_model_the_assistant_says_so()
    {
        // Removing the model file makes the assistant refuse, and the downloader then lists the
        // language model as still to fetch.
        File.Delete(LanguageModel);
        var e = await Assert.ThrowsAsync<FileNotFoundException>(() => Assistant.WriteTextsAsync(Sermon(), false, null));
        Assert.StartsWith("Er is nog geen taalmodel.", e.Message);
        Assert.Contains(ModelDownloader.Language, ModelDownloader.Missing());
    }

    [Fact]
    public async Task A_download_arrives_whole_and_a_broken_one_goes_on_where_it_stopped()
    {
        // A repeating 0-255 byte pattern, 300,000 bytes long, makes any data written at the wrong
        // offset fail the comparison.
        var body = Enumerable.Range(0, 300_000).Select(i => (byte)i).ToArray();
        int port = Random.Shared.Next(20000, 60000);
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var ranges = new List<string?>();
        var serving = Task.Run(async () =>
        {
            // Exactly three requests are served: the whole file, the first "kapot" try, and the
            // resume. A fourth request would hang the client.
            for (int request = 0; request < 3; request++)
            {
                var context = await listener.GetContextAsync();
                // The first try of "kapot" breaks off; a later one asks for the rest ("bytes=N-").
                var range = context.Request.Headers["Range"];
                ranges.Add(range);
                // The header has the form "bytes=N-", and the slice drops the six-character prefix
                // and the trailing dash. For example, "bytes=100000-" gives 100000.
                int from = range is null ? 0 : int.Parse(range[6..^1]);
                bool broken = request == 1;
                // 206 is Partial Content, the reply to a Range request.
                if (range is not null) context.Response.StatusCode = 206;
                context.Response.ContentLength64 = body.Length - from;
                // The broken reply promises 300,000 bytes in Content-Length but sends only
                // body.Length / 3 = 100,000.
                await context.Response.OutputStream.WriteAsync(body.AsMemory(from, broken ? body.Length / 3 : body.Length - from));
                // The client has the first third before the connection breaks.
                if (broken) { await Task.Delay(200); context.Response.Abort(); } else context.Response.Close();
            }
        });

        var whole = new ModelInfo("heel.gguf", "Heel", "proef", body.Length, $"http://127.0.0.1:{port}/heel.gguf");
        double last = 0;
        await ModelDownloader.DownloadAsync(whole, new Progress<double>(p => last = p), default);
        Assert.Equal(body, File.ReadAllBytes(Path.Combine(ModelDownloader.Folder, "heel.gguf")));
        // Progress<T> posts its callbacks asynchronously, so the last report can arrive after
        // DownloadAsync returns.
        await Task.Delay(100);
        Assert.Equal(1, last);
        File.Delete(Path.Combine(ModelDownloader.Folder, "heel.gguf"));

        var broken = new ModelInfo("kapot.gguf", "Kapot", "proef", body.Length, $"http://127.0.0.1:{port}/kapot.gguf");
        await Assert.ThrowsAnyAsync<Exception>(() => ModelDownloader.DownloadAsync(broken, new Progress<double>(), default));
        var kapot = Path.Combine(ModelDownloader.Folder, "kapot.gguf");
        // A failed download leaves no final file, only the ".part" file with what arrived.
        Assert.False(File.Exists(kapot));
        var part = new FileInfo(kapot + ".part").Length;
        Assert.True(part > 0);
        await ModelDownloader.DownloadAsync(broken, new Progress<double>(), default);
        Assert.Equal(body, File.ReadAllBytes(kapot));
        File.Delete(kapot);
        await serving;
        // Only the third request carried a Range header, starting at the byte count already in the
        // .part file.
        Assert.Equal([null, null, $"bytes={part}-"], ranges);
    }
}
