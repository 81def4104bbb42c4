/*
 * Renders text as speech with the first installed Windows voice whose language tag starts with
 * "nl", then writes the whole synthesized stream to a file in one write.
 */
using System.IO;
using Windows.Media.SpeechSynthesis;

namespace BeeldKist.Core;

public static class Voice
{
    /// <summary>
    /// Expression-bodied, so every access searches the installed voices again.
    /// </summary>
    static VoiceInformation Dutch => SpeechSynthesizer.AllVoices
        .FirstOrDefault(v => v.Language.StartsWith("nl", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Null when no Dutch voice is installed, so callers can check before speaking.
    /// </summary>
    public static string DutchVoiceName => Dutch?.DisplayName;

    public static async Task SpeakToFileAsync(string text, string wavFile, CancellationToken ct = default)
    {
        var voice = Dutch ?? throw new InvalidOperationException(
            "Er is geen Nederlandse voorleesstem in Windows. " +
            "Voeg die toe via Instellingen > Tijd en taal > Spraak, of spreek de tekst zelf in.");
        using var synth = new SpeechSynthesizer { Voice = voice };
        synth.Options.SpeakingRate = 0.92;                              // a little slower than the default
        synth.Options.AppendedSilence = SpeechAppendedSilence.Default;
        using var stream = await synth.SynthesizeTextToStreamAsync(text).AsTask(ct);
        using var reader = new Windows.Storage.Streams.DataReader(stream.GetInputStreamAt(0));
        // Loads the full stream length so that ReadBytes can fill the whole buffer.
        await reader.LoadAsync((uint)stream.Size).AsTask(ct);
        var bytes = new byte[stream.Size];
        reader.ReadBytes(bytes);
        await File.WriteAllBytesAsync(wavFile, bytes, ct);
    }
}
