/*
 * Holds a catalogue of video styles: a fixed list defined in code plus custom styles kept as JSON
 * files in a data subfolder. All rebuilds the combined list on every call by reading the folder
 * again, so nothing is cached between calls. Find and Import both depend on that list. The style
 * Name is the key that links memory and disk: Save, Delete and Import turn it into a file name
 * through SafeFileName. Import renames an incoming style until it clashes with no listed name and
 * no existing file, then saves it. Export writes to any path the caller gives and does not touch
 * the folder.
 */
using System.IO;
using System.Text.Json;

namespace BeeldKist.Core;

/// <summary>
/// De bibliotheek met het uiterlijk van een video: ingebouwde en eigen gemaakte sjablonen.
/// </summary>
/// <remarks>
/// De ingebouwde komen uit de code en worden nooit op schijf gezet. Eigen sjablonen staan in
/// een map en kunnen worden gedeeld als een .json-bestand.
/// </remarks>
public static class Templates
{
    /// <summary>De categorieën in de bibliotheek, in de volgorde waarin ze in de lijst staan.</summary>
    public static readonly string[] Categories =
    {
        "TikTok",
        "Bijbelvers",
        "Preek en YouTube",
        "Gebed en stilte",
        "Getuigenis",
        "Bemoediging",
        "Kerkelijk jaar",
        "Jongeren",
        "Kinderen",
        "Kerk en gemeente",
        "Audiogram",
        "Instagram en Facebook",
    };

    /// <summary>De meegeleverde sjablonen.</summary>
    public static IReadOnlyList<VideoStyle> BuiltIn { get; } = new VideoStyle[]
    {
        // TikTok
        new()
        {
            // This entry is first in BuiltIn, and All lists built-ins before custom styles, so
            // Find falls back to it when no name matches. Every entry sets only the properties it
            // changes; any property left out keeps whatever VideoStyle gives it by default. Names
            // matter more than the other fields here because All, Find and Import all compare
            // styles by Name. If two entries shared a name, Find would only ever return the first
            // one.
            Name = "TikTok · Rustig",
            Category = "TikTok",
            Description = "De huisstijl: Georgia, het woord dat je zegt licht warm bruin op.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#D9A46A",
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg @mirevex",
        },
        new()
        {
            Name = "TikTok · Krachtig",
            Category = "TikTok",
            Description = "Dikke gele hoofdletters, springende woorden, voortgangsbalk.",
            Captions = CaptionLook.Krachtig,
            HighlightColor = "#FFD54A",
            Uppercase = true,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg @mirevex",
        },
        // Bijbelvers
        new()
        {
            Name = "Vers van de dag",
            Category = "Bijbelvers",
            Description = "Voor versvideo's: rustig, warm, met een eindkaart.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#D9A46A",
            PunchIn = false,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg @mirevex voor elke dag een vers",
            BuiltInMusic = "Stille tijd",
            MusicVolume = 0.30,
        },
        // Preek en YouTube
        new()
        {
            Name = "YouTube · Liggend",
            Category = "Preek en YouTube",
            Description = "Liggend, ondertitels op een donker vlak. Voor preken en bijbelstudies.",
            Format = OutputFormat.Liggend,
            Captions = CaptionLook.Klassiek,
            HighlightColor = "#FFFFFF",
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Meer op talteren.nl",
        },
        // Getuigenis
        new()
        {
            Name = "Getuigenis",
            Category = "Getuigenis",
            Description = "Persoonlijk verhaal: warm beeld, vignet, rustige ondertitels.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#E6C27A",
            Filter = ColorFilter.Warm,
            Vignette = true,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Wat heeft God in jouw leven gedaan?",
            MusicVolume = 0.20,
            BuiltInMusic = "Vrede",
        },
        // Preek en YouTube
        new()
        {
            Name = "Preekfragment",
            Category = "Preek en YouTube",
            Description = "Korte clip uit een preek: markeerstift, filmlook, voortgangsbalk.",
            Captions = CaptionLook.Markeerstift,
            HighlightColor = "#FFD54A",
            Filter = ColorFilter.Film,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Hele preek op talteren.nl",
        },
        // Gebed en stilte
        new()
        {
            Name = "Gebed",
            Category = "Gebed en stilte",
            Description = "Stil en rustig: kleine letters in het midden, zachte kleuren, muziek iets luider.",
            Captions = CaptionLook.Minimaal,
            Position = CaptionPosition.Midden,
            HighlightColor = "#F1E6D8",
            Filter = ColorFilter.Warm,
            Vignette = true,
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Amen.",
            MusicVolume = 0.40,
            BuiltInMusic = "Gebed",
        },
        // Kerk en gemeente
        new()
        {
            Name = "Aankondiging",
            Category = "Kerk en gemeente",
            Description = "Voor activiteiten en diensten: helder, snel, opvallend.",
            Captions = CaptionLook.Krachtig,
            HighlightColor = "#7FB8E6",
            Uppercase = true,
            Filter = ColorFilter.Helder,
            Speed = 1.1,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Kom ook!",
        },
        // Kerkelijk jaar
        new()
        {
            Name = "Kerst",
            Category = "Kerkelijk jaar",
            Description = "Handgeschreven letters in goud, warm beeld, dieprode eindkaart.",
            Captions = CaptionLook.Handschrift,
            HighlightColor = "#F2C14E",
            CardColor = "#5A1A12",
            Filter = ColorFilter.Warm,
            Vignette = true,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Gezegend kerstfeest",
            MusicVolume = 0.30,
            BuiltInMusic = "Herder",
        },
        new()
        {
            Name = "Pasen",
            Category = "Kerkelijk jaar",
            Description = "Licht en hoopvol: helder beeld, gouden accent, groene eindkaart.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#E6C27A",
            CardColor = "#26352A",
            Filter = ColorFilter.Helder,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Hij is opgestaan!",
            MusicVolume = 0.30,
            BuiltInMusic = "Lofprijzing",
        },
        // Gebed en stilte
        new()
        {
            Name = "Stil moment",
            Category = "Gebed en stilte",
            Description = "Zwart-wit met korrel, handgeschreven tekst in het midden.",
            Captions = CaptionLook.Handschrift,
            Position = CaptionPosition.Midden,
            HighlightColor = "#FFFFFF",
            Filter = ColorFilter.ZwartWit,
            Vignette = true,
            PunchIn = false,
            TitleCard = false,
            EndCard = false,
            MusicVolume = 0.35,
            BuiltInMusic = "Bezinning",
        },
        // TikTok
        new()
        {
            Name = "Minimaal",
            Category = "TikTok",
            Description = "Strak en rustig: kleine witte letters, geen titel of eindkaart.",
            Captions = CaptionLook.Minimaal,
            HighlightColor = "#FFFFFF",
            PunchIn = false,
            TitleCard = false,
            EndCard = false,
        },
        new()
        {
            Name = "Shorts · Snel",
            Category = "TikTok",
            Description = "Iets sneller afgespeeld, markeerstift, veel beweging. Voor YouTube Shorts en Reels.",
            Captions = CaptionLook.Markeerstift,
            HighlightColor = "#E08070",
            Uppercase = true,
            Speed = 1.15,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg voor meer",
        },
        // Instagram en Facebook
        new()
        {
            Name = "Instagram · Vierkant",
            Category = "Instagram en Facebook",
            Description = "Vierkant (1:1) voor Instagram en Facebook, plus een staande versie.",
            Format = OutputFormat.Vierkant,
            AlsoFormats = new List<OutputFormat> { OutputFormat.Staand },
            Captions = CaptionLook.Krachtig,
            HighlightColor = "#D9A46A",
            TextSize = CaptionSize.Klein,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg @mirevex",
        },
        // Kerkelijk jaar
        new()
        {
            Name = "Advent",
            Category = "Kerkelijk jaar",
            Description = "Verwachting: paarse eindkaart, warm licht, rustige pianomuziek.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#E6C27A",
            CardColor = "#3E2A55",
            Filter = ColorFilter.Warm,
            Vignette = true,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Hij komt!",
            BuiltInMusic = "Stille tijd",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Goede Vrijdag",
            Category = "Kerkelijk jaar",
            Description = "Ingetogen: zwart-wit, kleine letters, geen muziek.",
            Captions = CaptionLook.Minimaal,
            Position = CaptionPosition.Midden,
            HighlightColor = "#FFFFFF",
            CardColor = "#141210",
            Filter = ColorFilter.ZwartWit,
            Vignette = true,
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Het is volbracht.",
        },
        new()
        {
            Name = "Pinksteren",
            Category = "Kerkelijk jaar",
            Description = "Vurig: oranje accent, krachtige letters, dieprode eindkaart.",
            Captions = CaptionLook.Krachtig,
            HighlightColor = "#FF8A3D",
            Uppercase = true,
            CardColor = "#6E1F14",
            Filter = ColorFilter.Warm,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Kom, Heilige Geest",
            BuiltInMusic = "Aanbidding",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Hemelvaart",
            Category = "Kerkelijk jaar",
            Description = "Licht en hoog: hemelsblauw accent, helder beeld.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#7FB8E6",
            CardColor = "#1F2A44",
            Filter = ColorFilter.Helder,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Hij is opgevaren naar de hemel",
            BuiltInMusic = "Hoop",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Biddag",
            Category = "Kerkelijk jaar",
            Description = "Voor gebed om zegen over werk en gewas: rustig en warm.",
            Captions = CaptionLook.Minimaal,
            Position = CaptionPosition.Midden,
            HighlightColor = "#E6C27A",
            Filter = ColorFilter.Warm,
            Vignette = true,
            PunchIn = false,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Bid zonder ophouden",
            BuiltInMusic = "Gebed",
            MusicVolume = 0.35,
        },
        new()
        {
            Name = "Dankdag",
            Category = "Kerkelijk jaar",
            Description = "Dankbaar en warm: gouden accent, bruine eindkaart, orgel.",
            Captions = CaptionLook.Handschrift,
            HighlightColor = "#E6C27A",
            CardColor = "#5A3A1B",
            Filter = ColorFilter.Warm,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Dank de HEERE, want Hij is goed",
            BuiltInMusic = "Lofprijzing",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Nieuwjaar",
            Category = "Kerkelijk jaar",
            Description = "Een zegen voor het nieuwe jaar: helder, feestelijk, nachtblauwe eindkaart.",
            Captions = CaptionLook.Krachtig,
            HighlightColor = "#F2C14E",
            CardColor = "#1F2A44",
            Filter = ColorFilter.Helder,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Gods zegen voor het nieuwe jaar",
            BuiltInMusic = "Feestelijk",
            MusicVolume = 0.25,
        },
        // Audiogram
        new()
        {
            Name = "Audiogram · Preek",
            Category = "Audiogram",
            Description = "Voor een preek zonder beeld (mp3): liggend, geluidsgolf, naam in beeld.",
            Format = OutputFormat.Liggend,
            Captions = CaptionLook.Klassiek,
            HighlightColor = "#D9A46A",
            PunchIn = false,
            TitleCard = true,
            NameTag = "TalteRen | talteren.nl",
            EndCard = true,
            EndCardText = "Meer op talteren.nl",
        },
        new()
        {
            Name = "Audiogram · TikTok",
            Category = "Audiogram",
            Description = "Een stuk uit een preek-mp3 als staande video: geluidsgolf en grote ondertitels.",
            Captions = CaptionLook.Rustig,
            Position = CaptionPosition.Midden,
            HighlightColor = "#D9A46A",
            PunchIn = false,
            ProgressBar = true,
            TitleCard = true,
            NameTag = "mirevex | preekfragment",
            EndCard = true,
            EndCardText = "Volg @mirevex",
        },
        // TikTok
        new()
        {
            Name = "TikTok · Kader",
            Category = "TikTok",
            Description = "Zwarte letters op een wit vlak, zoals de tekst in de TikTok-app.",
            Captions = CaptionLook.Kader,
            HighlightColor = "#B4532A",
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg @mirevex",
        },
        new()
        {
            Name = "TikTok · Gloed",
            Category = "TikTok",
            Description = "Witte letters met een blauwe gloed, koel beeld, voortgangsbalk.",
            Captions = CaptionLook.Gloed,
            HighlightColor = "#5CC8FF",
            Filter = ColorFilter.Koel,
            CardColor = "#101A2A",
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg @mirevex",
        },
        new()
        {
            Name = "TikTok · Stoer",
            Category = "TikTok",
            Description = "Hoge blokletters met een dikke rand, iets sneller, veel beweging.",
            Captions = CaptionLook.Stoer,
            HighlightColor = "#FFD54A",
            Uppercase = true,
            Speed = 1.10,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg voor meer",
        },
        new()
        {
            Name = "TikTok · Typemachine",
            Category = "TikTok",
            Description = "Letters van een schrijfmachine en een filmlook: eerlijk en rustig.",
            Captions = CaptionLook.Typemachine,
            HighlightColor = "#D9A46A",
            Filter = ColorFilter.Film,
            Vignette = true,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg @mirevex",
        },
        new()
        {
            Name = "TikTok · Sierlijk",
            Category = "TikTok",
            Description = "Schuine, sierlijke letters in goud op een warm beeld.",
            Captions = CaptionLook.Sierlijk,
            HighlightColor = "#E6C27A",
            Filter = ColorFilter.Warm,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg @mirevex",
        },
        // Bijbelvers
        new()
        {
            Name = "Vers · Ochtend",
            Category = "Bijbelvers",
            Description = "Een vers voor de morgen: helder licht, sierlijke letters, gitaar.",
            Captions = CaptionLook.Sierlijk,
            HighlightColor = "#E6A85C",
            Filter = ColorFilter.Helder,
            CardColor = "#4A3420",
            PunchIn = false,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Goedemorgen. God is goed.",
            BuiltInMusic = "Ochtendlicht",
            MusicVolume = 0.30,
        },
        new()
        {
            Name = "Vers · Avond",
            Category = "Bijbelvers",
            Description = "Een vers voor de avond: koel en donker, kleine letters in het midden.",
            Captions = CaptionLook.Minimaal,
            Position = CaptionPosition.Midden,
            HighlightColor = "#AFC8E8",
            Filter = ColorFilter.Koel,
            Vignette = true,
            CardColor = "#1F2A44",
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Welterusten in Zijn hand",
            BuiltInMusic = "Avondstilte",
            MusicVolume = 0.35,
        },
        new()
        {
            Name = "Vers · Psalm",
            Category = "Bijbelvers",
            Description = "Voor de psalmen: harp, warm licht, sierlijke letters in het midden.",
            Captions = CaptionLook.Sierlijk,
            Position = CaptionPosition.Midden,
            HighlightColor = "#E6C27A",
            Filter = ColorFilter.Warm,
            Vignette = true,
            CardColor = "#3A2A1A",
            PunchIn = false,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Loof de HEERE, mijn ziel",
            BuiltInMusic = "Psalm",
            MusicVolume = 0.35,
        },
        new()
        {
            Name = "Vers · Belofte",
            Category = "Bijbelvers",
            Description = "Een belofte uit de Bijbel: rustig, goud accent, hoopvolle piano.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#E6C27A",
            CardColor = "#26352A",
            PunchIn = false,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Gods beloften staan vast",
            BuiltInMusic = "Hoop",
            MusicVolume = 0.30,
        },
        new()
        {
            Name = "Vers · Krachtig",
            Category = "Bijbelvers",
            Description = "Een vers dat binnenkomt: blokletters in het midden, grote muziek.",
            Captions = CaptionLook.Stoer,
            Position = CaptionPosition.Midden,
            HighlightColor = "#FFD54A",
            Uppercase = true,
            CardColor = "#141210",
            PunchIn = false,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Dit is Gods Woord",
            BuiltInMusic = "Doorbraak",
            MusicVolume = 0.30,
        },
        new()
        {
            Name = "Vers · Zwart-wit",
            Category = "Bijbelvers",
            Description = "Zwart-wit met schrijfmachineletters: sober en stil.",
            Captions = CaptionLook.Typemachine,
            Position = CaptionPosition.Midden,
            HighlightColor = "#FFFFFF",
            Filter = ColorFilter.ZwartWit,
            Vignette = true,
            CardColor = "#141210",
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Lees het zelf na",
            BuiltInMusic = "Stilte",
            MusicVolume = 0.35,
        },
        // Preek en YouTube
        new()
        {
            Name = "YouTube · Bijbelstudie",
            Category = "Preek en YouTube",
            Description = "Liggend, rustig te lezen ondertitels op een wit vlak. Voor lange studies.",
            Format = OutputFormat.Liggend,
            Captions = CaptionLook.Kader,
            HighlightColor = "#8A5A2B",
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Studeer mee op talteren.nl",
        },
        new()
        {
            Name = "YouTube · Preek warm",
            Category = "Preek en YouTube",
            Description = "Liggend, warm beeld met vignet, klassieke ondertitels, je naam in beeld.",
            Format = OutputFormat.Liggend,
            Captions = CaptionLook.Klassiek,
            HighlightColor = "#FFFFFF",
            Filter = ColorFilter.Warm,
            Vignette = true,
            NameTag = "BraveRa | TalteRen",
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Meer op talteren.nl",
        },
        new()
        {
            Name = "YouTube · Podcast",
            Category = "Preek en YouTube",
            Description = "Liggend gesprek of podcast: kleine letters, koel beeld, naambalk.",
            Format = OutputFormat.Liggend,
            Captions = CaptionLook.Minimaal,
            HighlightColor = "#AFC8E8",
            Filter = ColorFilter.Koel,
            NameTag = "TalteRen | podcast",
            PunchIn = true,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Abonneer voor meer",
        },
        new()
        {
            Name = "Preekfragment · Rustig",
            Category = "Preek en YouTube",
            Description = "Clip uit een preek in de huisstijl: Georgia, filmlook, voortgangsbalk.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#D9A46A",
            Filter = ColorFilter.Film,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Hele preek op talteren.nl",
        },
        new()
        {
            Name = "Preekfragment · Stoer",
            Category = "Preek en YouTube",
            Description = "Clip uit een preek die binnenkomt: blokletters, iets sneller.",
            Captions = CaptionLook.Stoer,
            HighlightColor = "#FF8A3D",
            Uppercase = true,
            Speed = 1.10,
            Filter = ColorFilter.Film,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Hele preek op talteren.nl",
        },
        new()
        {
            Name = "Preekfragment · Kader",
            Category = "Preek en YouTube",
            Description = "Clip uit een preek met tekst op een wit vlak: goed leesbaar zonder geluid.",
            Captions = CaptionLook.Kader,
            HighlightColor = "#B4532A",
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Hele preek op talteren.nl",
        },
        // Gebed en stilte
        new()
        {
            Name = "Gebed · Avond",
            Category = "Gebed en stilte",
            Description = "Avondgebed: koel en donker, kleine letters, rustig orgel.",
            Captions = CaptionLook.Minimaal,
            Position = CaptionPosition.Midden,
            HighlightColor = "#AFC8E8",
            Filter = ColorFilter.Koel,
            Vignette = true,
            CardColor = "#1F2A44",
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Amen.",
            BuiltInMusic = "Avondstilte",
            MusicVolume = 0.40,
        },
        new()
        {
            Name = "Gebed · Harp",
            Category = "Gebed en stilte",
            Description = "Gebed met harp en sierlijke letters in het midden.",
            Captions = CaptionLook.Sierlijk,
            Position = CaptionPosition.Midden,
            HighlightColor = "#F1E6D8",
            Filter = ColorFilter.Warm,
            Vignette = true,
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Amen.",
            BuiltInMusic = "Psalm",
            MusicVolume = 0.40,
        },
        new()
        {
            Name = "Zegenbede",
            Category = "Gebed en stilte",
            Description = "Een zegen uitspreken: warm, zwevende muziek, plechtige letters.",
            Captions = CaptionLook.Sierlijk,
            Position = CaptionPosition.Midden,
            HighlightColor = "#E6C27A",
            Filter = ColorFilter.Warm,
            Vignette = true,
            CardColor = "#3A2A1A",
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "De HEERE zegene u en behoede u",
            BuiltInMusic = "Zegen",
            MusicVolume = 0.35,
        },
        new()
        {
            Name = "Stille tijd",
            Category = "Gebed en stilte",
            Description = "Bijna niets: kleine letters onderin, zachte sfeerklank, geen titel.",
            Captions = CaptionLook.Minimaal,
            HighlightColor = "#F1E6D8",
            Vignette = true,
            PunchIn = false,
            TitleCard = false,
            EndCard = false,
            BuiltInMusic = "Stilte",
            MusicVolume = 0.40,
        },
        new()
        {
            Name = "Gebed · Gloed",
            Category = "Gebed en stilte",
            Description = "Gebed voor jongeren: zachte gloed, donker beeld, sfeerklank.",
            Captions = CaptionLook.Gloed,
            Position = CaptionPosition.Midden,
            HighlightColor = "#B48CFF",
            Filter = ColorFilter.Koel,
            Vignette = true,
            CardColor = "#1C1430",
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Amen.",
            BuiltInMusic = "Dromen",
            MusicVolume = 0.35,
        },
        // Getuigenis
        new()
        {
            Name = "Getuigenis · Modern",
            Category = "Getuigenis",
            Description = "Je verhaal met tekst op een wit vlak en muziek die groeit.",
            Captions = CaptionLook.Kader,
            HighlightColor = "#B4532A",
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Wat heeft God in jouw leven gedaan?",
            BuiltInMusic = "Morgenrood",
            MusicVolume = 0.20,
        },
        new()
        {
            Name = "Getuigenis · Zwart-wit",
            Category = "Getuigenis",
            Description = "Een moeilijk verhaal: zwart-wit, schrijfmachine, stille muziek.",
            Captions = CaptionLook.Typemachine,
            HighlightColor = "#FFFFFF",
            Filter = ColorFilter.ZwartWit,
            Vignette = true,
            CardColor = "#141210",
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "God maakt alles nieuw",
            BuiltInMusic = "Bezinning",
            MusicVolume = 0.20,
        },
        new()
        {
            Name = "Van donker naar licht",
            Category = "Getuigenis",
            Description = "Van verlorenheid naar hoop: filmlook en muziek die openbreekt.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#E6C27A",
            Filter = ColorFilter.Film,
            Vignette = true,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Er is hoop. Jezus leeft.",
            BuiltInMusic = "Doorbraak",
            MusicVolume = 0.20,
        },
        // Kerkelijk jaar
        new()
        {
            Name = "Palmzondag",
            Category = "Kerkelijk jaar",
            Description = "Hosanna: groen accent, warm licht, plechtig orgel.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#8DB36B",
            CardColor = "#26352A",
            Filter = ColorFilter.Warm,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Hosanna de Zoon van David!",
            BuiltInMusic = "Lofprijzing",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Witte Donderdag",
            Category = "Kerkelijk jaar",
            Description = "Het laatste avondmaal: warm en donker, ingetogen strijkers.",
            Captions = CaptionLook.Minimaal,
            Position = CaptionPosition.Midden,
            HighlightColor = "#E6C27A",
            Filter = ColorFilter.Warm,
            Vignette = true,
            CardColor = "#2A1A14",
            PunchIn = false,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Hij had de Zijnen lief tot het einde",
            BuiltInMusic = "Getsemane",
            MusicVolume = 0.30,
        },
        new()
        {
            Name = "Stille Zaterdag",
            Category = "Kerkelijk jaar",
            Description = "Wachten bij het graf: zwart-wit, stil, bijna geen muziek.",
            Captions = CaptionLook.Minimaal,
            Position = CaptionPosition.Midden,
            HighlightColor = "#FFFFFF",
            Filter = ColorFilter.ZwartWit,
            Vignette = true,
            CardColor = "#141210",
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "Maar de zondag komt.",
            BuiltInMusic = "Stilte",
            MusicVolume = 0.30,
        },
        new()
        {
            Name = "Pasen · Feest",
            Category = "Kerkelijk jaar",
            Description = "Hij leeft! Blokletters in goud, helder beeld, grote muziek.",
            Captions = CaptionLook.Stoer,
            HighlightColor = "#F2C14E",
            Uppercase = true,
            CardColor = "#26352A",
            Filter = ColorFilter.Helder,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Hij leeft!",
            BuiltInMusic = "Doorbraak",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Kerst · Modern",
            Category = "Kerkelijk jaar",
            Description = "Kerst met een gouden gloed en klokjes.",
            Captions = CaptionLook.Gloed,
            HighlightColor = "#F2C14E",
            CardColor = "#5A1A12",
            Filter = ColorFilter.Warm,
            Vignette = true,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Gezegend kerstfeest",
            BuiltInMusic = "Speeldoos",
            MusicVolume = 0.30,
        },
        new()
        {
            Name = "Advent · Kaarsen",
            Category = "Kerkelijk jaar",
            Description = "Verwachting: sierlijke letters, kaarslicht, plechtig orgel in mineur.",
            Captions = CaptionLook.Sierlijk,
            HighlightColor = "#E6C27A",
            CardColor = "#3E2A55",
            Filter = ColorFilter.Warm,
            Vignette = true,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Kom, Heer Jezus",
            BuiltInMusic = "Verwachting",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Hervormingsdag",
            Category = "Kerkelijk jaar",
            Description = "Terug naar de Schrift: schrijfmachine, filmlook, orgel.",
            Captions = CaptionLook.Typemachine,
            HighlightColor = "#E6C27A",
            CardColor = "#3A1A1A",
            Filter = ColorFilter.Film,
            Vignette = true,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Alleen de Schrift, alleen genade",
            BuiltInMusic = "Lofprijzing",
            MusicVolume = 0.25,
        },
        // Jongeren
        new()
        {
            Name = "Jongeren · Beat",
            Category = "Jongeren",
            Description = "Blokletters op een rustige beat, iets sneller, voortgangsbalk.",
            Captions = CaptionLook.Stoer,
            HighlightColor = "#7FD4FF",
            Uppercase = true,
            Speed = 1.10,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg voor meer",
            BuiltInMusic = "Studiebeat",
            MusicVolume = 0.20,
        },
        new()
        {
            Name = "Jongeren · Vraag",
            Category = "Jongeren",
            Description = "Een vraag aan je kijkers: tekst op een wit vlak, oproep om te reageren.",
            Captions = CaptionLook.Kader,
            HighlightColor = "#C2410C",
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Wat denk jij? Laat het weten!",
        },
        new()
        {
            Name = "Jongeren · Gloed",
            Category = "Jongeren",
            Description = "Paarse gloed, koel beeld en moderne aanbiddingsmuziek.",
            Captions = CaptionLook.Gloed,
            HighlightColor = "#B48CFF",
            Filter = ColorFilter.Koel,
            CardColor = "#1C1430",
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg voor meer",
            BuiltInMusic = "Opwekking",
            MusicVolume = 0.20,
        },
        new()
        {
            Name = "Jongeren · Snel",
            Category = "Jongeren",
            Description = "Snel en fel: markeerstift in blauw, flink sneller afgespeeld.",
            Captions = CaptionLook.Markeerstift,
            HighlightColor = "#7FD4FF",
            Uppercase = true,
            Speed = 1.20,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg voor meer",
        },
        new()
        {
            Name = "Studie met beat",
            Category = "Jongeren",
            Description = "Bijbelstudie in het kort: schrijfmachine en een rustige beat.",
            Captions = CaptionLook.Typemachine,
            HighlightColor = "#E6A85C",
            Filter = ColorFilter.Film,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Lees mee: talteren.nl",
            BuiltInMusic = "Studiebeat",
            MusicVolume = 0.20,
        },
        // Kinderen
        new()
        {
            Name = "Kinderen · Verhaal",
            Category = "Kinderen",
            Description = "Een bijbelverhaal voor kinderen: grote handgeschreven letters, klokjes.",
            Captions = CaptionLook.Handschrift,
            TextSize = CaptionSize.Groot,
            HighlightColor = "#FF9F68",
            CardColor = "#2E5E8C",
            Filter = ColorFilter.Helder,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Jezus houdt van jou!",
            BuiltInMusic = "Speeldoos",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Kinderen · Vrolijk",
            Category = "Kinderen",
            Description = "Vrolijk en vlot: grote letters op een wit vlak, huppelende piano.",
            Captions = CaptionLook.Kader,
            TextSize = CaptionSize.Groot,
            HighlightColor = "#2E7D32",
            Filter = ColorFilter.Helder,
            CardColor = "#2E5E8C",
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Tot de volgende keer!",
            BuiltInMusic = "Vreugde",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Kinderen · Bijbeltekst",
            Category = "Kinderen",
            Description = "Een tekst om te onthouden: handgeschreven in het midden, gitaar.",
            Captions = CaptionLook.Handschrift,
            Position = CaptionPosition.Midden,
            TextSize = CaptionSize.Groot,
            HighlightColor = "#F2C14E",
            CardColor = "#2E5E8C",
            Filter = ColorFilter.Helder,
            PunchIn = false,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Leer jij hem uit je hoofd?",
            BuiltInMusic = "Kampvuur",
            MusicVolume = 0.25,
        },
        // Bemoediging
        new()
        {
            Name = "Bemoediging · Hoop",
            Category = "Bemoediging",
            Description = "Voor wie het zwaar heeft: helder beeld, warme letters, hoopvolle piano.",
            Captions = CaptionLook.Rustig,
            HighlightColor = "#E6C27A",
            Filter = ColorFilter.Helder,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Je bent niet alleen",
            BuiltInMusic = "Hoop",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Bemoediging · Kracht",
            Category = "Bemoediging",
            Description = "Sta op! Blokletters en epische muziek.",
            Captions = CaptionLook.Stoer,
            HighlightColor = "#FF8A3D",
            Uppercase = true,
            CardColor = "#2A1A14",
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "In Hem ben je sterk",
            BuiltInMusic = "Overwinning",
            MusicVolume = 0.20,
        },
        new()
        {
            Name = "Bemoediging · Zacht",
            Category = "Bemoediging",
            Description = "Een zacht woord: sierlijke letters, warm licht, rustige piano.",
            Captions = CaptionLook.Sierlijk,
            HighlightColor = "#E6C27A",
            Filter = ColorFilter.Warm,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "God ziet je",
            BuiltInMusic = "Vrede",
            MusicVolume = 0.25,
        },
        new()
        {
            Name = "Troost",
            Category = "Bemoediging",
            Description = "Bij verdriet: kleine letters in het midden, warm en donker, strijkers.",
            Captions = CaptionLook.Minimaal,
            Position = CaptionPosition.Midden,
            HighlightColor = "#F1E6D8",
            Filter = ColorFilter.Warm,
            Vignette = true,
            CardColor = "#2A1A14",
            PunchIn = false,
            TitleCard = false,
            EndCard = true,
            EndCardText = "God is dichtbij",
            BuiltInMusic = "Gebed",
            MusicVolume = 0.35,
        },
        // Kerk en gemeente
        new()
        {
            Name = "Uitnodiging dienst",
            Category = "Kerk en gemeente",
            Description = "Kom zondag! Tekst op een wit vlak, helder beeld, gospel.",
            Captions = CaptionLook.Kader,
            HighlightColor = "#B4532A",
            Filter = ColorFilter.Helder,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Welkom zondag!",
            BuiltInMusic = "Gospel",
            MusicVolume = 0.20,
        },
        new()
        {
            Name = "Activiteit",
            Category = "Kerk en gemeente",
            Description = "Voor een activiteit: blokletters, snel, vrolijke muziek.",
            Captions = CaptionLook.Stoer,
            HighlightColor = "#7FB8E6",
            Uppercase = true,
            Speed = 1.10,
            Filter = ColorFilter.Helder,
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Doe je mee?",
            BuiltInMusic = "Vreugde",
            MusicVolume = 0.20,
        },
        new()
        {
            Name = "Doop",
            Category = "Kerk en gemeente",
            Description = "Een doop: helder, hemelsblauw accent, zwevende muziek.",
            Captions = CaptionLook.Sierlijk,
            HighlightColor = "#7FB8E6",
            CardColor = "#1F2A44",
            Filter = ColorFilter.Helder,
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Begraven en opgestaan met Christus",
            BuiltInMusic = "Zegen",
            MusicVolume = 0.30,
        },
        new()
        {
            Name = "Avondmaal",
            Category = "Kerk en gemeente",
            Description = "Ter voorbereiding op het avondmaal: ingetogen en warm.",
            Captions = CaptionLook.Minimaal,
            Position = CaptionPosition.Midden,
            HighlightColor = "#E6C27A",
            Filter = ColorFilter.Warm,
            Vignette = true,
            CardColor = "#2A1A14",
            PunchIn = false,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Doe dit tot Mijn gedachtenis",
            BuiltInMusic = "Getsemane",
            MusicVolume = 0.30,
        },
        new()
        {
            Name = "Gemeentenieuws",
            Category = "Kerk en gemeente",
            Description = "Kort nieuws uit de gemeente: goed leesbaar, geen muziek.",
            Captions = CaptionLook.Kader,
            HighlightColor = "#2E5E8C",
            PunchIn = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Tot zondag!",
        },
        // Audiogram
        new()
        {
            Name = "Audiogram · Rustig",
            Category = "Audiogram",
            Description = "Preek-mp3 als liggende video: kleine letters, koel beeld, naambalk.",
            Format = OutputFormat.Liggend,
            Captions = CaptionLook.Minimaal,
            HighlightColor = "#AFC8E8",
            PunchIn = false,
            TitleCard = true,
            NameTag = "TalteRen | talteren.nl",
            EndCard = true,
            EndCardText = "Meer op talteren.nl",
        },
        new()
        {
            Name = "Audiogram · Vierkant",
            Category = "Audiogram",
            Description = "Preek-mp3 als vierkante video voor Facebook en Instagram.",
            Format = OutputFormat.Vierkant,
            Captions = CaptionLook.Kader,
            HighlightColor = "#B4532A",
            PunchIn = false,
            ProgressBar = true,
            TitleCard = true,
            NameTag = "TalteRen | preek",
            EndCard = true,
            EndCardText = "Meer op talteren.nl",
        },
        // Instagram en Facebook
        new()
        {
            Name = "Instagram · Reels",
            Category = "Instagram en Facebook",
            Description = "Staand voor Reels, met een vierkante versie erbij; moderne muziek.",
            AlsoFormats = new List<OutputFormat> { OutputFormat.Vierkant },
            Captions = CaptionLook.Markeerstift,
            HighlightColor = "#F2A0C0",
            PunchIn = true,
            ProgressBar = true,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Volg voor meer",
            BuiltInMusic = "Opwekking",
            MusicVolume = 0.20,
        },
        new()
        {
            Name = "Facebook · Liggend",
            Category = "Instagram en Facebook",
            Description = "Liggend voor Facebook, met een vierkante versie erbij.",
            Format = OutputFormat.Liggend,
            AlsoFormats = new List<OutputFormat> { OutputFormat.Vierkant },
            Captions = CaptionLook.Kader,
            HighlightColor = "#2E5E8C",
            PunchIn = false,
            TitleCard = true,
            EndCard = true,
            EndCardText = "Deel dit met wie het nodig heeft",
        },
    };

    /// <summary>De map met eigen sjablonen.</summary>
    private static string Folder => Path.Combine(Paths.DataFolder, "Sjablonen");

    /// <summary>Alle sjablonen: eerst de ingebouwde, dan de eigen, gesorteerd op bestandsnaam.</summary>
    public static List<VideoStyle> All()
    {
        // The list starts with every built-in in the order of BuiltIn, so index 0 is always the
        // first entry above. Each entry goes through Clone, and IsBuiltIn is set to true on the
        // value Clone returns. The initializers in BuiltIn never set IsBuiltIn themselves, so this
        // line is where built-ins get the flag that callers use to tell them apart from custom
        // styles.
        var lijst = BuiltIn.Select(t => { var k = t.Clone(); k.IsBuiltIn = true; return k; }).ToList();
        // The folder only exists once Save has run, and Import also goes through Save. A fresh
        // install therefore gets just the built-ins. Folder is worked out again from
        // Paths.DataFolder on each access, so this check and the enumeration below use the same
        // path.
        if (!Directory.Exists(Folder))
        {
            // With no custom styles there is nothing more to merge, and the caller gets only the
            // cloned built-ins.
            return lijst;
        }
        // EnumerateFiles looks only at the top level of the folder, and the pattern keeps only
        // .json files. OrderBy uses the default string comparison of the full paths. Because every
        // path shares the same folder, the order is in effect by file name. That order decides
        // which file wins when two files carry the same style Name.
        foreach (string bestand in Directory.EnumerateFiles(Folder, "*.json").OrderBy(f => f))
        {
            // A read error such as a locked file is not caught here, so it stops the whole All
            // call, and Find and Import stop with it. FromJson can return null, as the check below
            // shows; such a file is skipped instead of failing the load.
            var sjabloon = VideoStyle.FromJson(File.ReadAllText(bestand));
            // A style is skipped if it did not parse or if its Name is already in the list. The
            // comparison with == is ordinal and case-sensitive, so "gebed" and "Gebed" count as
            // different. A custom file whose Name equals a built-in name, such as "Kerst", is
            // never shown. Of two custom files with the same Name, only the one that comes first
            // in path order is kept. IsBuiltIn on a loaded file is left as FromJson produced it.
            if (sjabloon is not null && !lijst.Any(r => r.Name == sjabloon.Name))
            {
                // Custom styles are appended after all built-ins, which keeps the built-ins at the
                // front of the list.
                lijst.Add(sjabloon);
            }
        }
        // A new List is built on every call, so a caller that adds or removes items does not
        // affect later calls. Find calls All up to twice, which reads the folder twice.
        return lijst;
    }

    /// <summary>Zoekt een sjabloon op naam; zonder treffer wordt het eerste sjabloon teruggegeven.</summary>
    public static VideoStyle Find(string name) => All().FirstOrDefault(t => t.Name == name) ?? All()[0];

    /// <summary>Bewaart een sjabloon in de map met eigen sjablonen.</summary>
    public static void Save(VideoStyle style)
    {
        // CreateDirectory does nothing if the folder already exists and creates any missing parent
        // folders. It has to run first because WriteAllText does not create folders and would fail
        // on a first save.
        Directory.CreateDirectory(Folder);
        // Any existing file with the same safe name is overwritten without warning. The path comes
        // from the current Name only. Saving a renamed style therefore writes a new file and
        // leaves the file under the old name in place, and All will list both. Saving under a
        // built-in name writes a file that All then hides behind the built-in.
        File.WriteAllText(Path.Combine(Folder, SafeFileName(style.Name) + ".json"), style.ToJson());
    }

    /// <summary>Verwijdert een eigen sjabloon; een ingebouwd sjabloon staat niet op schijf en blijft dus bestaan.</summary>
    public static void Delete(VideoStyle style)
    {
        // The path is built the same way as in Save, so Save followed by Delete with an unchanged
        // Name reaches the same file. The file is chosen by Name alone, not by IsBuiltIn. A
        // built-in style therefore has a file here only if something was saved under its name.
        string bestand = Path.Combine(Folder, SafeFileName(style.Name) + ".json");
        // A missing file, including the usual case of a built-in style, makes the call a silent
        // no-op instead of an exception.
        if (File.Exists(bestand))
        {
            // Only this one file is removed. A style whose file is gone no longer shows up from
            // the next All call onward.
            File.Delete(bestand);
        }
    }

    /// <summary>Slaat een sjabloon op als deelbaar bestand, zodat iemand anders het kan openen.</summary>
    public static void Export(VideoStyle style, string file)
    {
        // The caller chooses the full target path, and an existing file there is overwritten. The
        // name is not adjusted and the style folder is not touched. Clashes with names the
        // receiver already has are resolved later by Import on the receiving side.
        File.WriteAllText(file, style.ToJson());
    }

    /// <summary>Opent een gedeeld sjabloonbestand en bewaart het als eigen sjabloon.</summary>
    public static VideoStyle Import(string file)
    {
        // Errors from reading the file, such as a missing path, are passed straight to the caller.
        // If FromJson returns null, the user-facing InvalidDataException is thrown. In both cases
        // nothing is written to the style folder.
        VideoStyle style = VideoStyle.FromJson(File.ReadAllText(file))
            ?? throw new InvalidDataException("Dit is geen sjabloon van BeeldKist.");
        // Niet stilletjes een naam opnieuw gebruiken, anders verdwijnt het andere sjabloon.
        var bezet = new HashSet<string>(All().Select(t => t.Name));
        // The imported name is kept as the stem for every suffix. An incoming name that already
        // ends in a suffix is not parsed. For example, importing "Gebed (2)" while that name is
        // taken gives "Gebed (2) (2)", not "Gebed (3)".
        string basis = style.Name;
        // The first candidate is the unchanged name, so a style whose name is free, for example
        // "Mijn stijl", keeps its name.
        string naam = basis;
        // The counter starts at 2, so the first renamed candidate reads "(2)" and "(1)" is never
        // produced. Importing "Kerst", which is a built-in name, gives "Kerst (2)" if that is
        // free.
        int teller = 2;
        // Example: if "Gebed" and "Gebed (2)" exist, the import becomes "Gebed (3)". A name whose
        // file Save would overwrite counts as taken. The loop always ends, because the set of
        // taken names is finite.
        while (bezet.Contains(naam) || File.Exists(Path.Combine(Folder, SafeFileName(naam) + ".json")))
        {
            // Each candidate is built from basis, not from the previous candidate, so suffixes
            // replace one another instead of piling up: "Kerst (2)", then "Kerst (3)", never
            // "Kerst (2) (3)".
            naam = $"{basis} ({teller})";
            // The counter moves up only after a candidate has been built, so the candidates run 2,
            // 3, 4 and so on in order.
            teller++;
        }
        // The name is changed on the parsed object itself, which is also the object saved below
        // and returned to the caller.
        style.Name = naam;
        // Whatever FromJson produced for IsBuiltIn is overridden, so an imported style is always
        // treated as a custom one.
        style.IsBuiltIn = false;
        // The loop has already ruled out an existing file under this safe name, so this Save
        // creates a new file instead of replacing another style. From the next All call onward the
        // style appears after the built-ins.
        Save(style);
        // The caller gets the style with its final, possibly suffixed name, which can differ from
        // the name inside the imported file.
        return style;
    }

    /// <summary>Maakt van een sjabloonnaam een veilige bestandsnaam voor die map.</summary>
    private static string SafeFileName(string name)
    {
        // Every character in the platform's list of invalid file-name characters becomes '_', and
        // then leading and trailing whitespace is trimmed. For example, "Kerst/Advent" becomes
        // "Kerst_Advent". Because the replacement happens before Trim, a leading invalid character
        // stays as '_' instead of being removed. Which characters count as invalid depends on the
        // operating system, so the same name can map to different file names on different systems.
        // Different names can also map to the same file: "A/B" and "A_B" both give "A_B", and that
        // is why Import checks for the file as well as the name. A name made only of spaces trims
        // to empty, giving the file ".json".
        return string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)).Trim();
    }
}
