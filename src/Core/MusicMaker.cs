/*
 * Turns a chord progression or a MIDI file into a stereo m4a file using only synthesis.
 * FileForAsync builds a piece's notes with Compose, and FromMidiAsync reads them with Midi.Read.
 * Both hand the note list to RenderAsync, which mixes each note into two float buffers through
 * Play. Play sends each note to PlayDrum, PlayString or additive synthesis according to its
 * instrument. RenderAsync then writes a float WAV, lets ffmpeg add echo, filtering, loudness,
 * limiting and a fade, and moves the m4a into Folder. Notes carry times in seconds and MIDI
 * pitches; for drum notes the pitch field holds one of the drum constants below.
 */
namespace BeeldKist.Core;

/// <summary>
/// Maakt achtergrondmuziek: een stuk uit een akkoordenschema, of een melodie uit een MIDI-bestand.
/// Alles gaat in zuivere synthese (geen instrumentbank met samples nodig); het resultaat wordt
/// met ffmpeg opgeslagen als m4a-bestand.
/// </summary>
public static class MusicMaker
{
    /// <summary>
    /// Sample rate used for every buffer index, for the WAV header and for turning note times in
    /// seconds into sample positions.
    /// </summary>
    private const int Rate = 44100;
    /// <summary>
    /// Drum kinds, stored in Note.Pitch for notes with the Slagwerk voice; PlayDrum switches on
    /// these values, and any other value is played as the swell.
    /// </summary>
    private const int Kick = 36;
    private const int Snare = 38;
    private const int Shaker = 42;
    private const int Tom = 45;
    private const int Swell = 49;

    /// <summary>
    /// Recomputed on each access from Paths.DataFolder.
    /// </summary>
    public static string Folder => Path.Combine(Paths.DataFolder, "Muziek");

    /// <summary>
    /// Geeft het muziekbestand voor een stuk; bestaat het nog niet, dan wordt het eerst gemaakt.
    /// </summary>
    public static async Task<string> FileForAsync(MusicPiece piece, CancellationToken ct = default)
    {
        // Creating the folder here gives the existence check and the later move a folder to work
        // in; CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(Folder);
        // The name comes only from piece.FileName, so two pieces with the same FileName share one
        // file.
        var file = Path.Combine(Folder, piece.FileName);
        // An existing file is reused as is; changing a piece's notes or sound has no effect until
        // its file is removed. RenderAsync puts only a finished file there.
        if (File.Exists(file)) return file;
        // For a non-empty progression Compose returns at least one note, because every pattern
        // branch adds notes in every bar; RenderAsync needs that for its maximum over note ends.
        await RenderAsync(Compose(piece), piece.Instrument, file, ct);
        return file;
    }

    /// <summary>
    /// Speelt de noten uit een MIDI-bestand met het gekozen instrument en slaat het resultaat op als m4a.
    /// </summary>
    public static async Task<string> FromMidiAsync(string midiFile, Instrument instrument, CancellationToken ct = default)
    {
        Directory.CreateDirectory(Folder);
        // The instrument is part of the name, so one MIDI file can be kept once per instrument.
        // Unlike FileForAsync, an existing file is rendered again and overwritten.
        var file = Path.Combine(Folder, $"{Path.GetFileNameWithoutExtension(midiFile)} ({instrument}).m4a");
        var notes = Midi.Read(midiFile);
        // The check comes before RenderAsync, which takes the maximum end time over the notes and
        // would fail on an empty list. A file whose notes are all on the drum channel also lands
        // here, because Midi.Read skips channel 9.
        if (notes.Count == 0) throw new InvalidDataException("In dit MIDI-bestand staan geen noten.");
        await RenderAsync(notes, instrument, file, ct);
        return file;
    }

    /// <summary>
    /// Of een stuk te maken is: een tempo, akkoorden op treden vanaf 1 (daar rekent Chord mee) en
    /// een lengte die in een geluidsbuffer past.
    /// </summary>
    public static bool CanDo(MusicPiece piece)
        => piece.Bpm > 0 && piece.Progression.Length > 0 && piece.Progression.All(d => d >= 1)
           && piece.Progression.Length * 4 * 60.0 / piece.Bpm * Rate < Array.MaxLength;

    /// <summary>De instrumenten die een MIDI-melodie kunnen zingen (slagwerk zingt niet).</summary>
    public static IEnumerable<Instrument> MelodyInstruments =>
        Enum.GetValues<Instrument>().Where(i => i != Instrument.Slagwerk);

    // ---------- compositie ----------

    private static readonly int[] MajorScale = { 0, 2, 4, 5, 7, 9, 11 };
    /// <summary>
    /// Natural-minor intervals in semitones above the tonic, indexed by scale degree minus one,
    /// just like MajorScale.
    /// </summary>
    private static readonly int[] MinorScale = { 0, 2, 3, 5, 7, 8, 10 };

    /// <summary>Drie (met septiem vier) noten uit de ladder voor trede (1 = grondtoon), vanaf octaaf 4.</summary>
    private static int[] Chord(MusicPiece p, int degree, bool seventh = false)
    {
        var scale = p.Minor ? MinorScale : MajorScale;
        // MIDI 60 is middle C, and Key shifts the tonic in semitones, so Key 2 puts the tonic on
        // 62.
        int root = 60 + p.Key;
        // Degrees past 7 wrap into the next octave. Example: in C major, degree 9 gives (9-1)%7 =
        // 1, so scale[1] = 2, plus 12 × (8/7 = 1), which makes 60+2+12 = 74.
        int Step(int d) => root + scale[(d - 1) % 7] + 12 * ((d - 1) / 7);
        // Taking every other degree gives a triad, or a seventh chord when seventh is set. Degree
        // 1 in C major gives 60, 64, 67, with 71 added for the seventh; degree 5 gives 67, 71, 74.
        return seventh
            ? new[] { Step(degree), Step(degree + 2), Step(degree + 4), Step(degree + 6) }
            : new[] { Step(degree), Step(degree + 2), Step(degree + 4) };
    }

    /// <summary>
    /// Builds the note list bar by bar. Each progression entry is one four-beat bar whose chord
    /// comes from Chord, and p.Pattern picks how that chord is laid out. Several patterns replace
    /// their running figure with a held closing chord in the last bar. Notes without a Voice take
    /// the piece's instrument later in RenderAsync, and drum notes are added through Hit with the
    /// Slagwerk voice.
    /// </summary>
    private static List<Note> Compose(MusicPiece p)
    {
        var notes = new List<Note>();
        // At 66 bpm a beat lasts 60/66 ≈ 0.909 s and a bar ≈ 3.64 s, so 16 bars run about 58 s
        // before any closing overhang.
        double secondsPerBeat = 60.0 / p.Bpm;
        double bar = 4 * secondsPerBeat;
        int bars = p.Progression.Length;
        // The seed is the sum of the name's character codes, so names with the same characters in
        // any order get the same choices. Adding, removing or reordering any rng call below
        // changes the variation of the pieces that reach it.
        var rng = new Random(p.Name.Sum(c => c)); // zelfde stuk, zelfde variatie

        for (int bi = 0; bi < bars; bi++)
        {
            // Chord needs degrees from 1 upward; CanDo checks this for pieces.
            var chord = Chord(p, p.Progression[bi]);
            double start = bi * bar;
            // With a single bar, the first bar is also the last, so it gets only the closing
            // figure.
            bool last = bi == bars - 1;
            // With C major degree 1, low is 60 - 24 = 36; several patterns use low + 12 for a bass
            // only one octave down.
            int low = chord[0] - 24;          // grondtoon twee octaven lager
            // Runs from 0 in the first bar to (bars-1)/bars in the last, for example 15/16 =
            // 0.9375 with 16 bars, and drives the crescendo in the building patterns.
            double progress = (double)bi / bars;

            // Every named case ends in continue, which skips the shared step after the switch.
            // Only default leaves with break, so patterns with no case here, such as "pad", get
            // the default chords plus the tension note below.
            switch (p.Pattern)
            {
                case "arpeggio":
                {
                    // Achtsten die omhoog gaan en weer omlaag
                    void Eighth(double t, double length, int pitch, double vel, Instrument? voice = null) =>
                        notes.Add(new Note(t, length, pitch, vel, voice));
                    // The bass is held for almost the whole bar, and in the last bar it is the
                    // only arpeggio note besides the closing chord.
                    Eighth(start, bar * 0.95, low, 0.55);
                    // Eight eighths: root, third, fifth, third, root an octave up, fifth, third,
                    // fifth. Each lasts 1.6 beats, so notes overlap and keep ringing together.
                    int[] up = { chord[0], chord[1], chord[2], chord[1], chord[0] + 12, chord[2], chord[1], chord[2] };
                    for (int i = 0; i < 8 && !last; i++)
                        Eighth(start + i * secondsPerBeat / 2, secondsPerBeat * 1.6, up[i], 0.32 + 0.08 * rng.NextDouble());
                    // The closing chord lasts 1.5 bars and reaches past the end of the
                    // progression; RenderAsync measures the total length from the latest note end,
                    // so this overhang is kept.
                    if (last)
                        foreach (var n in chord)
                            notes.Add(new Note(start, bar * 1.5, n, 0.4));
                    continue;
                }
                case "wiegend":
                {
                    // Zes noten per maat die op en neer rollen, zoals een wieg
                    if (p.Instrument == Instrument.Klokjes)
                        notes.Add(new Note(start, bar, chord[0] - 12, 0.25, Instrument.Sfeer));
                    else
                        notes.Add(new Note(start, bar * 0.95, low, 0.5));
                    // For Klokjes the rolling notes move up an octave. The held bass is then
                    // played by Sfeer one octave below the root, instead of the two-octave bass on
                    // the piece's own instrument.
                    int up = p.Instrument == Instrument.Klokjes ? 12 : 0;
                    // Six notes are spaced bar/6 apart and each lasts bar/3, so two always
                    // overlap. Notes i = 0..2 play the triad and i = 3..5 repeat it an octave
                    // higher, because 6 / 2 is 3.
                    for (int i = 0; i < 6 && !last; i++)
                        notes.Add(new Note(start + i * bar / 6, bar / 3,
                            chord[i % 3] + (i >= 6 / 2 ? 12 : 0) + up, 0.28 + 0.06 * rng.NextDouble()));
                    // The closing chord is raised by the same octave shift as the rolling notes.
                    if (last)
                        EndChord(start, chord.Select(n => n + up).ToArray());
                    continue;
                }
                case "breed":
                {
                    // Lange akkoorden die traag verwisselen, zoals bij een psalm
                    notes.Add(new Note(start, bar, low, 0.45));
                    foreach (int n in chord)
                        notes.Add(new Note(start, bar, n, 0.25));
                    // The last bar keeps only the bass and the chord, each still one bar long.
                    if (!last)
                    {
                        // Only for Strijkers and Sfeer do the added melody notes go to the piano.
                        // For other instruments fill is null, so they use the piece's own
                        // instrument.
                        Instrument? fill = p.Instrument == Instrument.Strijkers || p.Instrument == Instrument.Sfeer
                            ? Instrument.Piano : (Instrument?)null;
                        // A random triad tone an octave up, starting on beat 3 and held for two
                        // beats.
                        notes.Add(new Note(start + 2 * secondsPerBeat, 2 * secondsPerBeat,
                            chord[rng.Next(3)] + 12, 0.3, fill));
                        // A second note on beat 4 comes only on even bar indexes, and only when
                        // fill is the piano.
                        if (fill != null && bi % 2 == 0)
                            notes.Add(new Note(start + 3 * secondsPerBeat, secondsPerBeat,
                                chord[rng.Next(3)] + 12, 0.24, fill));
                    }
                    continue;
                }
                case "koraal":
                {
                    // Vol hymne: akkoorden in twee halve noten, zoals gezongen
                    for (int beat = 0; beat < 2; beat++)
                    {
                        // t is the start of beat 1 or beat 3. The length 0.98 of two beats leaves
                        // a small gap so that repeated chords are heard as two.
                        double t = start + beat * 2 * secondsPerBeat;
                        // This bass lies only one octave below the root, not two as low does.
                        notes.Add(new Note(t, 2 * secondsPerBeat * 0.98, chord[0] - 12, 0.45));
                        foreach (int n in chord)
                            notes.Add(new Note(t, 2 * secondsPerBeat * 0.98, n, 0.3));
                        // Melodielijntje bovenop, zoals sopraan en bas zingen
                        notes.Add(new Note(t, 2 * secondsPerBeat * 0.98, chord[(bi + beat) % 3] + 12, 0.33));
                        // In the last bar only the first half note sounds, so its second half
                        // stays quiet apart from the tail added in RenderAsync.
                        if (last) break;
                    }
                    continue;
                }
                case "opbouw":
                case "opbouwgitaar":
                {
                    // Pad dat steeds feller wordt, met een piano- of gitaarlijntje
                    Instrument lead = p.Pattern == "opbouwgitaar" ? Instrument.Gitaar : Instrument.Piano;
                    // Pad notes grow louder with progress. With 16 bars the bass goes from 0.3 in
                    // the first bar to 0.3 + 0.15 × 15/16 ≈ 0.44 in the last. A length of bar ×
                    // 1.05 lets each pad overlap into the next bar.
                    notes.Add(new Note(start, bar * 1.05, low + 12, 0.3 + 0.15 * progress));
                    foreach (int n in chord)
                        notes.Add(new Note(start, bar * 1.05, n, 0.2 + 0.1 * progress));
                    // The last bar adds the closing chord on the lead voice and a kick, and
                    // continue skips the lead line and the drum build-up below.
                    if (last)
                    {
                        EndChord(start, chord, lead);
                        Hit(start, Kick, 0.6);
                        continue;
                    }
                    else
                        for (int i = 0; i < 8; i++)
                        {
                            // The guitar cycles through the triad, while the piano alternates root
                            // and fifth; both play an octave up.
                            int pitch = lead == Instrument.Gitaar
                                ? chord[i % 3] + 12
                                : (i % 2 == 0 ? chord[0] : chord[2]) + 12;
                            // The first eighth of the bar is accented, and guitar notes get 0.12
                            // more velocity than piano notes.
                            notes.Add(new Note(start + i * secondsPerBeat / 2, secondsPerBeat * 0.9, pitch,
                                (i == 0 ? 0.3 : 0.2) + 0.06 * progress + (lead == Instrument.Gitaar ? 0.12 : 0), lead));
                        }
                    // With 16 bars, the swell starts on beat 3 of bar index 7 and lasts two beats,
                    // kicks fall on every beat from index 8, and shaker eighths start at index 12
                    // (16 × 3 / 4). Integer division rounds these bar indexes down for other
                    // lengths.
                    if (bi == bars / 2 - 1) Hit(start + 2 * secondsPerBeat, Swell, 0.5, 2 * secondsPerBeat);
                    if (bi >= bars / 2)
                        for (int i = 0; i < 4; i++) Hit(start + i * secondsPerBeat, Kick, 0.55 + 0.1 * progress);
                    if (bi >= bars * 3 / 4)
                        for (int i = 0; i < 8; i++) Hit(start + i * secondsPerBeat / 2, Shaker, i % 2 == 0 ? 0.25 : 0.4, 0.1);
                    continue;
                }
                case "picking":
                {
                    // Gitaar die op en neer plukt, eindigt met een breed akkoord
                    if (last)
                    {
                        // The closing chord holds root and fifth an octave down plus the triad,
                        // all for 1.5 bars.
                        int[] pass = { chord[0] - 12, chord[2] - 12, chord[0], chord[1], chord[2] };
                        for (int i = 0; i < 5; i++)
                            notes.Add(new Note(start, bar * 1.5, pass[i], 0.4));
                    }
                    else
                    {
                        // The bass falls on eighths 1 and 5 (pick[0] and pick[4], the root and the
                        // fifth an octave down), with the upper strings in between.
                        int[] pick = { chord[0] - 12, chord[1], chord[2], chord[0] + 12, chord[2] - 12, chord[1], chord[2], chord[1] };
                        // Notes on beats 1 and 3 (i % 4 == 0) last half a bar and are louder; the
                        // others last one beat. Each onset moves up to 8 ms later at random.
                        for (int i = 0; i < 8; i++)
                            notes.Add(new Note(start + i * secondsPerBeat / 2 + 0.008 * rng.NextDouble(), i % 4 == 0 ? bar / 2 : secondsPerBeat,
                                pick[i], (i % 4 == 0 ? 0.55 : 0.38) + 0.08 * rng.NextDouble()));
                    }
                    continue;
                }
                case "strum":
                {
                    // Strumming met shaker en af en toe een kick
                    int[] strum = { chord[0] - 12, chord[2] - 12, chord[0], chord[1], chord[2], chord[0] + 12 };
                    // Strokes fall on eighths 0, 2, 3, 5, 6 and 7 of the bar, and the last bar
                    // gets a single downstroke held for 1.5 bars.
                    foreach (int beat in last ? new[] { 0 } : new[] { 0, 2, 3, 5, 6, 7 })
                    {
                        // Neerslag van laag naar hoog; opslag van hoog naar laag, zonder de twee basnoten
                        bool down = beat is 0 or 2 or 6;
                        for (int i = 0; i < strum.Length; i++)
                        {
                            // An upstroke walks from string index 5 downward and skips indexes 1
                            // and 0, the two bass notes. It therefore plays four notes, with
                            // onsets 0, 12, 24 and 36 ms after its eighth.
                            int snaar = down ? i : strum.Length - 1 - i;
                            if (!down && snaar < 2) continue;
                            notes.Add(new Note(
                                start + beat * secondsPerBeat / 2 + i * 0.012,
                                last ? bar * 1.5 : secondsPerBeat / 2 * 0.95, strum[snaar],
                                (down ? 0.42 : 0.3) + 0.05 * rng.NextDouble()));
                        }
                    }
                    // Outside the last bar, a shaker plays every eighth, louder off the beat, and
                    // a short kick falls on beat 1 of even bar indexes.
                    if (!last)
                    {
                        for (int i = 0; i < 8; i++)
                            Hit(start + i * secondsPerBeat / 2, Shaker, i % 2 == 0 ? 0.3 : 0.45, 0.1);
                        if (bi % 2 == 0) Hit(start, Kick, 0.35, 0.3);
                    }
                    continue;
                }
                case "ambient":
                case "ambientharp":
                {
                    // Zacht sfeereffect met af en toe een klokje, of een rustige harp
                    Instrument voice = p.Pattern == "ambientharp" ? Instrument.Harp : Instrument.Klokjes;
                    // Bells sound two octaves above the chord and the harp one octave above.
                    int up = voice == Instrument.Harp ? 12 : 24;
                    // The pad bass lies one octave below the root; pad notes last bar × 1.1 so
                    // that they overlap the next bar.
                    notes.Add(new Note(start, bar * 1.1, low + 12, 0.3));
                    foreach (int n in chord)
                        notes.Add(new Note(start, bar * 1.1, n, 0.22));
                    // The last bar holds one high root note. Otherwise each beat has a 40% chance
                    // of an extra note, placed on the beat or half a beat later and lasting two
                    // beats; harp notes get 0.15 more velocity.
                    if (last)
                        notes.Add(new Note(start, bar * 1.5, chord[0] + up, 0.3, voice));
                    else
                        for (int i = 0; i < 4; i++)
                            if (rng.NextDouble() < 0.4)
                                notes.Add(new Note(start + i * secondsPerBeat + secondsPerBeat / 2 * rng.Next(2),
                                    secondsPerBeat * 2, chord[rng.Next(3)] + up, 0.22 + 0.1 * rng.NextDouble()
                                        + (voice == Instrument.Harp ? 0.15 : 0), voice));
                    continue;
                }
                case "harp":
                {
                    // Harp op en neer; aan het einde een breed akkoord
                    if (last)
                    {
                        // The closing chord is spread from the root an octave down to the root an
                        // octave up, all held for 1.5 bars.
                        int[] arp = { chord[0] - 12, chord[0], chord[1], chord[2], chord[0] + 12 };
                        foreach (int n in arp)
                            notes.Add(new Note(start, bar * 1.5, n, 0.45));
                    }
                    else
                    {
                        // Eight eighths climb from the low root through the triad and come back
                        // down over the fifth and the third.
                        int[] harpUpDown = { chord[0] - 12, chord[2] - 12, chord[0], chord[1], chord[2], chord[0] + 12, chord[2], chord[1] };
                        // The first, lowest note is held for the whole bar and accented; the
                        // others last two beats and overlap.
                        for (int i = 0; i < 8; i++)
                            notes.Add(new Note(start + i * secondsPerBeat / 2,
                                i == 0 ? bar : secondsPerBeat * 2, harpUpDown[i],
                                (i == 0 ? 0.55 : 0.4) + 0.08 * rng.NextDouble()));
                    }
                    continue;
                }
                case "gospel":
                {
                    // Orgel met pianobas, kick op 1 en 3 en snare op 2 en 4
                    if (last)
                    {
                        // The last bar has a held bass, the closing chord and a single kick, and
                        // continue skips the groove.
                        notes.Add(new Note(start, bar * 1.5, low, 0.5));
                        EndChord(start, chord);
                        Hit(start, Kick, 0.7, 0.3);
                        continue;
                    }
                    // The piano bass plays the root two octaves down on beat 1 and the fifth two
                    // octaves down on beat 3, each held 1.5 beats.
                    notes.Add(new Note(start, secondsPerBeat * 1.5, low, 0.5, Instrument.Piano));
                    // Below, the piece's instrument plays the chord on each off-beat (0.5, 1.5,
                    // 2.5 and 3.5 beats), short at 0.4 beat.
                    notes.Add(new Note(start + 2 * secondsPerBeat, secondsPerBeat * 1.5, chord[2] - 24, 0.45, Instrument.Piano));
                    foreach (double offset in new[] { 0.5, 1.5, 2.5, 3.5 })
                        foreach (int n in chord)
                            notes.Add(new Note(start + offset * secondsPerBeat, secondsPerBeat * 0.4, n, 0.32));
                    Hit(start, Kick, 0.6, 0.3);
                    Hit(start + 2 * secondsPerBeat, Kick, 0.55, 0.3);
                    Hit(start + secondsPerBeat, Snare, 0.4, 0.3);
                    Hit(start + 3 * secondsPerBeat, Snare, 0.4, 0.3);
                    // The shaker plays every eighth, louder on the odd eighths between the beats.
                    for (int i = 0; i < 8; i++) Hit(start + i * secondsPerBeat / 2, Shaker, i % 2 == 0 ? 0.2 : 0.32, 0.08);
                    continue;
                }
                case "vrolijk":
                {
                    // Piano die op en neer huppelt, drums op 2 en 4
                    if (last)
                    {
                        // The closing chord plus the held bass, without drums.
                        EndChord(start, chord);
                        notes.Add(new Note(start, bar * 1.5, low, 0.5));
                        continue;
                    }
                    // Each beat starts with a bass note that alternates between the root and the
                    // fifth two octaves down, followed by the chord half a beat later.
                    for (int i = 0; i < 4; i++)
                    {
                        notes.Add(new Note(start + i * secondsPerBeat, secondsPerBeat * 0.45, i % 2 == 0 ? low : chord[2] - 24, 0.5));
                        foreach (int n in chord)
                            notes.Add(new Note(start + (i + 0.5) * secondsPerBeat, secondsPerBeat * 0.3, n, 0.3));
                    }
                    // Odd bar indexes add a line on the beats, an octave up, that steps through
                    // the triad starting at index bi % 3.
                    if (bi % 2 == 1)
                        for (int i = 0; i < 4; i++)
                            notes.Add(new Note(start + i * secondsPerBeat, secondsPerBeat * 0.5, chord[(i + bi) % 3] + 12, 0.32));
                    Hit(start + secondsPerBeat, Snare, 0.38, 0.3);
                    Hit(start + 3 * secondsPerBeat, Snare, 0.38, 0.3);
                    continue;
                }
                case "lofi":
                {
                    // Warm septiemakkoord met een zachte beat met swing
                    var c = Chord(p, p.Progression[bi], seventh: true);
                    // The bass is the chord root two octaves down, held almost the whole bar, even
                    // in the last bar.
                    notes.Add(new Note(start, bar * 0.95, c[0] - 24, 0.45));
                    if (last)
                    {
                        EndChord(start, c);
                        continue;
                    }
                    // The chord is rolled, with each note 10 ms after the previous one, and held
                    // 1.8 beats.
                    for (int i = 0; i < c.Length; i++)
                        notes.Add(new Note(start + 0.01 * i, secondsPerBeat * 1.8, c[i], 0.26));
                    // Het akkoord nog eens, net na tel drie, met swing
                    double pickup = secondsPerBeat / 2 * 0.62;
                    // The repeat starts at index 1, leaving the root to the bass.
                    for (int i = 1; i < c.Length; i++)
                        notes.Add(new Note(start + 2 * secondsPerBeat + pickup + 0.01 * i, secondsPerBeat * 1.2, c[i], 0.2));
                    // On odd bar indexes a random chord tone (any of the four) an octave up sounds
                    // on beat 4.
                    if (bi % 2 == 1) notes.Add(new Note(start + 3 * secondsPerBeat, secondsPerBeat, c[rng.Next(4)] + 12, 0.24));
                    Hit(start, Kick, 0.55, 0.3);
                    // The second kick falls on the same off-beat offset after beat 2. The shaker
                    // plays every beat and that offset after it, so the swing shows in the drums
                    // too.
                    Hit(start + secondsPerBeat + pickup, Kick, 0.4, 0.3);
                    Hit(start + secondsPerBeat, Snare, 0.32, 0.3);
                    Hit(start + 3 * secondsPerBeat, Snare, 0.32, 0.3);
                    for (int i = 0; i < 4; i++)
                    {
                        Hit(start + i * secondsPerBeat, Shaker, 0.22, 0.08);
                        Hit(start + i * secondsPerBeat + pickup, Shaker, 0.16, 0.08);
                    }
                    continue;
                }
                case "episch":
                {
                    // Groot en plechtig, met pauken; naar het einde steeds voller
                    notes.Add(new Note(start, bar * 1.05, low, 0.4 + 0.15 * progress));
                    foreach (int n in chord)
                        notes.Add(new Note(start, bar * 1.05, n, 0.22 + 0.12 * progress));
                    if (last)
                    {
                        // The last bar gets the closing chord on the piano, a long tom and a kick.
                        EndChord(start, chord, Instrument.Piano);
                        Hit(start, Tom, 0.9, 1.5);
                        Hit(start, Kick, 0.8, 0.3);
                    }
                    else
                    {
                        // Piano in octaven
                        for (int i = 0; i < 8; i++)
                            notes.Add(new Note(start + i * secondsPerBeat / 2, secondsPerBeat * 0.45,
                                (i % 2 == 0 ? chord[0] : chord[0] + 12) - 12, 0.3 + 0.1 * progress, Instrument.Piano));
                        // Toms on beat 1 and beat 3½ start at bar index 4 whatever the length. A
                        // second pair on beats 4 and 4½ starts halfway, and swells fill the bar
                        // before the middle and the next-to-last bar.
                        if (bi >= 4) { Hit(start, Tom, 0.6 + 0.3 * progress, 1); Hit(start + 2.5 * secondsPerBeat, Tom, 0.45 + 0.3 * progress, 1); }
                        if (bi >= bars / 2) { Hit(start + 3 * secondsPerBeat, Tom, 0.5 + 0.3 * progress, 0.6); Hit(start + 3.5 * secondsPerBeat, Tom, 0.5 + 0.3 * progress, 0.6); }
                        if (bi == bars / 2 - 1 || bi == bars - 2) Hit(start + 2 * secondsPerBeat, Swell, 0.6, 2 * secondsPerBeat);
                    }
                    continue;
                }
                default:
                {
                    // Rustig: lange akkoorden met de grondtoon eronder
                    notes.Add(new Note(start, bar * 1.05, low + 12, 0.4));
                    foreach (int n in chord) notes.Add(new Note(start, bar * 1.05, n, 0.28));
                    break;
                }
            }

            // Only the default pattern reaches this step. On odd bars other than the last it adds
            // the fifth an octave up, held slightly past the bar.
            if (bi % 2 == 1 && !last)
                notes.Add(new Note(start, bar * 1.05, chord[2] + 12, 0.18)); // lichte spanning halverwege
        }

        // The local functions below still capture notes and bar from the loop above.
        return notes;

        // Drum kind goes in the pitch field and the voice is Slagwerk, which makes Play hand the
        // note to PlayDrum.
        void Hit(double t, int kind, double velocity, double length = 0.3)
            => notes.Add(new Note(t, length, kind, velocity, Instrument.Slagwerk));

        // A closing chord: each note at velocity 0.4 for 1.5 bars, on the given voice or the
        // piece's own when null.
        void EndChord(double t, int[] c, Instrument? voice = null)
        {
            foreach (int n in c) notes.Add(new Note(t, bar * 1.5, n, 0.4, voice));
        }
    }

    // ---------- opslaan ----------

    private static async Task RenderAsync(List<Note> notes, Instrument instrument, string file, CancellationToken ct)
    {
        // The length is the latest note end plus a tail for ringing. For example, a piano piece
        // whose last note ends at 60 s gets 62.5 s.
        double total = notes.Max(n => n.Start + n.Length)
                       + (instrument is Instrument.Piano or Instrument.Harp
                           or Instrument.Sfeer or Instrument.Klokjes ? 2.5 : 1.5); // nog wat nalangen
        // The extra sample is a margin past the last moment: 62.5 s gives 2,756,251 samples.
        double sampleCount = total * Rate + 1;
        // The test is written as a negated <= so that NaN also throws, since any comparison with
        // NaN is false.
        if (!(sampleCount <= Array.MaxLength))
            throw new InvalidDataException("Dit stuk is te lang om als geluid te maken.");
        // The check above keeps this cast within the range that an array can hold.
        var left = new float[(int)sampleCount];
        var right = new float[left.Length];
        // Mixing runs on the thread pool as one loop, so notes are added to the buffers one after
        // another. Cancellation is checked before each note.
        await Task.Run(() =>
        {
            foreach (var note in notes)
            {
                ct.ThrowIfCancellationRequested();
                // A note's own Voice takes precedence over the piece instrument, so Compose can
                // mix piano, drums or bells into one render.
                Play(note, note.Voice ?? instrument, left, right);
            }
        }, ct);

        // The WAV and ffmpeg's m4a go into a fresh work folder, which the finally below deletes
        // with its contents, ignoring any error.
        var wav = Path.Combine(Paths.NewWorkFolder(), "muziek.wav");
        WriteWav(wav, left, right);
        // The echo is chosen by the main instrument only, so notes with another Voice share it.
        try
        {
            // Galm per instrument, dan een laagdoorlaat, luidheid normaliseren, begrenzen en uitfaden.
            string echo = instrument switch
            {
                Instrument.Orgel => "aecho=0.8:0.8:90|170|260|380:0.35|0.27|0.2|0.12",
                Instrument.Sfeer or Instrument.Klokjes => "aecho=0.8:0.85:110|230|370|520|700:0.4|0.32|0.25|0.18|0.12",
                Instrument.Gitaar => "aecho=0.8:0.7:50|95|160:0.25|0.17|0.1",
                Instrument.Harp => "aecho=0.8:0.8:80|160|250|360:0.32|0.24|0.16|0.1",
                _ => "aecho=0.8:0.75:70|130|210|320:0.3|0.22|0.15|0.09",
            };
            // ffmpeg reads the float WAV and writes 192 kbit/s AAC next to it. The fade starts 3 s
            // before the end and lasts 3 s; the "0" format rounds the start to whole seconds, so
            // 61.2 s gives st=58, and pieces under 3 s fade from 0.
            await Tools.RunAsync(Tools.Ffmpeg,
                ["-y", "-hide_banner", "-nostdin",
                    "-i", wav,
                    "-af", $"{echo},lowpass=f=9000,loudnorm=I=-16:TP=-1.5,alimiter=limit=0.84:level=false,afade=t=out:st={Math.Max(0, total - 3):0}:d=3",
                    "-c:a", "aac", "-b:a", "192k", Path.ChangeExtension(wav, ".m4a")], ct);
            // Only a finished file is moved to its place, so a cancelled or failed render leaves
            // nothing there to be reused.
            File.Move(Path.ChangeExtension(wav, ".m4a"), file, true);
        }
        finally { try { Directory.Delete(Path.GetDirectoryName(wav)!, true); } catch { } }
    }

    private static void Play(Note note, Instrument instrument, float[] left, float[] right)
    {
        // Drums and plucked strings have their own synthesis; everything else falls through to the
        // sum of sines below.
        if (instrument == Instrument.Slagwerk)
        {
            PlayDrum(note, left, right);
            return;
        }
        if (instrument is Instrument.Gitaar or Instrument.Harp)
        {
            PlayString(note, left, right, instrument == Instrument.Harp);
            return;
        }
        // Equal temperament from MIDI pitch: 69 is 440 Hz, and 60 gives 440 × 2^(-9/12) ≈ 261.6
        // Hz.
        double frequency = 440 * Math.Pow(2, (note.Pitch - 69) / 12.0);
        // The start sample is truncated, so a note at 1.5 s starts at sample 66150.
        int i0 = (int)(note.Start * Rate);
        double release = instrument switch
        {
            Instrument.Piano => 0.4,    // uitklingen, als op de pedaal
            Instrument.Orgel => 0.12,
            Instrument.Sfeer => 1.5,
            Instrument.Klokjes => 0.0,  // klokje dooft zelf uit
            _ => 0.6,
        };
        // Bells always render 3 s whatever the note length. Other instruments render the note plus
        // release, so a 1 s piano note renders 1.4 s.
        int total = instrument == Instrument.Klokjes
            ? (int)(3.0 * Rate)
            : (int)((note.Length + release) * Rate);

        // Pitch 60 is centred. Pitch 84 and above reach pan 0.5, giving left × 0.5 and right ×
        // 1.5; pitch 36 and below get the reverse.
        double pan = Math.Clamp((note.Pitch - 60) / 48.0, -0.5, 0.5);

        (double ratio, double level)[] partials = instrument switch
        {
            Instrument.Orgel => new[] { (1.0, 1.0), (2.0, 0.55), (3.0, 0.3), (4.0, 0.25), (6.0, 0.12), (8.0, 0.08) },
            Instrument.Strijkers => Enumerable.Range(1, 10).Select(n => ((double)n, 0.9 / n)).ToArray(), // zaag: klanken recht en fel
            Instrument.Sfeer => Enumerable.Range(1, 9).Select(n => ((double)n, 1.0 / Math.Pow(n, 1.5))).ToArray(),
            Instrument.Klokjes => new[] { (1.0, 1.0), (2.0, 0.45), (3.0, 0.2), (4.16, 0.22), (5.43, 0.1) },
            _ => Enumerable.Range(1, 8).Select(n => ((double)n, 1.0 / Math.Pow(n, 1.4))).ToArray(),
        };
        // Slightly sharp and flat copies of every partial; their beating against each other
        // thickens strings, pad and piano.
        double[] detunes = instrument switch
        {
            Instrument.Strijkers => new[] { 1 - 0.003, 1.0, 1 + 0.003 },
            Instrument.Sfeer => new[] { 1 - 0.006, 1.0, 1 + 0.006 },
            Instrument.Piano => new[] { 1 - 0.0005, 1 + 0.0005 },
            _ => new[] { 1.0 },
        };

        // Samples that would fall past the buffer end are dropped.
        for (int n = 0; n < total && i0 + n < left.Length; n++)
        {
            double t = n / (double)Rate;
            // Each envelope starts at 0 and rises linearly over its attack: 5 ms piano, 30 ms
            // organ, 1.2 s pad, 2 ms bells, 0.35 s otherwise. The piano fades exponentially after
            // the note ends; organ, pad and the rest fall linearly to 0 over release.
            double amp = instrument switch
            {
                Instrument.Piano => Math.Min(1, t / 0.005) * Math.Exp(-t * 1.1)
                                    * (t > note.Length ? Math.Exp(-(t - note.Length) / 0.12) : 1),
                Instrument.Orgel => Math.Min(1, t / 0.03) * (t > note.Length ? Math.Max(0, 1 - (t - note.Length) / release) : 1),
                Instrument.Sfeer => Math.Min(1, t / 1.2) * (t > note.Length ? Math.Max(0, 1 - (t - note.Length) / release) : 1),
                // Klokjes: snelle aanslag, daarna langzaam uitsterven
                Instrument.Klokjes => Math.Min(1, t / 0.002) * Math.Exp(-t * 1.6),
                _ => Math.Min(1, t / 0.35) * (t > note.Length ? Math.Max(0, 1 - (t - note.Length) / release) : 1),
            };
            // The t > 0.05 guard is needed because every envelope is 0 at t = 0. After that, once
            // the note is inaudible, its remaining samples are skipped.
            if (amp < 0.0001 && t > 0.05) break;
            // Vibrato scales the frequency itself. The strings' vibrato fades in over the first
            // 0.5 s.
            double vibrato = instrument switch
            {
                Instrument.Strijkers => 1 + 0.004 * Math.Sin(2 * Math.PI * 5.2 * t) * Math.Min(1, t / 0.5),
                Instrument.Orgel => 1 + 0.0015 * Math.Sin(2 * Math.PI * 6 * t),
                Instrument.Sfeer => 1 + 0.002 * Math.Sin(2 * Math.PI * 0.3 * t),
                _ => 1.0,
            };

            double sample = 0;
            foreach (var detune in detunes)
                foreach (var (ratio, level) in partials)
                {
                    double f = frequency * ratio * detune * vibrato;
                    // Partials above 16 kHz are left out, so high notes play with fewer partials.
                    if (f > 16000) continue;
                    // Piano and bell partials decay faster the higher they are; the piano's second
                    // partial decays at 1.6 per second.
                    double decay = instrument switch
                    {
                        Instrument.Piano => Math.Exp(-t * 0.8 * ratio),
                        Instrument.Klokjes => Math.Exp(-t * 1.5 * ratio),
                        Instrument.Sfeer => ratio <= 2 ? 1 : Math.Min(1, t / (0.8 * ratio)), // hogere boventonen zwellen langzaam aan
                        _ => 1.0,
                    };
                    // Each partial is a sine at its own frequency, weighted by its level and
                    // decay.
                    sample += level * decay * Math.Sin(2 * Math.PI * f * t);
                }
            // Dividing by the number of detuned copies keeps three copies as loud as one, and
            // velocity scales the whole note.
            sample *= amp * note.Velocity / detunes.Length * 0.12;
            // Samples are added rather than set, so overlapping notes mix in the buffers.
            left[i0 + n] += (float)(sample * (1 - pan));
            right[i0 + n] += (float)(sample * (1 + pan));
        }
    }

    /// <summary>Gitaar en harp: een snaar trillen, met de hand gesynthetiseerd.</summary>
    private static void PlayString(Note note, float[] left, float[] right, bool harp = false)
    {
        double frequency = 440 * Math.Pow(2, (note.Pitch - 69) / 12.0);
        int i0 = (int)(note.Start * Rate);
        // The delay line is one period long and at least 2 samples: pitch 69 gives 44100/440 ≈ 100
        // samples, pitch 40 about 535.
        int period = Math.Max(2, (int)Math.Round(Rate / frequency));
        // Seeded from the start sample and the pitch, so a note at the same time and pitch gets
        // the same noise burst in every render.
        var random = new Random(i0 ^ note.Pitch); // plukruis per toon hetzelfde

        // Karplus-Strong: een periode aan ruis rond die steeds wordt uitgemiddeld
        var table = new double[period];
        // The noise passes through one-pole smoothing; the harp keeps more of each new value,
        // which leaves more high content in its attack.
        double prev = 0;
        for (int n = 0; n < period; n++)
        {
            double white = random.NextDouble() * 2 - 1;
            prev = (harp ? 0.25 * prev + 0.75 * white : 0.5 * prev + 0.5 * white); // harp: helderdere aanslag
            table[n] = prev;
        }
        // Harp klinkt lang na; gitaar dooft sneller uit in de hogere tonen
        double keep = harp ? 0.9985 : note.Pitch < 52 ? 0.998 : 0.996;
        // After the note ends, the output is damped exponentially with this time constant.
        double release = harp ? 0.6 : 0.03; // harp laat lang naklinken
        // The guitar renders 0.08 s past its note and the harp 1.5 s.
        int total = (int)((note.Length + (harp ? 1.5 : 0.08)) * Rate);

        // The harp spreads wider: its pan reaches ±0.5 at 15 semitones from middle C, the guitar's
        // at 20.
        double pan = Math.Clamp((note.Pitch - 60) / (harp ? 30.0 : 40.0), -0.5, 0.5);
        int index = 0;
        for (int n = 0; n < total && i0 + n < left.Length; n++)
        {
            double t = n / (double)Rate;
            // Each sample reads the current table value, then replaces it with keep times the
            // average of itself and the next value. Every pass around the table therefore loses
            // highs and level; with keep 0.996 about 0.4% per period.
            int next = (index + 1) % period;
            double sample = table[index];
            table[index] = keep * 0.5 * (table[index] + table[next]);
            index = next;
            // Until the note ends this factor is 1; after it, the factor falls as exp(-(t -
            // Length) / release).
            double dempen = t > note.Length ? Math.Exp(-(t - note.Length) / release) : 1;
            double output = sample * dempen * note.Velocity * 0.22;
            left[i0 + n] += (float)(output * (1 - pan));
            right[i0 + n] += (float)(output * (1 + pan));
        }
    }

    /// <summary>Slagwerk: kick, snare, shaker, tom of swell, met de hand gesynthetiseerd.</summary>
    private static void PlayDrum(Note note, float[] left, float[] right)
    {
        int i0 = (int)(note.Start * Rate);
        // Seeded like PlayString, so each hit keeps its noise from render to render.
        var random = new Random(i0 ^ note.Pitch);
        // Kick, snare and shaker have fixed lengths, the tom lasts at least 0.8 s, and the swell
        // uses the note's own length.
        double length = note.Pitch switch { Kick => 0.45, Snare => 0.3, Shaker => 0.12, Tom => Math.Max(0.8, note.Length), _ => note.Length };
        double pan = note.Pitch == Shaker ? 0.25 : 0;
        // phase drives the tones of kick, snare and tom; noiseLow is the snare's smoothed noise;
        // prevNoise keeps the last noise value for hiss.
        double phase = 0, noiseLow = 0, prevNoise = 0;
        int total = (int)(length * Rate);
        for (int n = 0; n < total && i0 + n < left.Length; n++)
        {
            double t = n / (double)Rate;
            double white = random.NextDouble() * 2 - 1;
            // hiss is the difference between successive noise values, a simple high-pass used by
            // shaker and swell.
            double hiss = white - prevNoise; prevNoise = white;
            double sample;
            switch (note.Pitch)
            {
                case Kick:
                    // The kick's pitch glides from 123 Hz down to 48 Hz. Adding to phase per
                    // sample keeps the sine continuous while the frequency changes.
                    phase += 2 * Math.PI * (48 + 75 * Math.Exp(-t * 28)) / Rate;
                    sample = Math.Sin(phase) * Math.Exp(-t * 7) * 1.0;
                    break;
                case Snare:
                    // A 185 Hz tone that fades quickly, under smoothed noise.
                    phase += 2 * Math.PI * 185 / Rate;
                    noiseLow = 0.6 * noiseLow + 0.4 * white;
                    sample = noiseLow * Math.Exp(-t * 16) * 0.45 + Math.Sin(phase) * Math.Exp(-t * 25) * 0.3;
                    break;
                case Shaker:
                    sample = hiss * Math.Min(1, t / 0.01) * Math.Exp(-t * 40) * 0.25;
                    break;
                case Tom:
                    // The tom glides from 100 Hz down to 70 Hz, with a brief noise click at the
                    // start.
                    phase += 2 * Math.PI * (70 + 30 * Math.Exp(-t * 10)) / Rate;
                    sample = Math.Sin(phase) * Math.Exp(-t * 3.2) * 0.9 + white * Math.Exp(-t * 60) * 0.2;
                    break;
                default:
                    // Swell: aanzwellende ruis die vlak voor het einde wegvalt
                    double x = t / length;
                    // x² rises from 0 to 1 over the length, and the last factor pulls the sound to
                    // 0 at the very end: with 10 ms left it is 1 - e^-0.6 ≈ 0.45.
                    sample = hiss * x * x * 0.18 * (1 - Math.Exp(-(length - t) * 60));
                    break;
            }
            // Velocity and a common 0.3 set the level of every drum kind.
            sample *= note.Velocity * 0.3;
            left[i0 + n] += (float)(sample * (1 - pan));
            right[i0 + n] += (float)(sample * (1 + pan));
        }
    }

    /// <summary>
    /// Writes a 44-byte WAV header followed by interleaved stereo float samples.
    /// </summary>
    private static void WriteWav(string file, float[] left, float[] right)
    {
        using var f = new BinaryWriter(File.Create(file));
        int samples = left.Length;
        // The RIFF size is 36 plus the data bytes, and each stereo frame takes 8 bytes, so one
        // second is 352,800 data bytes.
        f.Write("RIFF"u8); f.Write(36 + samples * 8);
        f.Write("WAVE"u8); f.Write("fmt "u8); f.Write(16);
        // Format 3 is IEEE float, with two channels and a byte rate of Rate × 8.
        f.Write((short)3); f.Write((short)2); f.Write(Rate); f.Write(Rate * 8);
        // Block align 8 (one stereo frame) and 32 bits per sample.
        f.Write((short)8); f.Write((short)32);
        f.Write("data"u8); f.Write(samples * 8);
        // Samples are written as mixed, with no clipping; level is set afterwards by the loudnorm
        // and alimiter stages in ffmpeg.
        for (int n = 0; n < samples; n++) { f.Write(left[n]); f.Write(right[n]); }
    }

    /// <summary>De stemmingen waarin de muziekstukken zijn ingedeeld.</summary>
    public static readonly string[] Tags = { "Rustig", "Hoopvol", "Blij", "Dromerig", "Episch", "Plechtig", "Ernstig" };

    // ---------- Publieke muziekstukken ----------

    public static readonly IReadOnlyList<MusicPiece> Pieces = new MusicPiece[]
    {
        // Hymne-stijl: rustig en plechtig, voor bezinning
        new("Stille tijd", "Rustig, voor bezinning en een persoonlijk woord", "Rustig", Instrument.Piano,
            "arpeggio", 0, false, 66, new[] {
                1, 5, 6, 4, 1, 5, 4, 4, 6, 4, 1, 5, 6, 4, 5, 1 }),
        new("Gebed", "Zacht en open, voor gebed", "Rustig", Instrument.Strijkers,
            "pad", 2, false, 54, new[] {
                1, 6, 4, 5, 1, 6, 2, 5, 4, 1, 6, 5, 4, 4, 5, 1 }),
        // Hoopvol: helder en stijgend, voor een bemoediging of goed nieuws
        new("Hoop", "Licht en hoopvol, voor een bemoediging", "Hoopvol", Instrument.Piano,
            "arpeggio", 7, false, 76, new[] {
                6, 4, 1, 5, 6, 4, 1, 5, 4, 5, 6, 1, 4, 5, 1, 1 }),
        new("Lofprijzing", "Vol en plechtig, als in de kerk", "Plechtig", Instrument.Orgel,
            "koraal", 5, false, 80, new[] {
                1, 4, 5, 1, 6, 2, 5, 1, 4, 1, 2, 5, 1, 4, 5, 1 }),
        new("Bezinning", "Ernstig en stil, voor een moeilijk onderwerp", "Ernstig", Instrument.Strijkers,
            "pad", 9, true, 58, new[] {
                1, 6, 3, 7, 1, 6, 4, 5, 1, 6, 3, 7, 4, 5, 1, 1 }),
        new("Vrede", "Warm en kalm, voor troost", "Rustig", Instrument.Piano,
            "breed", 3, false, 60, new[] {
                1, 3, 4, 5, 1, 3, 4, 4, 6, 4, 1, 5, 1, 3, 4, 1 }),
        // Hoog en fel voor juichende momenten
        new("Feestelijk", "Blij en ritmisch, voor goed nieuws", "Blij", Instrument.Orgel,
            "arpeggio", 0, false, 100, new[] {
                1, 4, 5, 6, 4, 1, 5, 5, 1, 4, 5, 6, 4, 5, 1, 1 }),
        new("Herder", "Zacht wiegend, voor psalmen en verhalen", "Rustig", Instrument.Piano,
            "wiegend", 2, false, 72, new[] {
                1, 4, 1, 5, 1, 4, 5, 1, 6, 4, 1, 5, 4, 1, 5, 1 }),
        new("Aanbidding", "Breed en groeiend, voor lofprijzing", "Hoopvol", Instrument.Strijkers,
            "pad", 4, false, 64, new[] {
                1, 5, 6, 4, 1, 5, 4, 4, 1, 5, 6, 4, 4, 5, 1, 1 }),
        new("Avondstilte", "Rustig orgel, voor de avond", "Plechtig", Instrument.Orgel,
            "pad", 10, false, 52, new[] {
                1, 6, 4, 5, 1, 4, 5, 1, 6, 2, 5, 1, 4, 5, 1, 1 }),
        // Opbouwend en verheffend: voor een woord van bemoediging
        new("Opwekking", "Modern en groeiend, zoals aanbidding van nu", "Hoopvol", Instrument.Sfeer,
            "opbouw", 2, false, 72, new[] {
                1, 5, 6, 4, 1, 5, 6, 4, 1, 5, 6, 4, 1, 5, 4, 1 }, "Sfeer, piano en slagwerk"),
        // Akoestische gitaar en licht slagwerk
        new("Ochtendlicht", "Akoestische gitaar, licht en hoopvol", "Hoopvol", Instrument.Gitaar,
            "picking", 7, false, 84, new[] {
                1, 4, 6, 5, 1, 4, 5, 5, 6, 4, 1, 5, 1, 4, 5, 1 }),
        new("Kampvuur", "Blij en eenvoudig, als samen zingen", "Blij", Instrument.Gitaar,
            "strum", 0, false, 96, new[] {
                1, 5, 6, 4, 1, 5, 4, 5, 1, 5, 6, 4, 4, 5, 1, 1 }, "Gitaar en shaker"),
        new("Dromen", "Dromerig en open, voor een vers of een stil moment", "Dromerig", Instrument.Sfeer,
            "ambient", 4, false, 58, new[] {
                1, 4, 6, 4, 1, 4, 5, 4, 1, 4, 6, 4, 4, 5, 1, 1 }, "Sfeer en klokjes"),
        new("Zegen", "Warm en zwevend, voor een zegenbede", "Dromerig", Instrument.Sfeer,
            "breed", 5, false, 56, new[] {
                1, 3, 4, 1, 6, 4, 5, 5, 1, 3, 4, 1, 4, 5, 1, 1 }, "Sfeer en piano"),
        new("Overwinning", "Episch en krachtig, voor een sterke boodschap", "Episch", Instrument.Strijkers,
            "episch", 9, true, 88, new[] {
                1, 6, 3, 7, 1, 6, 3, 7, 6, 7, 1, 1, 6, 7, 3, 3 }, "Strijkers, piano en pauken"),
        new("Studiebeat", "Rustige beat, voor jongeren en bijbelstudie", "Rustig", Instrument.Piano,
            "lofi", 5, false, 72, new[] {
                2, 5, 1, 6, 2, 5, 1, 1, 4, 3, 6, 2, 2, 5, 1, 1 }, "Piano en zachte beat"),
        new("Speeldoos", "Lief en klein, voor kinderen en Kerst", "Dromerig", Instrument.Klokjes,
            "wiegend", 0, false, 80, new[] {
                1, 4, 1, 5, 1, 4, 5, 1, 6, 4, 1, 5, 4, 1, 5, 1 }, "Klokjes"),
        new("Psalm", "Harp, zoals David speelde, voor psalmen", "Rustig", Instrument.Harp,
            "harp", 2, false, 70, new[] {
                1, 4, 1, 5, 6, 4, 5, 1, 1, 4, 6, 5, 4, 1, 5, 1 }),
        new("Stilte", "Bijna niets, voor gebed of een stille tekst", "Rustig", Instrument.Sfeer,
            "ambientharp", 7, false, 54, new[] {
                1, 4, 1, 4, 6, 4, 1, 5, 1, 4, 1, 4, 6, 5, 1, 1 }, "Sfeer en harp"),
        new("Morgenrood", "Gitaar en sfeerklank die groeien, voor een nieuw begin", "Hoopvol", Instrument.Sfeer,
            "opbouwgitaar", 9, false, 76, new[] {
                1, 5, 6, 4, 1, 5, 4, 4, 1, 5, 6, 4, 4, 5, 1, 1 }, "Sfeer, gitaar en slagwerk"),
        new("Gospel", "Orgel met een beat, blij en vol", "Blij", Instrument.Orgel,
            "gospel", 5, false, 92, new[] {
                1, 4, 1, 5, 1, 4, 5, 1, 4, 4, 1, 6, 2, 5, 1, 1 }, "Orgel en beat"),
        new("Vreugde", "Huppelende piano met klappen", "Blij", Instrument.Piano,
            "vrolijk", 0, false, 108, new[] {
                1, 4, 5, 1, 6, 4, 5, 5, 1, 4, 5, 6, 4, 5, 1, 1 }, "Piano en klappen"),
        new("Doorbraak", "Groot en hoopvol, voor een getuigenis", "Episch", Instrument.Strijkers,
            "episch", 0, false, 96, new[] {
                6, 4, 1, 5, 6, 4, 1, 5, 4, 5, 6, 6, 4, 5, 1, 1 }, "Strijkers, piano en pauken"),
        new("Getsemane", "Donker en stil, voor lijden en Goede Vrijdag", "Ernstig", Instrument.Strijkers,
            "breed", 4, true, 50, new[] {
                1, 6, 4, 5, 1, 6, 7, 5, 6, 4, 1, 5, 6, 7, 1, 1 }, "Strijkers en piano"),
        new("Verwachting", "Plechtig orgel in mineur, voor Advent", "Plechtig", Instrument.Orgel,
            "koraal", 2, true, 66, new[] {
                1, 4, 5, 1, 6, 3, 7, 3, 6, 4, 5, 1, 4, 1, 5, 1 }),
    };

    // ---------- noten en MIDI ----------

    /// <summary>
    /// Eén noot: begin en duur in seconden, MIDI-toonhoogte, sterkte en eventueel een eigen instrument.
    /// </summary>
    public readonly record struct Note(double Start, double Length, int Pitch, double Velocity, Instrument? Voice = null);

    /// <summary>Een MIDI-bestand lezen in noten met tijd in seconden.</summary>
    private static class Midi
    {
        /// <summary>
        /// Reads all tracks into one event list, sorts it by tick, then walks it with the tempo in
        /// force to turn note on/off pairs into notes with times in seconds.
        /// </summary>
        public static List<Note> Read(string file)
        {
            var data = File.ReadAllBytes(file);
            int pos = 0;
            // The test is written as pos > Length - count so that a large count cannot overflow
            // the sum. A negative count, such as a length whose top bit is set and reads as a
            // negative Int32, fails as well.
            void Need(int count)
            {
                if (count < 0 || pos < 0 || pos > data.Length - count)
                    throw new InvalidDataException("Dit MIDI-bestand is beschadigd of onvolledig.");
            }
            string Tag() { Need(4); var t = System.Text.Encoding.ASCII.GetString(data, pos, 4); pos += 4; return t; }
            // MIDI stores its numbers big-endian.
            int Int32() { Need(4); int v = data[pos] << 24 | data[pos + 1] << 16 | data[pos + 2] << 8 | data[pos + 3]; pos += 4; return v; }
            int Int16() { Need(2); int v = data[pos] << 8 | data[pos + 1]; pos += 2; return v; }
            int Byte() { Need(1); return data[pos++]; }
            // Each byte gives 7 bits, and a set high bit means another byte follows. For example,
            // 0x81 0x00 gives 128; four bytes allow 28 bits.
            int VarLength()
            {
                // Getal met variabele lengte: hoogstens vier bytes
                int v = 0, b, count = 0;
                do
                {
                    if (++count > 4) throw new InvalidDataException("Dit MIDI-bestand is beschadigd of onvolledig.");
                    b = Byte(); v = v << 7 | (b & 0x7F);
                } while ((b & 0x80) != 0);
                return v;
            }

            if (Tag() != "MThd") throw new InvalidDataException("Dit is geen MIDI-bestand.");
            int headerLength = Int32();
            // The format word is read and ignored, so every MTrk chunk is read the same way.
            Int16(); int tracks = Int16(); int division = Int16();
            // Jumps past any header bytes beyond the six fields read above.
            pos = 8 + headerLength;
            if ((division & 0x8000) != 0) throw new InvalidDataException("Dit soort MIDI-bestand (SMPTE-tijd) wordt niet ondersteund.");
            // division is the number of ticks per quarter note and divides the tick length below,
            // so 0 is rejected.
            if (division == 0) throw new InvalidDataException("Dit MIDI-bestand is beschadigd of onvolledig.");

            // (tick, soort: 0 uit, 1 aan, 2 tempo; kanaal, toonhoogte, sterkte, tempo)
            var events = new List<(long Tick, int What, int Channel, int Pitch, int Velocity, int Tempo)>();
            // Stops at the declared track count, at the end of the data, or at the first chunk
            // that isn't MTrk.
            for (int trackIndex = 0; trackIndex < tracks && pos < data.Length; trackIndex++)
            {
                if (Tag() != "MTrk") break;
                int trackLength = Int32();
                Need(trackLength);
                // end is the chunk boundary; the Need above ensures it lies within the data.
                int end = pos + trackLength;
                // The tick and the running status restart for each track, because delta times
                // count from the track's own start.
                long tick = 0; int status = 0;
                while (pos < end)
                {
                    long delta = VarLength();
                    tick += delta;
                    Need(1);
                    if ((data[pos] & 0x80) != 0) status = data[pos++]; // nieuwe statusbyte; anders herhaling van vorige
                    int type = status & 0xF0, channel = status & 0x0F;
                    if (status == 0xFF) // metabericht
                    {
                        int what = Byte(); int length = VarLength();
                        Need(length);
                        // Set Tempo holds microseconds per quarter note in three bytes and is
                        // stored as kind 2.
                        if (what == 0x51 && length == 3) events.Add((tick, 2, 0, 0, 0, data[pos] << 16 | data[pos + 1] << 8 | data[pos + 2])); // tempo
                        pos += length;
                    }
                    else if (status == 0xF0 || status == 0xF7) { int length = VarLength(); Need(length); pos += length; }
                    else if (type == 0x80 || type == 0x90) { int note = Byte(); int velocity = Byte(); events.Add((tick, type == 0x90 && velocity > 0 ? 1 : 0, channel, note, velocity, 0)); }
                    else { int skip = (type == 0xC0 || type == 0xD0) ? 1 : 2; Need(skip); pos += skip; } // instrument, of pitchbend etc.
                }
                // Jumps to the chunk end even if the last event read past it.
                pos = end;
            }
            // Ties on the same tick sort tempo (2) first, then note-off (0), then note-on (1). A
            // tempo change takes effect before notes at its tick, and a note that ends and
            // restarts at the same pitch on one tick is closed by its off before the on starts
            // the new one.
            static int Order(int what) => what == 2 ? -1 : what;
            events.Sort((x, y) => x.Tick != y.Tick ? x.Tick.CompareTo(y.Tick) : Order(x.What).CompareTo(Order(y.What)));

            var notes = new List<Note>();
            // Notes that are still sounding, keyed by channel and pitch, with their start time and
            // velocity.
            var pending = new Dictionary<(int, int), (double Start, int Velocity)>();
            // Before any tempo event, 0.5 s per quarter note (120 bpm) applies. With division 480
            // one tick is about 1.04 ms, and 480 ticks make 0.5 s.
            double seconds = 0, perTick = 0.5 / division;
            long lastTick = 0;
            foreach (var e in events)
            {
                // Time advances with the tempo in force before this event, so a tempo change only
                // affects later ticks.
                seconds += (e.Tick - lastTick) * perTick; lastTick = e.Tick;
                if (e.What == 2) perTick = e.Tempo / 1e6 / division;
                else if (e.Channel != 9) // slagwerkkanaal overslaan
                {
                    // Any off or on closes the note sounding on that channel and pitch, so an on
                    // for a key that is already sounding ends the old note there. Lengths are at
                    // least 0.05 s, and velocity 0–127 maps to 0.25–0.75, so 64 gives about 0.50.
                    if (pending.Remove((e.Channel, e.Pitch), out var started))
                        notes.Add(new Note(started.Start, Math.Max(0.05, seconds - started.Start), e.Pitch, 0.25 + 0.5 * started.Velocity / 127.0));
                    // Only a note-on opens a new note; a note-off with nothing sounding adds
                    // nothing.
                    if (e.What == 1) pending[(e.Channel, e.Pitch)] = (seconds, e.Velocity);
                }
            }
            // A note whose on is never followed by an off or on at the same key is not added.
            return notes;
        }
    }
}
