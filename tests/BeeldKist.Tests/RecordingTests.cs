/*
 * Builds one shared fixture for the recording tests: a tiny speech model that always transcribes
 * Said, and a 6-second recording with a pause and a moving white block. The tests run the whole
 * flow on it. Pipeline.AnalyzeAsync produces words, silences, a crop track, verses and a title,
 * and Pipeline.RenderAsync writes the video and subtitles. The tests also cover inserts, extra
 * formats, covers, the search for another program's speech model when none is installed, and clips
 * cut from a long video. One test moves the fixture's model file away and changes XDG_DATA_HOME,
 * restoring both in a finally block.
 */
using BeeldKist.Core;

namespace BeeldKist.Tests;

/// <summary>A speech model that always hears the same words, and a short recording with a face that moves.</summary>
public sealed class RecordingFixture : IAsyncLifetime
{
    /// <summary>
    /// Nine words: a filler "eh" for the filler check and "Johannes 3:16" for the verse check.
    /// </summary>
    public const string Said = "Genade is eh een geschenk. Johannes 3:16 zegt het.";
    public string Model => Path.Combine(ModelDownloader.Folder, ModelDownloader.Speech.FileName);
    public string Recording { get; private set; } = "";

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(ModelDownloader.Folder);
        TestSupport.TinyModel("gen_whisper_fixed.py", Model, Said, "5.6");
        // Tone with a pause from 2.4 s to 3.6 s; a white block (the face) moving to the right.
        Recording = await TestSupport.Ffmpeg("preek.mp4",
            "-f", "lavfi", "-i", "color=c=black:s=640x360:r=30:d=6", "-f", "lavfi", "-i", "color=c=white:s=90x120:r=30:d=6",
            "-f", "lavfi", "-i", "aevalsrc='0.5*sin(2*PI*220*t)*(lt(t,2.4)+gte(t,3.6))':d=6:s=16000",
            "-filter_complex", "[0][1]overlay=x='60+70*t':y=100[v]", "-map", "[v]", "-map", "2:a",
            "-pix_fmt", "yuv420p", "-c:v", "libx264", "-preset", "ultrafast", "-c:a", "aac");
    }

    public Task DisposeAsync() => Task.CompletedTask;
}

/// <summary>From recording to video: the analysis, the render, cuts and covers (--maak, the window's recording flow).</summary>
public class RecordingTests(RecordingFixture fixture) : IClassFixture<RecordingFixture>
{
    /// <summary>
    /// All cards are on, so the render includes title, end and verse cards.
    /// </summary>
    static VideoStyle Plain() => new() { TitleCard = true, EndCard = true, ShowVerses = true };

    [Fact]
    public async Task Analysis_hears_cuts_and_follows_the_face()
    {
        var stages = new List<Stage>();
        // SyncProgress adds each stage on the spot, so the list is complete when AnalyzeAsync
        // returns.
        var project = await Pipeline.AnalyzeAsync(fixture.Recording, Plain(), new SyncProgress(p => stages.Add(p.Stage)));

        Assert.Equal(RecordingFixture.Said.Split(' '), project.Words.Select(w => w.Text));
        Assert.All(project.Words, w => Assert.True(w.End >= w.Start && w.End <= TimeSpan.FromSeconds(6)));
        // Word start times never go backwards.
        Assert.True(project.Words.Zip(project.Words.Skip(1)).All(p => p.First.Start <= p.Second.Start));
        Assert.Equal(["eh"], project.Words.Where(w => w.Removed).Select(w => w.Text));
        // The one 1.2 s gap in the tone is the one silence found.
        var pause = Assert.Single(project.Silences);
        Assert.InRange(pause.Pause.Start.TotalSeconds, 2.3, 2.6);
        Assert.InRange(pause.Pause.End.TotalSeconds, 3.5, 3.8);
        var track = Assert.IsType<CropTrack>(project.Track);
        // The crop centre follows the block to the right.
        Assert.True(track.CenterAt(TimeSpan.FromSeconds(5)) > track.CenterAt(TimeSpan.FromSeconds(0.5)));
        Assert.Equal("Johannes 3:16", Assert.Single(project.Verses).Reference);
        Assert.Equal("preek", project.Name);
        // The title is the first sentence without the filler and the full stop.
        Assert.Equal("Genade is een geschenk", project.Title);
        // Distinct keeps first-seen order, so the stage order is checked too.
        Assert.Equal([Stage.Opname, Stage.Ondertitels, Stage.Gezicht, Stage.Knippen], stages.Distinct());
    }

    [Fact]
    public async Task A_render_has_the_planned_length_and_follows_the_edits()
    {
        var style = Plain();
        style.Speed = 1.25;
        var project = await Pipeline.AnalyzeAsync(fixture.Recording, style);
        // A clip title from the assistant may hold what a file name may not.
        project.Name = "Genade/geschenk: deel 1";
        await Pipeline.RenderAsync(project);

        Assert.Equal(Paths.OutputFolder, Path.GetDirectoryName(project.OutputVideo));
        var first = await TestSupport.Seconds(project.OutputVideo!);
        // The rendered length must match the planned total within 0.15 s.
        Assert.InRange(first, (await VideoRenderer.TotalDurationAsync(project.Style, project.Plan, default)).TotalSeconds - 0.15,
            (await VideoRenderer.TotalDurationAsync(project.Style, project.Plan, default)).TotalSeconds + 0.15);
        var info = await MediaProbe.ProbeAsync(project.OutputVideo!);
        Assert.Equal((1080, 1920), (info.Width, info.Height));
        Assert.Contains("geschenk.", File.ReadAllText(project.OutputSubtitles!));
        Assert.False(project.IsChanged);

        // Cutting two words makes the project changed, and the next render shorter and unchanged.
        foreach (var w in project.Words.Take(2)) w.Removed = true;
        Assert.True(project.IsChanged);
        // A title typed while the video is made is not in it.
        var (render, title) = (Pipeline.RenderAsync(project), project.Title);
        project.Title = "Anders";
        await render;
        // The project stays changed because its title differs from what was rendered. Restoring
        // the title makes it unchanged again.
        Assert.True(project.IsChanged);
        project.Title = title;
        Assert.False(project.IsChanged);
        // Removing two words must shorten the video by more than 0.3 s.
        Assert.True(await TestSupport.Seconds(project.OutputVideo!) < first - 0.3);
    }

    [Fact]
    public async Task Inserts_other_formats_and_covers()
    {
        var style = Plain();
        style.AlsoFormats = [OutputFormat.Liggend];
        var project = await Pipeline.AnalyzeAsync(fixture.Recording, style);
        // An emphasised word changes the crop's size (as --nadruk 0-0 does).
        project.Words[0].Emphasis = true;
        var picture = await TestSupport.Ffmpeg("zon.png", "-f", "lavfi", "-i", "color=c=orange:s=320x240:d=1", "-frames:v", "1");
        // The picture covers the span of the first four words.
        project.Inserts.Add(new Insert { File = picture, Range = new TimeRange(project.Words[0].Start, project.Words[3].End) });
        await Pipeline.RenderAsync(project);
        Assert.Equal((1080, 1920), ((await MediaProbe.ProbeAsync(project.OutputVideo!)).Width, (await MediaProbe.ProbeAsync(project.OutputVideo!)).Height));
        var landscape = await MediaProbe.ProbeAsync(Assert.Single(project.ExtraOutputs));
        Assert.Equal((1920, 1080), (landscape.Width, landscape.Height));

        // The orange picture is seen at the start of the video.
        var frame = Path.Combine(TestSupport.NewFolder(), "beeld.rgb");
        // Seeking to 0.5 s and scaling the frame to one pixel gives three bytes with the frame's
        // average colour.
        await Tools.RunAsync(Tools.Ffmpeg, ["-y", "-v", "error", "-ss", "0.5", "-i", project.OutputVideo!, "-frames:v", "1",
            "-vf", "scale=1:1", "-f", "rawvideo", "-pix_fmt", "rgb24", frame], default);
        var rgb = File.ReadAllBytes(frame);
        // Orange means high red and low blue, and the message prints the values if the check
        // fails.
        Assert.True(rgb[0] > 180 && rgb[2] < 90, $"{rgb[0]},{rgb[1]},{rgb[2]}");

        var covers = await Pipeline.MakeCoverAsync(project, TimeSpan.FromSeconds(1), "Genade");
        // Two covers come back: upright 1080x1920 first, then 1280x720. They are also stored on
        // the project.
        Assert.Equal(2, covers.Count);
        var upright = await MediaProbe.ProbeAsync(covers[0]);
        Assert.Equal((1080, 1920), (upright.Width, upright.Height));
        var youtube = await MediaProbe.ProbeAsync(covers[1]);
        Assert.Equal((1280, 720), (youtube.Width, youtube.Height));
        Assert.Equal(covers, project.Covers);
    }

    [Fact]
    public async Task Without_a_speech_model_the_analysis_says_so()
    {
        // XDG_DATA_HOME is saved so it can be restored afterwards.
        var (away, xdg) = (fixture.Model + ".weg", Environment.GetEnvironmentVariable("XDG_DATA_HOME"));
        // With the model moved away, the program has no speech model of its own.
        File.Move(fixture.Model, away);
        try
        {
            var e = await Assert.ThrowsAsync<FileNotFoundException>(() => Pipeline.AnalyzeAsync(fixture.Recording, Plain()));
            Assert.StartsWith("Er is nog geen spraakmodel.", e.Message);

            // SpraakKist's model, in its data folder (the local application data, here XDG_DATA_HOME), is used.
            var data = TestSupport.NewFolder();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            var theirs = Path.Combine(data, "SpraakKist", "Modellen", ModelDownloader.Speech.FileName);
            Directory.CreateDirectory(Path.GetDirectoryName(theirs)!);
            File.Copy(away, theirs);
            Assert.Equal(theirs, ModelFinder.Find());
        }
        finally
        {
            // Restoring in finally keeps the model and environment in place for the other tests
            // even when an assertion fails.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
            File.Move(away, fixture.Model);
        }
    }

    [Fact]
    public void A_clip_is_a_project_over_part_of_the_recording()
    {
        var parent = VideoProject.NewVerse(Plain());
        parent.Kind = ProjectKind.LangeVideo;
        parent.Name = "Preek";
        // Four words at 40 s to 43.8 s, inside the clip's 30-70 s window.
        parent.Words.AddRange(new[] { "Genade", "is", "een", "geschenk." }.Select((t, i) =>
            new Word { Text = t, Start = TimeSpan.FromSeconds(40 + i), End = TimeSpan.FromSeconds(40.8 + i) }));
        var range = new TimeRange(TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(70));
        var clip = Pipeline.MakeClip(parent, new ClipSuggestion { Title = "Genade", Range = range }, Templates.BuiltIn[0]);
        // The clip takes the range as its window, points back to the parent, and joins the two
        // names with " - ".
        Assert.Equal((ProjectKind.Clip, range, parent.Id, "Preek - Genade"), (clip.Kind, clip.Window, clip.ParentId, clip.Name));
        // The clip's cuts are its own: the long video keeps its words.
        clip.Words[1].Removed = true;
        Assert.False(parent.Words[1].Removed);
    }
}

/// <summary>Reports at once, on the caller's thread (Progress&lt;T&gt; would post to the thread pool).</summary>
sealed class SyncProgress(Action<StageProgress> report) : IProgress<StageProgress>
{
    /// <summary>
    /// The callback runs synchronously inside Report.
    /// </summary>
    public void Report(StageProgress value) => report(value);
}
