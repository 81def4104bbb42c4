/*
 * Holds the built-in gallery of ready-made motion templates as static data. Each MotionTemplate
 * pairs a name, a gallery category and a description with a VideoStyle look, an ordered list of
 * MotionSlot entries, and optional Repeat, Intro, Outro and Samples values. Two private helpers
 * keep the table compact: S builds a slot from positional arguments, and L builds a fresh
 * VideoStyle with fixed music and card settings. Short private constants alias enum members, so
 * each slot line reads as beats, effect, transition, text, animation and position. Callers read
 * All and Categories directly or look a template up by name with Find, which falls back to the
 * first entry.
 */
namespace BeeldKist.Core;

/// Kant-en-klare filmpjes: elke stijl heeft een eigen uiterlijk (letters) en
/// eigen geluid. Zo heeft een vrolijk filmpje vrolijke letters én vrolijke
/// muziek, en een ernstig verhaal een sierlijk lettertype met warme klanken.
public static class MotionTemplates
{
    /// <summary>
    /// Builds one slot by passing its six arguments straight to the MotionSlot constructor in the
    /// same order. Only beats, effect and the transition passed as next are required. Text defaults
    /// to an empty string, the animation to TextAnimation.Opkomen (the Rise alias) and the position
    /// to CaptionPosition.Midden (Mid). For example, S(2, Flash, White) yields beats 2,
    /// MediaEffect.Flits, Transition.Wit, empty text, Opkomen and Midden. The arguments are
    /// positional, so a position can only be given after an animation.
    /// </summary>
    private static MotionSlot S(double beats, MediaEffect effect,
        Transition next, string text = "",
        TextAnimation anim = TextAnimation.Opkomen,
        CaptionPosition pos = CaptionPosition.Midden)
        => new(beats, effect, next, text, anim, pos);

    /// Het uiterlijk én klanken van een filmpje.
    private static VideoStyle L(CaptionLook font, string accent, string music,
        ColorFilter filter = ColorFilter.Geen, bool vignette = false,
        bool upper = false, bool leak = false, bool grain = false,
        bool dust = false, string card = "#1C1B19",
        CaptionSize size = CaptionSize.Normaal)
        => new()
        {
            Captions = font,
            HighlightColor = accent,
            BuiltInMusic = music,
            MusicVolume = 0.8,
            MusicDucking = 0,
            Filter = filter,
            Vignette = vignette,
            Uppercase = upper,
            LightLeak = leak,
            Grain = grain,
            Dust = dust,
            CardColor = card,
            TextSize = size,
            // Kant-en-klare filmpjes krijgen hun letters uit voorbeeldtekst,
            // bedoeld om te vervangen; een eigen titelscherm zou die tekst
            // dan dubbel laten staan.
            EndCard = false,
            TitleCard = false,
            PunchIn = false,
            BlurBackground = true
        };

    /// Categorieën in de galerij, in deze volgorde.
    public static readonly string[] Categories =
    [
        "Populair", "Bijbelvers", "Foto-dump", "Aankondiging", "Getuigenis",
        "Kerkelijk jaar", "Gelegenheden", "Jongeren", "Kinderen", "Gebed",
        "Bemoediging"
    ];

    /// <summary>
    /// Aliases for MediaEffect members. They are const, so their values are fixed at compile time
    /// and usable in the static initializers below regardless of declaration order. Several enums
    /// share member names, and the aliases keep them apart: In is MediaEffect.Inzoomen, Zoom is
    /// Transition.Inzoomen and ZoomText is TextAnimation.Inzoomen. Passing an alias of the wrong
    /// enum to S does not compile, because each parameter is typed by its own enum and enums do not
    /// convert into one another.
    /// </summary>
    private const MediaEffect In = MediaEffect.Inzoomen, Out = MediaEffect.Uitzoomen;
    /// <summary>
    /// Pan is MediaEffect.Schuiven and shares its member name with Transition.Schuiven, which is
    /// Slide. Pan belongs in the effect position and Slide in the transition position, as in S(4,
    /// Pan, Wipe, "Midden", Fly, High) versus S(2, Beat, Slide, "Goed nieuws!", Bounce).
    /// </summary>
    private const MediaEffect Pan = MediaEffect.Schuiven, Shake = MediaEffect.Schudden;
    /// <summary>
    /// Beat is MediaEffect.OpDeMaat; in "Op de maat" it fills four of the eight two-beat slots,
    /// alternating with Flash, Shake and a closing In. The Glitch alias is this MediaEffect member;
    /// the Intro = "Glitch" on the "Glitch" template is a separate string literal, not this
    /// constant.
    /// </summary>
    private const MediaEffect Beat = MediaEffect.OpDeMaat, Glitch = MediaEffect.Glitch;
    /// <summary>
    /// Flash (MediaEffect.Flits) is an effect, while White (Transition.Wit) is a transition. A slot
    /// can combine both, as S(4, Flash, White, "…tot Jezus mij vond", Type) does in "Mijn verhaal".
    /// Slow is MediaEffect.Slowmotion and appears in "Filmisch" and "Goede Vrijdag".
    /// </summary>
    private const MediaEffect Flash = MediaEffect.Flits, Slow = MediaEffect.Slowmotion;
    /// <summary>
    /// Bw is the per-slot MediaEffect.ZwartWit, distinct from ColorFilter.ZwartWit, which L sets as
    /// the Filter of a whole look, as in "Goede Vrijdag" and "In memoriam". Still is
    /// MediaEffect.Stil.
    /// </summary>
    private const MediaEffect Bw = MediaEffect.ZwartWit, Still = MediaEffect.Stil;
    /// <summary>
    /// Transition is a required argument of S, so even the final slot of every template names one,
    /// most often Fade. White and Black are Transition members, not colours; the colours of a look
    /// are the hex strings given to L as accent and card. "In memoriam" uses Black between all of
    /// its slots.
    /// </summary>
    private const Transition Cut = Transition.Knip, Fade = Transition.Vervagen,
        White = Transition.Wit, Black = Transition.Zwart, Slide = Transition.Schuiven,
        Up = Transition.Omhoog, Circle = Transition.Cirkel, Zoom = Transition.Inzoomen,
        Spin = Transition.Draaien, Pixels = Transition.Pixels, Wipe = Transition.Vegen,
        Blur = Transition.Wazig, Squeeze = Transition.Knijpen, Cover = Transition.Dekken;
    /// <summary>
    /// Inside MotionTemplates the name Type resolves to this constant, so any System.Type reference
    /// in this class would need qualification. Rise equals the animation default of S, which makes
    /// S(4, In, Fade, "Goedemorgen") and S(4, In, Fade, "Goedemorgen", Rise) build the same slot.
    /// Words is TextAnimation.PerWoord, Glow is Oplichten, Fly is Invliegen and Bounce is
    /// Stuiteren.
    /// </summary>
    private const TextAnimation Rise = TextAnimation.Opkomen, Type = TextAnimation.Typen,
        Bounce = TextAnimation.Stuiteren, Fly = TextAnimation.Invliegen,
        Words = TextAnimation.PerWoord, Glow = TextAnimation.Oplichten,
        ZoomText = TextAnimation.Inzoomen;
    /// <summary>
    /// Mid is the position default of S, and the entries leave the position off rather than writing
    /// Mid. High and Low are passed only after an explicit animation, as in S(4, In, Wipe, "Begin",
    /// Fly, High) or S(2, In, Fade, "Volg voor meer", Bounce, Low).
    /// </summary>
    private const CaptionPosition Mid = CaptionPosition.Midden, Low = CaptionPosition.Onder,
        High = CaptionPosition.Boven;

    /// <summary>
    /// Each entry's Look comes from its own L call, so no two templates share a VideoStyle
    /// instance. Every such look has MusicVolume 0.8, MusicDucking 0, EndCard, TitleCard and
    /// PunchIn off, and BlurBackground on. After the music name, L takes filter, vignette,
    /// uppercase, light leak, grain, dust, card colour and text size in that order. Category is a
    /// plain string checked against nothing here, so a mistyped category still compiles. Repeat,
    /// Intro, Outro and Samples are set only on some entries and keep their defaults elsewhere.
    /// </summary>
    public static readonly IReadOnlyList<MotionTemplate> All =
    [
        // ----- Bekende stijlen -----
        new()
        {
            // This entry is All[0], which Find returns for any name it does not know, so putting
            // another template first changes that fallback. Find compares names with ordinal,
            // case-sensitive equality and takes the first match; a null name matches no entry and
            // also lands here. Traced through L, this look has ColorFilter.Geen, no vignette,
            // Uppercase on, no light leak, Grain on, dust off by default, card "#1C1B19" and
            // normal text size. Its eight slots of 2 beats add up to 16.
            Name = "Op de maat",
            Category = "Populair",
            Description = "Elke tel een nieuw beeld, met flitsen en stoere letters. Echt TikTok.",
            Look = L(CaptionLook.Stoer, "#FFD54A", "Kampvuur", ColorFilter.Geen, false, true, false, true),
            Slots =
            [
                S(2, Beat, Cut, "Jouw titel", Words),
                S(2, Flash, White),
                S(2, Beat, Cut),
                S(2, Shake, Cut),
                S(2, Beat, White),
                S(2, Flash, Cut),
                S(2, Beat, Cut),
                S(2, In, Fade, "Volg voor meer", Bounce, Low)
            ],
            Outro = "Volg voor meer"
        },

        new()
        {
            Name = "Filmisch",
            Category = "Populair",
            Description = "Langzame bewegingen, filmlook, lichtlek en grote muziek.",
            Look = L(CaptionLook.Typemachine, "#E6A85C", "Doorbraak", ColorFilter.Film, true, false, true, false, false, "#141210"),
            Slots =
            [
                S(4, In, Black, "Een verhaal over genade", Type, Low),
                S(4, Pan, Fade),
                S(4, Out, Black),
                S(4, Slow, Fade, "Hij maakt alles nieuw", Type, Low),
                S(4, In, Black)
            ],
            Intro = "Onthulling"
        },

        new()
        {
            Name = "Glitch",
            Category = "Populair",
            Description = "Haperend beeld, pixel-overgangen en neonletters op een beat.",
            Look = L(CaptionLook.Gloed, "#5CC8FF", "Studiebeat", ColorFilter.Koel, false, false, false, true, false, "#101A2A"),
            Slots =
            [
                S(2, Glitch, Pixels, "Wat als…", Words),
                S(2, Shake, Cut),
                S(2, Glitch, Pixels),
                S(2, Beat, Cut, "…het waar is?", Words),
                S(2, Glitch, Pixels),
                S(2, Shake, Cut),
                S(4, In, Fade, "Jezus leeft", ZoomText)
            ],
            Intro = "Glitch"
        },

        new()
        {
            Name = "Zacht licht",
            Category = "Populair",
            Description = "Warm, zacht en dromerig: lichtlekken, stofjes en sierlijke letters.",
            Look = L(CaptionLook.Sierlijk, "#E6C27A", "Morgenrood", ColorFilter.Warm, false, false, true, false, true),
            Slots =
            [
                S(4, In, Fade, "Goedemorgen"),
                S(4, Out, Fade),
                S(4, Pan, Blur, "Zijn goedheid is elke morgen nieuw", Glow),
                S(4, In, Fade),
                S(4, Out, Fade)
            ],
            Samples = ["Zonsopkomst", "Licht in het donker", "Lichtvlekken", "Wolken"]
        },

        new()
        {
            Name = "Snel en vrolijk",
            Category = "Populair",
            Description = "Vrolijke piano, alles schuift en springt. Voor goed nieuws.",
            Look = L(CaptionLook.Kader, "#2E7D32", "Vreugde", ColorFilter.Helder),
            Slots =
            [
                S(2, Beat, Slide, "Goed nieuws!", Bounce),
                S(2, Beat, Up),
                S(2, In, Circle),
                S(2, Beat, Slide),
                S(2, Shake, Up),
                S(2, Beat, Circle),
                S(2, Beat, Slide),
                S(4, In, Fade, "Deel het!", Bounce)
            ]
        },

        new()
        {
            Name = "Kort verhaal",
            Category = "Populair",
            Description = "Drie scènes met een titel die invliegt: begin, midden, eind.",
            Look = L(CaptionLook.Krachtig, "#FF8A3D", "Opwekking", ColorFilter.Geen, false, true),
            Slots =
            [
                S(4, In, Wipe, "Begin", Fly, High),
                S(4, Pan, Wipe, "Midden", Fly, High),
                S(4, Out, Fade, "Eind", Fly, High)
            ]
        },

        // ----- Bijbelversmotieven -----
        new()
        {
            Name = "Vers in beeld",
            Category = "Bijbelvers",
            Description = "Een bijbeltekst die zich vers voor vers uittypt, met harp.",
            Look = L(CaptionLook.Sierlijk, "#E6C27A", "Psalm", ColorFilter.Warm, true, false, false, false, true, "#3A2A1A"),
            Samples = ["Zonsopkomst", "Wolken", "Licht in het donker"],
            Slots =
            [
                S(4, In, Fade, "Psalm 23", ZoomText),
                S(8, Pan, Fade, "De HEERE is mijn Herder,", Type),
                S(8, Out, Fade, "mij zal niets ontbreken.", Type)
            ]
        },

        new()
        {
            Name = "Vers · Woord voor woord",
            Category = "Bijbelvers",
            Description = "Elk woord springt erin, op hoopvolle piano.",
            Look = L(CaptionLook.Rustig, "#D9A46A", "Hoop"),
            Slots =
            [
                S(4, In, Fade, "Johannes 8:36", Rise, High),
                S(6, Out, Fade, "Als dan de Zoon u vrijgemaakt heeft,", Words),
                S(6, In, Fade, "zult u werkelijk vrij zijn.", Words)
            ]
        },

        new()
        {
            Name = "Vers · Sterrennacht",
            Category = "Bijbelvers",
            Description = "Een vers onder de sterren: stil, koel en klein.",
            Look = L(CaptionLook.Minimaal, "#AFC8E8", "Stilte", ColorFilter.Koel, false, false, false, false, true, "#1F2A44"),
            Samples = ["Sterrenhemel", "Sterrenhemel", "Sterrenhemel"],
            Slots =
            [
                S(8, In, Fade, "Psalm 8:4", Rise),
                S(8, Still, Fade, "Als ik Uw hemel aanschouw,", Rise),
                S(8, Out, Fade, "het werk van Uw vingers…", Rise)
            ]
        },

        new()
        {
            Name = "Belofte",
            Category = "Bijbelvers",
            Description = "Een belofte die oplicht, woord voor woord, op zwevende muziek.",
            Look = L(CaptionLook.Rustig, "#E6C27A", "Zegen", ColorFilter.Geen, false, false, true, false, false, "#26352A"),
            Slots =
            [
                S(4, In, Fade, "Jesaja 41:10", Rise, High),
                S(8, Out, Fade, "Wees niet bevreesd, want Ik ben met u", Glow),
                S(8, In, Fade, "Ik help u", Glow)
            ]
        },

        new()
        {
            Name = "Vers · Krachtig",
            Category = "Bijbelvers",
            Description = "Een vers dat binnenkomt: blokletters, flitsen en grote muziek.",
            Look = L(CaptionLook.Stoer, "#FFD54A", "Overwinning", ColorFilter.Geen, false, true, false, false, false, "#141210"),
            Slots =
            [
                S(4, Beat, White, "Filippenzen 4:13", ZoomText),
                S(4, Flash, Cut, "Ik ben tot alles in staat", Words),
                S(4, Beat, White, "door Christus", Bounce),
                S(4, In, Fade, "die mij kracht geeft", Bounce)
            ]
        },

        // ----- Foto-dump: zoveel foto's als je wilt -----
        new()
        {
            Name = "Foto-dump",
            Category = "Foto-dump",
            Description = "Zoveel foto's als je wilt, elke tel een nieuwe, met een flits ertussen.",
            Repeat = true,
            Look = L(CaptionLook.Kader, "#B4532A", "Kampvuur"),
            Slots =
            [
                S(2, Beat, Cut, "Deze week", Bounce),
                S(2, Flash, Cut),
                S(2, Beat, Cut),
                S(2, Shake, White)
            ]
        },

        new()
        {
            Name = "Herinneringen",
            Category = "Foto-dump",
            Description = "Rustig langs je foto's, warm en met korrel, handgeschreven tekst.",
            Repeat = true,
            Look = L(CaptionLook.Handschrift, "#F2C14E", "Vrede", ColorFilter.Warm, true, false, false, true),
            Slots =
            [
                S(4, In, Fade, "Mooie herinneringen", Type),
                S(4, Out, Fade),
                S(4, Pan, Fade)
            ]
        },

        new()
        {
            Name = "Kampweek",
            Category = "Foto-dump",
            Description = "Vrolijk en snel, alles schuift en schudt. Voor kamp, uitje of jeugdweek.",
            Repeat = true,
            Look = L(CaptionLook.Stoer, "#7FB8E6", "Vreugde", ColorFilter.Helder, false, true),
            Slots =
            [
                S(2, Beat, Slide, "Kampweek!", Bounce),
                S(2, Shake, Up),
                S(2, Beat, Slide),
                S(2, Beat, Circle)
            ]
        },

        new()
        {
            Name = "Rustige diashow",
            Category = "Foto-dump",
            Description = "Langzame diashow met sierlijke letters, voor een gedenkdienst of terugblik.",
            Repeat = true,
            Look = L(CaptionLook.Sierlijk, "#E6C27A", "Stille tijd", ColorFilter.Geen, true),
            Slots =
            [
                S(6, In, Fade, "Terugblik"),
                S(6, Pan, Fade),
                S(6, Out, Fade)
            ]
        },

        new()
        {
            Name = "Polaroid-gevoel",
            Category = "Foto-dump",
            Description = "Filmlook, korrel en een typemachine: als een oud fotoalbum.",
            Repeat = true,
            Look = L(CaptionLook.Typemachine, "#E6A85C", "Ochtendlicht", ColorFilter.Film, true, false, false, true),
            Slots =
            [
                S(4, Still, Cover, "zomer 2026", Type, Low),
                S(4, In, Cover),
                S(4, Out, Cover)
            ]
        },

        // ----- Aankondigingen -----
        new()
        {
            Name = "Uitnodiging dienst",
            Category = "Aankondiging",
            Description = "Kom zondag! Datum, tijd en een welkom, op gospel.",
            Look = L(CaptionLook.Kader, "#B4532A", "Gospel", ColorFilter.Helder),
            Slots =
            [
                S(4, In, Slide, "Zondag 10:00", Bounce),
                S(4, Beat, Slide, "Kerkdienst", Words),
                S(4, Pan, Slide, "Iedereen is welkom!", Fly),
                S(4, In, Fade, "Tot zondag!", Bounce)
            ]
        },

        new()
        {
            Name = "Evenement",
            Category = "Aankondiging",
            Description = "Zet de datum vast: groot, feestelijk en opvallend.",
            Look = L(CaptionLook.Stoer, "#F2C14E", "Feestelijk", ColorFilter.Geen, false, true, false, false, false, "#1F2A44"),
            Slots =
            [
                S(2, Beat, White, "Zet het in je agenda", Words),
                S(2, Flash, Cut, "Zaterdag 12 juli", ZoomText),
                S(4, Beat, Circle, "Gemeentedag", Bounce),
                S(4, In, Fade, "Doe je mee?", Bounce)
            ],
            Intro = "Aftellen"
        },

        new()
        {
            Name = "Gemeentenieuws",
            Category = "Aankondiging",
            Description = "Kort nieuws dat zich uittypt, op een rustige beat.",
            Look = L(CaptionLook.Typemachine, "#2E5E8C", "Studiebeat"),
            Slots =
            [
                S(4, In, Wipe, "Nieuws uit de gemeente", Type, High),
                S(4, Pan, Wipe, "Typ hier je bericht", Type),
                S(4, Out, Wipe, "Typ hier je bericht", Type),
                S(4, In, Fade, "Tot zondag!", Rise)
            ]
        },

        new()
        {
            Name = "Doop",
            Category = "Aankondiging",
            Description = "Een doopdienst: helder, hemelsblauw en zwevend.",
            Look = L(CaptionLook.Sierlijk, "#7FB8E6", "Zegen", ColorFilter.Helder, false, false, true, false, false, "#1F2A44"),
            Slots =
            [
                S(6, In, Fade, "Doopdienst", ZoomText),
                S(6, Out, Fade, "Begraven en opgestaan met Christus", Glow),
                S(6, In, Fade, "Je bent welkom", Rise)
            ]
        },

        // ----- Getuigenissen -----
        new()
        {
            Name = "Mijn verhaal",
            Category = "Getuigenis",
            Description = "Van zwart-wit naar kleur: van donker naar licht.",
            Look = L(CaptionLook.Typemachine, "#E6C27A", "Morgenrood", ColorFilter.Geen, true, false, true),
            Slots =
            [
                S(4, Bw, Black, "Ik was verloren…", Type),
                S(4, Bw, Black),
                S(4, Flash, White, "…tot Jezus mij vond", Type),
                S(4, In, Fade),
                S(4, Out, Fade, "Nu ben ik vrij", Words)
            ]
        },

        new()
        {
            Name = "Voor en na",
            Category = "Getuigenis",
            Description = "Toen en nu, met een flits ertussen en grote muziek.",
            Look = L(CaptionLook.Krachtig, "#FF8A3D", "Doorbraak", ColorFilter.Geen, false, true),
            Slots =
            [
                S(4, Bw, Cut, "Toen", ZoomText, High),
                S(4, Bw, White),
                S(4, Flash, Cut, "Nu", ZoomText, High),
                S(4, Beat, Fade, "God maakt alles nieuw", Words)
            ]
        },

        // ----- Kerkelijk jaar -----
        new()
        {
            Name = "Kerst",
            Category = "Kerkelijk jaar",
            Description = "Een kind is ons geboren: klokjes, stofjes en goud.",
            Look = L(CaptionLook.Sierlijk, "#F2C14E", "Speeldoos", ColorFilter.Warm, true, false, false, false, true, "#5A1A12"),
            Samples = ["Sterrenhemel", "Lichtvlekken", "Licht in het donker"],
            Slots =
            [
                S(4, In, Fade, "Een Kind is ons geboren", Glow),
                S(4, Pan, Fade),
                S(4, Out, Fade, "een Zoon is ons gegeven", Glow),
                S(4, In, Fade, "Gezegend kerstfeest", ZoomText)
            ]
        },

        new()
        {
            Name = "Pasen",
            Category = "Kerkelijk jaar",
            Description = "Het graf is leeg! Van stil naar groot, met lichtlek en flits.",
            Look = L(CaptionLook.Stoer, "#F2C14E", "Doorbraak", ColorFilter.Helder, false, true, true, false, false, "#26352A"),
            Slots =
            [
                S(4, Bw, Black, "Het graf is leeg", Type),
                S(4, Flash, White, "Hij is opgestaan!", ZoomText),
                S(4, Beat, Cut),
                S(4, In, Fade, "Hij leeft!", Bounce)
            ]
        },

        new()
        {
            Name = "Goede Vrijdag",
            Category = "Kerkelijk jaar",
            Description = "Ingetogen: zwart-wit, langzaam, kleine letters.",
            Look = L(CaptionLook.Minimaal, "#FFFFFF", "Getsemane", ColorFilter.ZwartWit, true, false, false, false, false, "#141210"),
            Samples = ["Licht in het donker", "Kruis in het licht", "Sterrenhemel"],
            Slots =
            [
                S(6, Slow, Black, "Voor jou", Rise),
                S(6, In, Black),
                S(6, Out, Black, "Het is volbracht", Rise)
            ]
        },

        new()
        {
            Name = "Pinksteren",
            Category = "Kerkelijk jaar",
            Description = "Vurig: oranje gloed, lichtlek en groeiende muziek.",
            Look = L(CaptionLook.Gloed, "#FF8A3D", "Opwekking", ColorFilter.Warm, false, false, true, false, false, "#6E1F14"),
            Slots =
            [
                S(4, In, Fade, "Pinksteren", ZoomText),
                S(4, Shake, White, "Kom, Heilige Geest", Words),
                S(4, Beat, Fade),
                S(4, In, Fade, "Vuur en kracht", Bounce)
            ]
        },

        new()
        {
            Name = "Advent",
            Category = "Kerkelijk jaar",
            Description = "Verwachting: plechtig orgel, paars en kaarslicht.",
            Look = L(CaptionLook.Sierlijk, "#E6C27A", "Verwachting", ColorFilter.Warm, true, false, false, false, true, "#3E2A55"),
            Samples = ["Licht in het donker", "Sterrenhemel", "Lichtvlekken"],
            Slots =
            [
                S(4, In, Fade, "Advent", ZoomText),
                S(6, Pan, Fade, "Het volk dat in duisternis wandelt", Type),
                S(6, Out, Fade, "ziet een groot licht", Glow)
            ]
        },

        new()
        {
            Name = "Nieuw jaar",
            Category = "Kerkelijk jaar",
            Description = "Aftellen en een zegen voor het nieuwe jaar.",
            Look = L(CaptionLook.Stoer, "#F2C14E", "Feestelijk", ColorFilter.Geen, false, true, false, false, false, "#1F2A44"),
            Slots =
            [
                S(2, Beat, White, "Gelukkig nieuwjaar", Words),
                S(2, Flash, Cut),
                S(4, Beat, Circle, "Gods zegen", Bounce),
                S(4, In, Fade, "voor het nieuwe jaar", Rise)
            ],
            Intro = "Aftellen"
        },

        new()
        {
            Name = "Dankdag",
            Category = "Kerkelijk jaar",
            Description = "Dankbaar en warm, handgeschreven, met orgel.",
            Look = L(CaptionLook.Handschrift, "#E6C27A", "Lofprijzing", ColorFilter.Warm, false, false, false, false, false, "#5A3A1B"),
            Slots =
            [
                S(4, In, Fade, "Dankdag", ZoomText),
                S(4, Pan, Fade, "Dank de HEERE", Type),
                S(4, Out, Fade, "want Hij is goed", Type)
            ]
        },

        // ----- Jongeren -----
        new()
        {
            Name = "Vraag van de week",
            Category = "Jongeren",
            Description = "Een vraag aan je kijkers, met een oproep om te reageren.",
            Look = L(CaptionLook.Kader, "#C2410C", "Kampvuur"),
            Slots =
            [
                S(2, Beat, Cut, "Vraag van de week:", Type, High),
                S(4, Shake, White, "Wat betekent genade?", Bounce),
                S(4, In, Fade, "Reageer hieronder!", Words)
            ]
        },

        new()
        {
            Name = "Neon",
            Category = "Jongeren",
            Description = "Neonletters, koel beeld en moderne aanbiddingsmuziek.",
            Look = L(CaptionLook.Gloed, "#B48CFF", "Opwekking", ColorFilter.Koel, false, false, false, true, false, "#1C1430"),
            Slots =
            [
                S(4, Glitch, Pixels, "Jij bent gezien", ZoomText),
                S(4, In, Blur),
                S(4, Beat, Pixels, "Jij bent geliefd", ZoomText),
                S(4, Out, Fade)
            ]
        },

        new()
        {
            Name = "Jongeren · Beat",
            Category = "Jongeren",
            Description = "Elke tel een ander beeld, op een rustige beat.",
            Look = L(CaptionLook.Stoer, "#7FD4FF", "Studiebeat", ColorFilter.Geen, false, true),
            Slots =
            [
                S(2, Beat, Cut, "Geloof", Bounce),
                S(2, Beat, Cut, "Hoop", Bounce),
                S(2, Beat, Cut, "Liefde", Bounce),
                S(2, Shake, White),
                S(4, In, Fade, "De grootste is de liefde", Words)
            ]
        },

        // ----- Kinderen -----
        new()
        {
            Name = "Kinderverhaal",
            Category = "Kinderen",
            Description = "Grote handgeschreven letters die stuiteren, met klokjes.",
            Look = L(CaptionLook.Handschrift, "#FF9F68", "Speeldoos", ColorFilter.Helder, false, false, false, false, false, "#2E5E8C", CaptionSize.Groot),
            Slots =
            [
                S(4, In, Circle, "Er was eens…", Bounce),
                S(4, Pan, Circle),
                S(4, Out, Circle),
                S(4, In, Fade, "Jezus houdt van jou!", Bounce)
            ]
        },

        new()
        {
            Name = "Kinderlied",
            Category = "Kinderen",
            Description = "Vrolijk en vlot, alles schuift, met huppelende piano.",
            Look = L(CaptionLook.Kader, "#2E7D32", "Vreugde", ColorFilter.Helder, false, false, false, false, false, "#1C1B19", CaptionSize.Groot),
            Slots =
            [
                S(2, Beat, Slide, "Zing mee!", Bounce),
                S(2, Beat, Up),
                S(2, Beat, Slide),
                S(2, Beat, Up),
                S(4, In, Fade, "Tot de volgende keer!", Bounce)
            ]
        },

        // ----- Gebed en bemoediging -----
        new()
        {
            Name = "Gebed",
            Category = "Gebed",
            Description = "Langzaam, stil en klein, met stofjes in het licht.",
            Look = L(CaptionLook.Minimaal, "#F1E6D8", "Gebed", ColorFilter.Warm, true, false, false, false, true),
            Slots =
            [
                S(4, In, Fade, "Heer,", Rise),
                S(4, Out, Fade, "U bent dichtbij", Rise),
                S(4, In, Fade, "Amen.", Rise)
            ],
            Samples = ["Licht in het donker", "Lichtvlekken", "Zonsopkomst"]
        },

        new()
        {
            Name = "Zegenbede",
            Category = "Gebed",
            Description = "De zegen uit Numeri 6, die regel voor regel oplicht.",
            Look = L(CaptionLook.Sierlijk, "#E6C27A", "Zegen", ColorFilter.Warm, true, false, false, false, true, "#3A2A1A"),
            Samples = ["Zonsopkomst", "Wolken", "Licht in het donker"],
            Slots =
            [
                S(6, In, Fade, "De HEERE zegene u en behoede u", Glow),
                S(6, Out, Fade, "De HEERE doe Zijn aangezicht over u lichten", Glow),
                S(6, In, Fade, "en geve u vrede", Glow)
            ]
        },

        new()
        {
            Name = "Je bent niet alleen",
            Category = "Bemoediging",
            Description = "Voor wie het zwaar heeft: zacht licht en hoopvolle piano.",
            Look = L(CaptionLook.Rustig, "#E6C27A", "Hoop", ColorFilter.Geen, false, false, true),
            Slots =
            [
                S(4, In, Fade, "Het is zwaar,", Rise),
                S(4, Out, Fade, "maar je bent niet alleen", Words),
                S(4, In, Fade, "God ziet je", Glow)
            ]
        },

        new()
        {
            Name = "Sta op",
            Category = "Bemoediging",
            Description = "Krachtig: schudden, flitsen, pauken.",
            Look = L(CaptionLook.Stoer, "#FF8A3D", "Overwinning", ColorFilter.Geen, false, true, false, false, false, "#2A1A14"),
            Slots =
            [
                S(2, Shake, Black, "Sta op", ZoomText),
                S(2, Flash, Cut),
                S(4, Beat, White, "In Hem ben je sterk", Words),
                S(4, In, Fade, "Ga!", Bounce)
            ]
        },

        new()
        {
            Name = "Liedtekst",
            Category = "Populair",
            Description = "Een lied regel voor regel in beeld, die oplicht op de muziek. Plak de tekst met Teksten plakken.",
            Look = L(CaptionLook.Sierlijk, "#E6C27A", "Lofprijzing", ColorFilter.Warm, true, false, false, false, true, "#3A2A1A"),
            Samples = ["Zonsopkomst", "Lichtvlekken", "Wolken", "Licht in het donker"],
            Slots =
            [
                S(4, In, Fade, "Plak hier je liedtekst", Glow),
                S(4, Pan, Fade, "regel voor regel", Glow),
                S(4, Out, Fade, "met Teksten plakken", Glow),
                S(4, In, Fade, "", Glow)
            ]
        },

        // ----- Extra bijbelversmotieven -----
        new()
        {
            Name = "Dagtekst",
            Category = "Bijbelvers",
            Description = "Elke dag een tekst: datum, vers en verwijzing, rustig en herkenbaar.",
            Outro = "Volg voor meer",
            Look = L(CaptionLook.Rustig, "#D9A46A", "Stille tijd", ColorFilter.Geen, false, false, false, false, true),
            Slots =
            [
                S(4, In, Fade, "Tekst voor vandaag", Rise, High),
                S(8, Out, Fade, "Typ hier het vers", Type),
                S(4, In, Fade, "Psalm 119:105", Rise)
            ]
        },

        // ----- Extra jongeren -----
        new()
        {
            Name = "Bijbelquiz",
            Category = "Jongeren",
            Description = "Een vraag, even spanning, en dan het antwoord met een flits.",
            Look = L(CaptionLook.Kader, "#C2410C", "Studiebeat"),
            Slots =
            [
                S(2, Beat, Cut, "Bijbelquiz!", Bounce),
                S(4, In, Fade, "Wie bouwde de ark?", Type),
                S(4, Shake, White, "3… 2… 1…", Words),
                S(4, Flash, Fade, "Noach! (Genesis 6)", ZoomText),
                S(2, In, Fade, "Wist jij het?", Bounce)
            ]
        },

        // ----- Extra gelegenheden -----
        new()
        {
            Name = "Zendingsverslag",
            Category = "Getuigenis",
            Description = "Foto's van een reis of project met korte teksten, warm en hoopvol.",
            Look = L(CaptionLook.Typemachine, "#E6A85C", "Ochtendlicht", ColorFilter.Warm, false, false, false, true),
            Slots =
            [
                S(4, In, Fade, "Ons zendingsproject", Type, Low),
                S(4, Pan, Fade),
                S(4, Out, Fade, "Wat God doet", Type, Low),
                S(4, Pan, Fade),
                S(4, In, Fade, "Bid je mee?", Rise)
            ]
        },

        new()
        {
            Name = "In memoriam",
            Category = "Gelegenheden",
            Description = "Ingetogen afscheid: zwart-wit, zacht licht, langzame foto's.",
            Repeat = true,
            Look = L(CaptionLook.Sierlijk, "#F1E6D8", "Getsemane", ColorFilter.ZwartWit, true, false, false, false, false, "#141210"),
            Samples = ["Licht in het donker", "Sterrenhemel", "Wolken"],
            Slots =
            [
                S(4, In, Black, "In liefdevolle herinnering", Rise),
                S(4, Pan, Black),
                S(4, Out, Black),
                S(4, In, Black, "Wie in Mij gelooft, zal leven", Glow)
            ]
        },

        new()
        {
            Name = "Bruiloft",
            Category = "Gelegenheden",
            Description = "Een feestelijke terugblik: warm, lichtlek, sierlijke letters.",
            Repeat = true,
            Look = L(CaptionLook.Sierlijk, "#F2C14E", "Zegen", ColorFilter.Warm, false, false, true, false, true),
            Samples = ["Zonsopkomst", "Lichtvlekken", "Wolken"],
            Slots =
            [
                S(4, In, Fade, "Ja!", ZoomText),
                S(4, Pan, Fade),
                S(4, Out, Blur),
                S(4, In, Fade, "Wat God verbonden heeft", Glow)
            ]
        },

        new()
        {
            Name = "Verjaardag",
            Category = "Gelegenheden",
            Description = "Feest! Vrolijke piano, stuiterende tekst, alles springt op de maat.",
            Repeat = true,
            Look = L(CaptionLook.Stoer, "#FF8A3D", "Vreugde", ColorFilter.Helder, false, true),
            Samples = ["Wolken", "Zonsopkomst", "Golven"],
            Slots =
            [
                S(2, Beat, Circle, "Hoera!", Bounce),
                S(2, Beat, Slide),
                S(2, Shake, Up),
                S(2, Beat, Circle, "Gefeliciteerd!", Words)
            ]
        },

        new()
        {
            Name = "Gemeentereis",
            Category = "Gelegenheden",
            Description = "Foto's van een reis of uitje, met de plaatsnaam erbij.",
            Repeat = true,
            Look = L(CaptionLook.Krachtig, "#7FB8E6", "Kampvuur", ColorFilter.Helder, false, true),
            Samples = ["Wolken", "Golven", "Zonsopkomst"],
            Slots =
            [
                S(2, In, Slide, "Onderweg", Fly, High),
                S(2, Pan, Slide),
                S(2, Beat, Slide),
                S(2, Out, Slide)
            ]
        }
    ];

    /// Zoek een filmpje op naam; onbekend geeft het eerste filmpje.
    public static MotionTemplate Find(string name)
        => All.FirstOrDefault(t => t.Name == name) ?? All[0];
}
