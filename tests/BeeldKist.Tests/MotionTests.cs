/*
 * Checks template ("motion") videos. A filled template renders at the chosen format and at the
 * extra formats, and its length matches Pipeline.MotionSeconds. That length grows with pace and
 * media count, with pace clamped. A repeating template places its closing text on the last slot,
 * and previews are rendered once and then reused. Each render test builds a project with
 * VideoProject.NewMotion, may fill slots, and calls Pipeline.RenderMotionAsync, which sets
 * OutputVideo, RenderedLength and ExtraOutputs.
 */
using BeeldKist.Core;

namespace BeeldKist.Tests;

/// <summary>Template videos (--sjabloonvideo, --voorbeelden, the Vakjes and Sjablonen tabs).</summary>
public class MotionTests
{
    /// <summary>
    /// OutputVideo is only set after a render.
    /// </summary>
    static async Task<double> Seconds(VideoProject p) => await TestSupport.Seconds(p.OutputVideo!);

    [Fact]
    public async Task Photos_and_a_clip_move_to_the_beat_for_the_template_length()
    {
        var template = MotionTemplates.Find("Rustige diashow");
        var project = VideoProject.NewMotion(template);
        project.Style.Format = OutputFormat.Vierkant;
        // As --sjabloonvideo fills it: the given media into the slots, then the template again.
        string[] media =
        [
            await TestSupport.Ffmpeg("foto1.jpg", "-f", "lavfi", "-i", "testsrc2=s=640x480:d=1", "-frames:v", "1"),
            await TestSupport.Ffmpeg("foto2.png", "-f", "lavfi", "-i", "color=c=green:s=480x640:d=1", "-frames:v", "1"),
            await TestSupport.Ffmpeg("clip.mp4", "-f", "lavfi", "-i", "testsrc=s=320x240:r=25:d=2", "-pix_fmt", "yuv420p"),
        ];
        // Media go into the slots in order, so slot m shows media[m].
        for (int m = 0; m < media.Length; m++) project.Motion!.Media[m] = media[m];
        project.UseMotionTemplate(MotionTemplates.Find(project.Motion!.Template));
        // A pace of 0.5 gives a shorter video than the template's normal pace.
        project.Motion.Pace = 0.5;
        // Each extra format is rendered next to the main one and listed in ExtraOutputs.
        project.Style.AlsoFormats = [OutputFormat.Staand];
        await Pipeline.RenderMotionAsync(project);

        var info = await MediaProbe.ProbeAsync(project.OutputVideo!);
        Assert.Equal((1080, 1080), (info.Width, info.Height));
        var upright = await MediaProbe.ProbeAsync(Assert.Single(project.ExtraOutputs));
        Assert.Equal((1080, 1920), (upright.Width, upright.Height));
        // Three media at pace 0.5 set the expected length, with a tolerance of 0.2 s.
        var expected = Pipeline.MotionSeconds(template, project.Style, 3, 0.5);
        Assert.InRange(info.Duration.TotalSeconds, expected - 0.2, expected + 0.2);
        Assert.Equal(info.Duration, project.RenderedLength);
        // A render records the project's state. Changing a slot text afterwards marks it changed.
        Assert.False(project.IsChanged);
        project.Motion.Texts[1] = "Dank";
        Assert.True(project.IsChanged);
    }

    [Fact]
    public async Task An_untouched_template_renders_from_its_stock_backgrounds()
    {
        var template = MotionTemplates.Find("Dagtekst");
        var project = VideoProject.NewMotion(template);
        project.Style.Format = OutputFormat.Vierkant;
        await Pipeline.RenderMotionAsync(project);

        // The outro is part of the length, as MotionSeconds counts it.
        var expected = Pipeline.MotionSeconds(template, project.Style, template.Slots.Count);
        Assert.InRange(await Seconds(project), expected - 0.2, expected + 0.2);
        Assert.InRange(project.Length.TotalSeconds, expected - 0.2, expected + 0.2);
    }

    [Fact]
    public void Pace_and_media_count_set_the_length()
    {
        var template = MotionTemplates.Find("Dagtekst");
        double normal = Pipeline.MotionSeconds(template, template.Look, 3);
        // A higher pace value lengthens the video and a lower one shortens it.
        Assert.True(Pipeline.MotionSeconds(template, template.Look, 3, 2) > normal);
        Assert.True(Pipeline.MotionSeconds(template, template.Look, 3, 0.5) < normal);
        // The pace is clamped as MotionFill.Apply clamps it.
        Assert.Equal(Pipeline.MotionSeconds(template, template.Look, 3, 2), Pipeline.MotionSeconds(template, template.Look, 3, 5));
        // More media mean more slots and a longer video.
        Assert.True(Pipeline.MotionSeconds(template, template.Look, 6) > normal);
    }

    [Fact]
    public void A_repeating_template_shows_its_closing_text_once_on_the_last_image()
        => Assert.Equal(["Ja!", "", "", "", "", "Wat God verbonden heeft"],
            MotionTemplates.Find("Bruiloft").SlotsFor(6).Select(s => s.Text));

    [Fact]
    public async Task A_preview_is_made_once_and_reused()
    {
        var template = MotionTemplates.Find("Rustige diashow");
        var (video, thumb) = await Pipeline.MotionPreviewAsync(template, OutputFormat.Vierkant);
        var info = await MediaProbe.ProbeAsync(video);
        // Previews are small: 324x324 for the square format.
        Assert.Equal((324, 324), (info.Width, info.Height));
        Assert.True(new FileInfo(thumb).Length > 0);

        var made = File.GetLastWriteTimeUtc(video);
        // The second call returns the same paths without rewriting the video.
        Assert.Equal((video, thumb), await Pipeline.MotionPreviewAsync(template, OutputFormat.Vierkant));
        Assert.Equal(made, File.GetLastWriteTimeUtc(video));
    }
}
