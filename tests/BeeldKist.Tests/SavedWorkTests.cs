/*
 * Checks that own templates, saved projects and settings come back intact from their files, and
 * that damaged or missing files give fallbacks instead of errors. Template tests save, import,
 * find and delete files beside the built-ins and check that the built-ins keep their names and
 * their place at the head of the list. Project tests save a fully filled project, load it by Id
 * and compare fields and the changed flag. The project store's order and its damage handling are
 * also checked. All tests share the data folder set through BEELDKIST_DATA, so each one deletes
 * the files it made.
 */
using BeeldKist.Core;

namespace BeeldKist.Tests;

/// <summary>Own templates, the project store and the settings (the Sjablonen tab, the start screen, the window's choices).</summary>
public class SavedWorkTests
{
    [Fact]
    public void Own_templates_are_saved_found_and_deleted()
    {
        var own = Templates.BuiltIn[0].Clone();
        own.Name = "Mijn eigen stijl";
        own.HighlightColor = "#123456";
        Templates.Save(own);
        var all = Templates.All();
        // All() starts with the built-ins in their own order, ahead of any saved templates.
        Assert.Equal(Templates.BuiltIn.Select(t => t.Name), all.Take(Templates.BuiltIn.Count).Select(t => t.Name));
        Assert.Equal("#123456", Templates.Find("Mijn eigen stijl").HighlightColor);
        // A template found through its saved file reports IsBuiltIn as false.
        Assert.False(Templates.Find("Mijn eigen stijl").IsBuiltIn);

        // A file with a built-in's name does not replace the built-in.
        var impostor = Templates.BuiltIn[1].Clone();
        impostor.HighlightColor = "#ABCDEF";
        Templates.Save(impostor);
        // The impostor file has the built-in's name but another colour, and Find still returns the
        // built-in's colour, so a built-in wins a name lookup.
        Assert.Equal(Templates.BuiltIn[1].HighlightColor, Templates.Find(Templates.BuiltIn[1].Name).HighlightColor);

        // Deleting a built-in removes only the file; the built-in stays.
        Templates.Delete(impostor);
        Templates.Delete(own);
        // Once the file is gone, Find with that unknown name gives back the first built-in rather
        // than null.
        Assert.Equal(Templates.BuiltIn[0].Name, Templates.Find("Mijn eigen stijl").Name);
        Assert.Contains(Templates.All(), t => t.Name == Templates.BuiltIn[1].Name);
    }

    [Fact]
    public void The_template_search_looks_in_name_description_and_category()
    {
        var style = new VideoStyle { Name = "Vers van de dag", Description = "Rustig en warm", Category = "Bijbelvers" };
        // An empty query matches every style.
        Assert.True(style.Matches(""));
        // The query " van DE " matches "Vers van de dag" because the match ignores case; the
        // spaces need no trimming here, since they also stand in the name.
        Assert.True(style.Matches(" van DE "));
        Assert.True(style.Matches("warm"));
        Assert.True(style.Matches("bijbel"));
        Assert.False(style.Matches("kerst"));
    }

    [Fact]
    public void An_import_of_a_taken_name_gets_a_number()
    {
        var file = Path.Combine(TestSupport.NewFolder(), "gedeeld.json");
        Templates.Export(Templates.BuiltIn[2], file);
        var imported = Templates.Import(file);
        // The exported built-in comes back under a taken name, so the import adds " (2)" to it and
        // stores it as an own template.
        Assert.Equal(Templates.BuiltIn[2].Name + " (2)", imported.Name);
        Assert.Contains(Templates.All(), t => t.Name == imported.Name && !t.IsBuiltIn);
        Templates.Delete(imported);

        File.WriteAllText(file, "{ dit is geen sjabloon");
        // Text that is not valid template JSON gives an InvalidDataException with this fixed Dutch
        // message.
        Assert.Equal("Dit is geen sjabloon van BeeldKist.", Assert.Throws<InvalidDataException>(() => Templates.Import(file)).Message);
    }

    [Fact]
    public void A_saved_project_loads_back_unchanged()
    {
        var words = new List<Word> { new() { Start = TimeSpan.FromSeconds(0.5), End = TimeSpan.FromSeconds(1), Text = "Genade", Emphasis = true }, new() { Start = TimeSpan.FromSeconds(1.2), End = TimeSpan.FromSeconds(1.5), Text = "eh", Removed = true } };
        var project = new VideoProject
        {
            Input = "preek.mp4", Info = new MediaInfo(1920, 1080, TimeSpan.FromSeconds(3), true, true), Words = words,
            Silences = [new() { Pause = new(TimeSpan.FromSeconds(1.5), TimeSpan.FromSeconds(2.5)), Cut = new(TimeSpan.FromSeconds(1.7), TimeSpan.FromSeconds(2.3)) }],
            Track = new CropTrack { Moves = [(TimeSpan.Zero, 960), (TimeSpan.FromSeconds(1), 1000)], FramesChecked = 15, FramesWithFace = 12 },
            Style = Templates.BuiltIn[0].Clone(), Name = "Preek", Kind = ProjectKind.LangeVideo, Title = "Genade",
            Verses = [new() { WordIndex = 0, Book = 43, Chapter = 3, Verse = 16, LastVerse = 16, Text = "Want zo lief", Translation = "HSV" }],
            Inserts = [new() { File = "zon.jpg", Range = new(TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(1)) }],
            Clips = [new() { Title = "Hoop", Range = new(TimeSpan.Zero, TimeSpan.FromSeconds(2)), Why = "sterk" }],
            Chapters = [new(TimeSpan.Zero, "Begin")],
            Publish = new PublishTexts { Title = "Genade", Description = "Over genade", Hashtags = "#genade" },
        };
        // Each Rendered value is set to its current counterpart, which marks the project as
        // already rendered as it stands; that is why the loaded copy below reports IsChanged as
        // false.
        project.RenderedPlan = project.Plan;
        project.RenderedStyle = project.Style.Clone();
        project.RenderedTitle = project.Title;
        project.RenderedVerses = project.VersesKey;
        project.RenderedContent = project.ContentKey;
        ProjectStore.Save(project);

        var loaded = ProjectStore.Load(project.Id)!;
        Assert.False(loaded.IsChanged);
        Assert.Equal(ProjectKind.LangeVideo, loaded.Kind);
        Assert.Equal(project.Words.Select(w => (w.Start, w.End, w.Text, w.Removed, w.Emphasis)), loaded.Words.Select(w => (w.Start, w.End, w.Text, w.Removed, w.Emphasis)));
        Assert.Equal(project.Silences[0].Cut, loaded.Silences[0].Cut);
        // The last move is at 1 s with centre 1000, and at 2 s that value still holds.
        Assert.Equal(1000, loaded.Track!.CenterAt(TimeSpan.FromSeconds(2)));
        // Book 43, chapter 3, verse 16 gives the reference "Johannes 3:16".
        Assert.Equal("Johannes 3:16", loaded.Verses[0].Reference);
        Assert.Equal(("zon.jpg", "Hoop", "Begin", "#genade"), (loaded.Inserts[0].File, loaded.Clips[0].Title, loaded.Chapters[0].Title, loaded.Publish.Hashtags));
        // The file is named after the Id in "N" format plus ".beeldkist", and it stores the kind
        // by its name rather than as a number.
        Assert.Contains("\"LangeVideo\"", File.ReadAllText(Path.Combine(ProjectStore.Folder, project.Id.ToString("N") + ".beeldkist")));

        loaded.Words[0].Removed = true;
        Assert.True(loaded.IsChanged);
    }

    [Fact]
    public void The_store_lists_newest_first_skips_damage_and_deletes()
    {
        var older = VideoProject.NewVerse(new VideoStyle());
        var newer = VideoProject.NewVerse(new VideoStyle());
        ProjectStore.Save(older);
        // Backdating the older file by five minutes gives the two files distinct write times, so
        // the newest-first order can be checked.
        File.SetLastWriteTime(Path.Combine(ProjectStore.Folder, older.Id.ToString("N") + ".beeldkist"), DateTime.Now.AddMinutes(-5));
        ProjectStore.Save(newer);
        File.WriteAllText(Path.Combine(ProjectStore.Folder, "kapot.beeldkist"), "{ kapot");

        var ids = ProjectStore.All().Select(p => p.Id).ToList();
        Assert.True(ids.IndexOf(newer.Id) < ids.IndexOf(older.Id));
        // The damaged "kapot" file is skipped, and the valid projects are still listed.
        Assert.True(ids.IndexOf(older.Id) >= 0);

        ProjectStore.Delete(newer);
        // Load gives null for a deleted project instead of throwing.
        Assert.Null(ProjectStore.Load(newer.Id));
        Assert.DoesNotContain(newer.Id, ProjectStore.All().Select(p => p.Id));
        File.Delete(Path.Combine(ProjectStore.Folder, "kapot.beeldkist"));
    }

    [Fact]
    public void Settings_are_kept_and_damage_gives_the_defaults()
    {
        var file = Path.Combine(Paths.DataFolder, "instellingen.json");
        try
        {
            var settings = new Settings { DarkTheme = true, Template = "Vers van de dag", InboxEnabled = false, ChannelName = "Kerk" };
            settings.Save();
            var loaded = Settings.Load();
            Assert.Equal((true, "Vers van de dag", false, "Kerk"), (loaded.DarkTheme, loaded.Template, loaded.InboxEnabled, loaded.ChannelName));

            File.WriteAllText(file, "{ kapot");
            // A damaged settings file gives the defaults: a light theme, the inbox on and
            // "Voorbeeldkanaal" as the channel name.
            Assert.Equal((false, true, "Voorbeeldkanaal"), (Settings.Load().DarkTheme, Settings.Load().InboxEnabled, Settings.Load().ChannelName));
            File.Delete(file);
            // With no file at all, no template is chosen.
            Assert.Null(Settings.Load().Template);
        }
        finally { File.Delete(file); }
    }
}
