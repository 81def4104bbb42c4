/*
 * Checks that stock clips render at the output size and are reused from their cache folder, and
 * that SubtitleWriter builds its output correctly. For SubtitleWriter it covers ASS dialogue lines
 * that omit removed words and sit on the cut plan's output clock, title and verse cards switched
 * by VideoStyle, SRT timing, and the ASS colour, time and escape helpers. W builds a timed word,
 * and Dialogues and StartOf read the ASS event lines back.
 */
using BeeldKist.Core;

namespace BeeldKist.Tests;

/// <summary>Captions (SubtitleWriter) and the stock clips (--filmpjes).</summary>
public class CaptionTests
{
    static Word W(double start, double end, string text, bool removed = false)
        => new() { Start = TimeSpan.FromSeconds(start), End = TimeSpan.FromSeconds(end), Text = text, Removed = removed };

    [Fact]
    public async Task Stock_clips_of_each_kind_render_once_in_the_format()
    {
        foreach (var kind in Enum.GetValues<StockKind>())
        {
            // The shortest clip of each kind keeps render time down.
            var clip = StockClips.All.Where(c => c.Kind == kind).MinBy(c => c.Length)!;
            var file = await StockClips.FileForAsync(clip, OutputFormat.Vierkant, StockClips.Identity);
            var info = await MediaProbe.ProbeAsync(file);
            Assert.Equal((1080, 1080), (info.Width, info.Height));
            Assert.InRange(info.Duration.TotalSeconds, clip.Length - 0.1, clip.Length + 0.1);
            Assert.StartsWith(StockClips.FolderFor(OutputFormat.Vierkant), file);

            // The second call finds the file with its key and renders nothing.
            var made = File.GetLastWriteTimeUtc(file);
            Assert.Equal(file, await StockClips.FileForAsync(clip, OutputFormat.Vierkant, StockClips.Identity));
            Assert.Equal(made, File.GetLastWriteTimeUtc(file));
        }
    }

    /// <summary>
    /// Only "Dialogue:" lines are caption events. The header and style lines are skipped.
    /// </summary>
    static List<string> Dialogues(string ass) => ass.Split('\n').Where(l => l.StartsWith("Dialogue:")).ToList();

    /// <summary>
    /// The second comma-separated field of a Dialogue line is its start time, in h:mm:ss.cc form.
    /// </summary>
    static TimeSpan StartOf(string dialogue) => TimeSpan.Parse(dialogue.Split(',')[1], System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public void Captions_leave_removed_words_out_and_follow_the_cuts()
    {
        var words = new List<Word> { W(0.5, 0.9, "Genade"), W(1.0, 1.3, "eh", removed: true), W(4.0, 4.5, "alleen.") };
        // A pause from 1.5 s to 3.5 s is cut, and the removed filler with it.
        var silences = new List<Silence> { new() { Pause = new(TimeSpan.FromSeconds(1.5), TimeSpan.FromSeconds(3.5)), Cut = new(TimeSpan.FromSeconds(1.5), TimeSpan.FromSeconds(3.5)) } };
        var plan = CutPlanner.Build(words, silences, TimeSpan.FromSeconds(6));
        var style = new VideoStyle { TitleCard = false, ShowVerses = false };
        var events = Dialogues(SubtitleWriter.ToAss(words, plan, style, null, [], false));

        Assert.DoesNotContain(events, e => e.Contains("eh"));
        var later = events.First(e => e.Contains("alleen."));
        // Caption times pass through the plan, so the 2 s cut pulls "alleen." at 4.0 s earlier in
        // the output, which is what the second check bounds.
        Assert.Equal(plan.ToOutputClamped(TimeSpan.FromSeconds(4.0)), StartOf(later));
        Assert.True(StartOf(later) < TimeSpan.FromSeconds(2.5));
    }

    [Fact]
    public void Title_and_verse_cards_follow_their_switches()
    {
        var words = new List<Word> { W(0, 0.5, "Johannes"), W(0.5, 1, "3:16"), W(1, 1.5, "zegt") };
        var plan = CutPlanner.Build(words, [], TimeSpan.FromSeconds(2));
        var verse = new VerseMention { WordIndex = 0, Book = 43, Chapter = 3, Verse = 16, LastVerse = 16, Text = "Want alzo lief heeft God de wereld" };
        string Ass(bool title, bool verses)
            => SubtitleWriter.ToAss(words, plan, new VideoStyle { TitleCard = title, ShowVerses = verses }, "Gods liefde", [verse], false);

        Assert.DoesNotContain("Gods liefde", Ass(false, false));
        Assert.DoesNotContain("alzo lief", Ass(false, false));
        Assert.Contains("Gods liefde", Ass(true, false));
        Assert.Contains("alzo lief", Ass(false, true));
        Assert.Contains("Johannes 3:16", Ass(false, true));
    }

    [Fact]
    public void The_srt_is_on_the_clock_of_the_finished_video()
    {
        var words = new List<Word> { W(2, 3, "Amen.") };
        var plan = CutPlanner.Build(words, [], TimeSpan.FromSeconds(4));
        var srt = SubtitleWriter.ToSrt(words, plan, new VideoStyle(), 2, TimeSpan.FromSeconds(1));
        // SRT times use a comma before the milliseconds.
        Assert.Contains("00:00:02,000 --> 00:00:02,500", srt);
    }

    [Fact]
    public void Colours_and_escapes()
    {
        // ASS colours are &HAABBGGRR&, with alpha first and the RGB bytes reversed: #112233 with
        // alpha 40 gives 40 33 22 11.
        Assert.Equal("&H40332211&", SubtitleWriter.AssColor("#112233", "40"));
        // 62.5 s gives one minute, two seconds and 50 hundredths.
        Assert.Equal("0:01:02.50", SubtitleWriter.AssTime(TimeSpan.FromSeconds(62.5)));
        // A brace would open an ASS override tag, and a raw newline would break the line format.
        // The newline becomes ASS's "\N" line break.
        var escaped = SubtitleWriter.Escape("a{\\b}\nc");
        Assert.DoesNotContain("{\\b}", escaped);
        Assert.DoesNotContain("\n", escaped);
        Assert.Contains("\\N", escaped);
    }
}
