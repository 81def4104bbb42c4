using Whisper.net;
using Whisper.net.LibraryLoader;

namespace BeeldKist.Core;

/// <summary>Dutch speech recognition with a whisper.cpp model (Whisper.net), a time per word.</summary>
public static class SpeechRecognizer
{
    /// <summary>The words in 16 kHz mono samples (<see cref="AudioExtractor"/>), and the runtime that ran.</summary>
    public static async Task<(List<Word> Words, string Runtime)> TranscribeAsync(
        float[] samples, Action<double>? onProgress, CancellationToken ct)
    {
        var model = ModelFinder.Find() ?? throw new FileNotFoundException(
            "Er is nog geen spraakmodel. Download het op het overzicht (onder \"Nog klaarzetten\").");
        using var factory = WhisperFactory.FromPath(model);
        // One segment per word, so every word gets its own start and end.
        await using var processor = factory.CreateBuilder()
            .WithLanguage("nl")
            .WithTokenTimestamps()
            .SplitOnWord()
            .WithMaxSegmentLength(1)
            .WithProgressHandler(p => onProgress?.Invoke(p / 100.0))
            .Build();
        var words = new List<Word>();
        await foreach (var segment in processor.ProcessAsync(samples, ct))
        {
            var text = segment.Text.Trim();
            if (text.Length == 0) continue;
            // Punctuation on its own belongs to the word before it.
            if (!text.Any(char.IsLetterOrDigit) && words.Count > 0) { words[^1].Text += text; continue; }
            words.Add(new Word { Start = segment.Start, End = segment.End, Text = text });
        }
        onProgress?.Invoke(1);
        return (words, RuntimeOptions.LoadedLibrary?.ToString() ?? "?");
    }
}
