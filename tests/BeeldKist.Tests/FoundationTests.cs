/*
 * Checks the external-tool layer and the jobs built on it. That covers tempo estimation on a
 * generated click track, text to speech into a WAV, the built-in music pieces with their cache and
 * cancellation, MIDI rendering and refusal, ffmpeg errors and cancellation, and MediaProbe. Inputs
 * are generated on the spot with ffmpeg's lavfi sources through TestSupport.Ffmpeg.
 */
using BeeldKist.Core;

namespace BeeldKist.Tests;

/// <summary>The first command-line jobs: tempo (--maat), speech (--spreek), music (--muziektest), and the tools under them.</summary>
public class FoundationTests
{
    [Fact]
    public async Task Tempo_of_a_click_track()
    {
        // A click every half second is 120 beats a minute.
        var clicks = await TestSupport.Ffmpeg("klik.wav", "-f", "lavfi", "-i",
            "aevalsrc='0.9*sin(2*PI*1500*t)*lt(mod(t,0.5),0.03)':d=20:s=44100");
        var bpm = await BeatDetector.EstimateBpmAsync(clicks);
        Assert.NotNull(bpm);
        // Detection may be off by up to three beats a minute.
        Assert.InRange(bpm.Value, 117, 123);
    }

    [Fact]
    public async Task Speech_to_a_wav_file()
    {
        var wav = Path.Combine(TestSupport.NewFolder(), "stem.wav");
        await Voice.SpeakToFileAsync("In het begin schiep God de hemel en de aarde.", wav);
        var info = await MediaProbe.ProbeAsync(wav);
        Assert.True(info.HasAudio);
        Assert.InRange(info.Duration.TotalSeconds, 1.5, 10);
    }

    [Fact]
    public async Task A_built_in_piece_lasts_its_bars()
    {
        var piece = MusicMaker.Pieces[0];
        // A render cancelled while ffmpeg writes leaves nothing half-made to be reused.
        var path = Path.Combine(MusicMaker.Folder, piece.FileName);
        // Deleting the cached file forces a fresh render, so the cancellation below hits a render
        // in progress.
        if (File.Exists(path)) File.Delete(path);
        using (var cancel = new CancellationTokenSource())
        {
            var cancelled = MusicMaker.FileForAsync(piece, cancel.Token);
            while (!cancelled.IsCompleted && !File.Exists(path)) await Task.Delay(5);
            // Cancelling once the output file appears means ffmpeg is mid-write.
            cancel.Cancel();
            // The task may already have finished, or end with cancellation; either way the next
            // call must not reuse a partial file.
            try { await cancelled; } catch (OperationCanceledException) { }
        }
        var file = await MusicMaker.FileForAsync(piece);
        // A bar is four beats: at 120 BPM it lasts 2 s, so eight chords take 16 s.
        double bar = 4 * 60.0 / piece.Bpm, bars = piece.Progression.Length * bar;
                // The last chord rings on for half a bar, then the tail of 2.5 s and the echo.
        Assert.InRange(await TestSupport.Seconds(file), bars, bars + bar / 2 + 2.5 + 0.6);
        // A second call reuses the file.
        var before = File.GetLastWriteTimeUtc(file);
        Assert.Equal(file, await MusicMaker.FileForAsync(piece));
        Assert.Equal(before, File.GetLastWriteTimeUtc(file));
    }

    [Fact]
    public void The_music_panel_offers_the_pieces_that_can_be_made()
    {
        // The message names any piece that fails.
        Assert.All(MusicMaker.Pieces, p => Assert.True(MusicMaker.CanDo(p), p.Name));
        var piece = MusicMaker.Pieces[0];
        // A zero tempo, an empty progression and a 0 in the progression are each refused.
        Assert.False(MusicMaker.CanDo(piece with { Bpm = 0 }));
        Assert.False(MusicMaker.CanDo(piece with { Progression = [] }));
        Assert.False(MusicMaker.CanDo(piece with { Progression = [1, 0, 4] }));
    }

    [Fact]
    public async Task A_midi_file_is_played_for_its_length()
    {
        // Two quarter notes at 120 beats a minute: one second, the piano's tail of 2.5 s and the echo.
        // The key is released and struck again on the same tick.
        var midi = Path.Combine(TestSupport.NewFolder(), "melodie.mid");
        byte[] track =
        [
            0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20,
            0x00, 0x90, 60, 100, 0x83, 0x60, 0x80, 60, 0,
            0x00, 0x90, 60, 100, 0x83, 0x60, 0x80, 60, 0,
            0x00, 0xFF, 0x2F, 0x00,
        ];
        File.WriteAllBytes(midi, [
            .. "MThd"u8, 0, 0, 0, 6, 0, 0, 0, 1, 0x01, 0xE0,
            .. "MTrk"u8, 0, 0, 0, (byte)track.Length, .. track]);
        var file = await MusicMaker.FromMidiAsync(midi, Instrument.Piano);
        Assert.InRange(await TestSupport.Seconds(file), 3.5, 4.1);
    }

    [Fact]
    public async Task A_file_that_is_not_midi_is_refused()
    {
        var file = Path.Combine(TestSupport.NewFolder(), "geen.mid");
        // The file starts with "RIFF" instead of a MIDI header.
        File.WriteAllText(file, "RIFF, geen MIDI");
        var e = await Assert.ThrowsAsync<InvalidDataException>(() => MusicMaker.FromMidiAsync(file, Instrument.Piano));
        Assert.Equal("Dit is geen MIDI-bestand.", e.Message);
    }

    [Fact]
    public async Task A_failing_tool_gives_its_error_output()
    {
        var e = await Assert.ThrowsAsync<ToolException>(() =>
            Tools.RunAsync(Tools.Ffmpeg, ["-v", "error", "-i", "/bestaat/niet.mp4", "-f", "null", "-"], CancellationToken.None));
        Assert.Contains("niet.mp4", e.Details);
    }

    [Fact]
    public async Task Cancelling_a_tool_is_no_tool_error()
    {
        using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
        // "-re" makes ffmpeg read at real time, so the 30 s job is still running when the 300 ms
        // timeout fires. The cancellation must surface as OperationCanceledException, not
        // ToolException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            Tools.RunAsync(Tools.Ffmpeg, ["-v", "error", "-re", "-f", "lavfi", "-i", "anullsrc", "-t", "30", "-f", "null", "-"], cts.Token));
    }

    [Fact]
    public async Task Probe_reads_size_length_and_streams()
    {
        // A 2 s red 320x240 picture with a sine tone, cut to the shorter stream.
        var video = await TestSupport.Ffmpeg("beeld.mp4", "-f", "lavfi", "-i", "color=c=red:s=320x240:d=2",
            "-f", "lavfi", "-i", "sine=d=2", "-shortest", "-pix_fmt", "yuv420p");
        var info = await MediaProbe.ProbeAsync(video);
        Assert.Equal((320, 240, true, true), (info.Width, info.Height, info.HasVideo, info.HasAudio));
        Assert.InRange(info.Duration.TotalSeconds, 1.9, 2.2);

        var sound = await TestSupport.Ffmpeg("geluid.wav", "-f", "lavfi", "-i", "sine=d=1");
        // A WAV made from a sine source has audio only.
        Assert.False((await MediaProbe.ProbeAsync(sound)).HasVideo);
    }
}
