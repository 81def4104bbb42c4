/*
 * Renders verse videos the way the command line does and checks their length, frame size,
 * background and changed flag. The Verse helper parses a reference and writes it back in full
 * form. It fills in the text from the default translation, which here is the small HSV module that
 * TestSupport writes beside the program. Rendered lengths may be off by up to 0.15 s.
 */
using BeeldKist.Bible;
using BeeldKist.Core;

namespace BeeldKist.Tests;

/// <summary>Verse videos (--versvideo and the Vers tab).</summary>
public class VerseVideoTests
{
    /// <summary>As App's --versvideo makes it.</summary>
    static VideoProject Verse(string reference, VoiceMode voice, VideoStyle? style = null)
    {
        // Without a style the project uses the "Vers van de dag" template.
        var project = VideoProject.NewVerse(style ?? Templates.Find("Vers van de dag"));
        Assert.True(BookNames.TryParse(reference, out var vr, out int last, out _));
        // The reference is rebuilt from the book-name table, and "-last" is added only for a
        // range. For "Psalm 23:1", last is not above 1, so the result is "Psalm 23:1".
        project.Verse!.Reference = $"{BookNames.Names[vr.Book - 1]} {vr.Chapter}:{vr.Verse}{(last > vr.Verse ? "-" + last : "")}";
        project.Verse.Translation = BibleText.DefaultTranslation ?? "";
        project.Verse.Text = BibleText.Text(project.Verse.Translation, vr.Book, vr.Chapter, vr.Verse, last) ?? "";
        project.Verse.Voice = voice;
        return project;
    }

    [Fact]
    public async Task A_verse_video_lasts_its_reading_time_and_end_card()
    {
        var project = Verse("Psalm 23:1", VoiceMode.Geen);
        await Pipeline.RenderVerseAsync(project);

        // The expected length is the reading time plus the end card, minus the part where the two
        // overlap.
        var expected = Pipeline.ReadingTime(project.Verse!.Text) + VideoRenderer.EndCardLength - VideoRenderer.PartOverlap(project.Style);
        Assert.InRange(project.RenderedLength.TotalSeconds, expected.TotalSeconds - 0.15, expected.TotalSeconds + 0.15);
        var info = await MediaProbe.ProbeAsync(project.OutputVideo!);
        // The video is 1080 by 1920, and it has an audio track even with no voice.
        Assert.Equal((1080, 1920, true), (info.Width, info.Height, info.HasAudio));
        Assert.StartsWith(Paths.OutputFolder, project.OutputVideo);
        // Rendering leaves the project unchanged, and the edit below is enough to mark it changed.
        Assert.False(project.IsChanged);

        project.Verse.Text += " (vrij vertaald)";
        Assert.True(project.IsChanged);
    }

    [Fact]
    public async Task With_the_computer_voice_it_lasts_as_long_as_the_voice()
    {
        var style = new VideoStyle { EndCard = false };
        var project = Verse("Johannes 3:16", VoiceMode.Windows, style);
        await Pipeline.RenderVerseAsync(project);

        var spoken = Path.Combine(TestSupport.NewFolder(), "stem.wav");
        await Voice.SpeakToFileAsync(project.Verse!.Text, spoken);
        // The voice starts 0.8 s in and has a second after it.
        var expected = 0.8 + await TestSupport.Seconds(spoken) + 1;
        Assert.InRange(project.RenderedLength.TotalSeconds, expected - 0.15, expected + 0.15);
    }

    [Fact]
    public async Task An_image_background_fills_the_frame()
    {
        var style = new VideoStyle { EndCard = false, Format = OutputFormat.Vierkant };
        var project = Verse("Openbaring 22:21", VoiceMode.Geen, style);
        // A one-second blue 640x480 colour source, written as one frame, becomes the picture
        // background.
        project.Verse!.Background = await TestSupport.Ffmpeg("lucht.jpg", "-f", "lavfi", "-i", "color=c=0x2060C0:s=640x480:d=1", "-frames:v", "1");
        // A logo without an end card stands only in the corner.
        project.Style.LogoFile = project.Verse.Background;
        await Pipeline.RenderVerseAsync(project);

        // The blue of the picture, darkened by the panel, is seen in the corner (the gradient is brown).
        var pixel = Path.Combine(TestSupport.NewFolder(), "hoek.rgb");
        // The top-left 20x20 block at 2 s is cropped and scaled to one pixel, then read as raw RGB
        // bytes.
        await Tools.RunAsync(Tools.Ffmpeg, ["-y", "-v", "error", "-ss", "2", "-i", project.OutputVideo!, "-frames:v", "1",
            "-vf", "crop=20:20:0:0,scale=1:1", "-f", "rawvideo", "-pix_fmt", "rgb24", pixel], default);
        var rgb = File.ReadAllBytes(pixel);
        // Blue must beat red by more than 15, which tells the picture apart from the brown
        // gradient.
        Assert.True(rgb[2] > rgb[0] + 15, $"{rgb[0]},{rgb[1]},{rgb[2]}");
        Assert.Equal((1080, 1080), ((await MediaProbe.ProbeAsync(project.OutputVideo!)).Width, (await MediaProbe.ProbeAsync(project.OutputVideo!)).Height));
    }

    [Fact]
    public void Reading_time_grows_with_the_text_within_bounds()
    {
        // A single word stays at the minimum of 5 s.
        Assert.Equal(TimeSpan.FromSeconds(5), Pipeline.ReadingTime("Amen."));
        var verse = string.Join(' ', Enumerable.Repeat("woord", 40));
        // Forty words take 2 + 40 / 2.5 = 18 s.
        Assert.Equal(TimeSpan.FromSeconds(2 + 40 / 2.5), Pipeline.ReadingTime(verse));
        // Four hundred words would take 2 + 160 = 162 s, but the time is capped at 60 s.
        Assert.Equal(TimeSpan.FromSeconds(60), Pipeline.ReadingTime(string.Join(' ', Enumerable.Repeat("woord", 400))));
    }
}
