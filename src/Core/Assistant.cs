/*
 * Turns a transcribed word list into publishing material with a local GGUF language model: titles,
 * descriptions and hashtags, suggested short clips, and YouTube chapters. Sentences groups words
 * into numbered sentences, which the clip and chapter searches use as their units. Each public
 * task builds a Dutch system and user prompt, passes it to AskAsync, and parses the free-form
 * answer with the regexes at the end, dropping lines that do not fit. AskAsync loads the model
 * afresh on each call. The only shared state is logMuted and LastAnswer.
 */
using System.Text;
using System.Text.RegularExpressions;
using LLama;
using LLama.Common;
using LLama.Native;
using LLama.Sampling;

namespace BeeldKist.Core;

public static partial class Assistant
{
    /// <summary>
    /// Collects every .gguf file in those ModelFinder.Folders that exist and returns null when
    /// there is none; AskAsync calls this on every request, so a model added later is found without
    /// a restart.
    /// </summary>
    public static string? FindModel()
    {
        var names = ModelFinder.Folders.Where(Directory.Exists).SelectMany(f => Directory.EnumerateFiles(f, "*.gguf")).ToList();

        // Prefereer Gemma 3 4B, anders het eerste model dat er is.
        return names.FirstOrDefault(n => Path.GetFileName(n).Contains("gemma-3-4b", StringComparison.OrdinalIgnoreCase))
               ?? names.FirstOrDefault();
    }

    /// <summary>
    /// Set by the first AskAsync once it has installed an empty native log callback, so the
    /// callback is installed only once per process.
    /// </summary>
    private static bool logMuted;

    /// <summary>Verdeelt woorden in korte zinnen. Komma's tellen niet mee; een lange pauze of veertig woorden sluit een zin wel af.</summary>
    public static List<Sentence> Sentences(IReadOnlyList<Word> words)
    {
        var sentences = new List<Sentence>();
        var startAt = 0;
        for (var i = 0; i < words.Count; i++)
        {
            var word = words[i];
            // A word closes a sentence when it ends in '.', '?' or '!', when the next word starts
            // more than 1.2 s after it, when it is the 41st word since startAt (i - startAt
            // reaches 40), or when it is the last word.
            var endsSentence = word.Text.EndsWith('.') || word.Text.EndsWith('?') || word.Text.EndsWith('!')
                               || (i + 1 < words.Count && words[i + 1].Start - word.End > TimeSpan.FromSeconds(1.2))
                               || i - startAt >= 40 || i == words.Count - 1;
            if (!endsSentence) continue;

            // Filler words are left out of the text only, so a sentence of nothing but fillers
            // gets empty text while its indexes and times still cover them.
            var text = string.Join(" ", words.Skip(startAt).Take(i - startAt + 1).Where(x => !CutPlanner.IsFiller(x.Text)).Select(x => x.Text));
            // Numbers are 1-based because the clip prompt shows them and the model answers with
            // them.
            sentences.Add(new Sentence(sentences.Count + 1, startAt, i, words[startAt].Start, word.End, text));
            startAt = i + 1;
        }
        return sentences;
    }

    /// <summary>Titel, beschrijving en hashtags.</summary>
    public static async Task<PublishTexts> WriteTextsAsync(IReadOnlyList<Word> words, bool youtube, IReadOnlyList<Chapter>? chapters, CancellationToken ct = default)
    {
        // Alleen wat er straks te horen is: geknipte woorden tellen niet mee.
        var text = Limit(string.Join(" ", words.Where(w => !w.Removed).Select(w => w.Text)), 9000);

        var system =
            "Je helpt een christelijke maker van korte video's (TikTok: @voorbeeldmaker, website: voorbeeldkanaal.example). " +
            "Je schrijft in helder, warm Nederlands, zonder overdrijving, clickbait of emoji-regen. Bijbels trouw. " +
            "Noem nooit een naam of titel van de spreker (zoals pastoor, dominee of predikant), tenzij die letterlijk in de tekst staat; schrijf liever over wat er gezegd wordt.";

        var user = new StringBuilder();
        user.AppendLine(youtube
            ? "Schrijf voor deze YouTube-video een titel (hooguit 70 tekens), een beschrijving van 3 tot 5 zinnen en 5 hashtags."
            : "Schrijf voor deze TikTok-video een pakkende titel (hooguit 60 tekens), een beschrijving van 1 of 2 zinnen en 5 hashtags.");
        // These labels are what Field looks for below, so the names here and in the Field calls
        // must match.
        user.AppendLine("Antwoord precies in deze vorm, zonder iets anders:");
        user.AppendLine("TITEL: ...");
        user.AppendLine("BESCHRIJVING: ...");
        user.AppendLine("HASHTAGS: #... #... #... #... #...");
        user.AppendLine();
        user.AppendLine("Wat er in de video gezegd wordt:");
        user.AppendLine(text);

        var answer = await AskAsync(system, user.ToString(), 400, ct);
        var texts = new PublishTexts
        {
            Title = Field(answer, "TITEL").Trim('"', ' '),
            Description = Field(answer, "BESCHRIJVING"),
            Hashtags = string.Join(" ", HashtagPattern().Matches(Field(answer, "HASHTAGS")).Select(m => m.Value).Distinct().Take(8)),
        };
        if (texts.Hashtags.Length == 0) texts.Hashtags = "#geloof #bijbel #jezus #christelijk #hoop";

        // Chapters are added only for YouTube when there are three or more, one "m:ss Title" line
        // each.
        if (youtube && chapters is { Count: >= 3 })
            texts.Description += "\n\n" + string.Join("\n", chapters.Select(c => $"{Clock(c.Start)} {c.Title}"));

        return texts;
    }

    /// <summary>
    /// Vraagt het model om de sterkste momenten uit een lange preek. De antwoorden worden opgeschoond tot hele zinnen, en te kort of te lang afgeknipt.
    /// </summary>
    public static async Task<List<ClipSuggestion>> FindClipsAsync(IReadOnlyList<Word> words, int count, CancellationToken ct = default)
    {
        var sentences = Sentences(words);
        // With fewer than four sentences the model is not called at all.
        if (sentences.Count < 4) return [];

        var system = "Je bent redacteur van korte christelijke video's. Je kiest de sterkste momenten uit een preek of bijbelstudie.";
        var user = new StringBuilder();
        user.AppendLine($"Hieronder staan de zinnen van een opname, genummerd, met de tijd. Kies de {count} beste stukken voor TikTok.");
        user.AppendLine("Een goed stuk: duurt 25 tot 60 seconden, begint met een sterke zin of vraag, is zonder de rest te begrijpen, en eindigt met een afgeronde gedachte. Kies stukken verspreid over de hele opname, niet alleen uit het begin.");
        user.AppendLine("Antwoord met één regel per stuk, precies zo: van-tot | korte titel | waarom");
        user.AppendLine("Voorbeeld: 12-19 | Waarom God je niet loslaat | sterke belofte met bijbeltekst");
        user.AppendLine();
        // Each line reads like "12. [3:05] text".
        foreach (var s in sentences) user.AppendLine($"{s.Number}. [{Clock(s.Start)}] {s.Text}");

        // Truncation to 30000 characters can drop the later sentences. The answer budget grows
        // with count, for example 5 clips give 600 tokens.
        var answer = await AskAsync(system, Limit(user.ToString(), 30000), 120 * count, ct);

        var found = new List<ClipSuggestion>();
        foreach (var line in answer.Split('\n'))
        {
            var m = ClipLine().Match(line);
            if (!m.Success) continue;
            var first = int.Parse(m.Groups[1].Value);
            var last = int.Parse(m.Groups[2].Value);
            // Numbers outside 1..sentences.Count, or a reversed range, are skipped.
            if (first < 1 || last < first || last > sentences.Count) continue;

            var range = FitClip(sentences, first - 1, last - 1);
            // The model's earlier lines win, and a later suggestion that overlaps an accepted clip
            // is dropped.
            if (found.Any(f => Overlaps(f.Range, range))) continue;

            found.Add(new ClipSuggestion { Title = m.Groups[3].Value.Trim().Trim('"'), Range = range, Why = m.Groups[4].Value.Trim() });
            if (found.Count >= count) break;
        }
        // Returned in recording order, whatever order the model used.
        return found.OrderBy(c => c.Range.Start).ToList();
    }

    /// <summary>
    /// Hoofdstukken voor in de omschrijving op YouTube. Snedes worden liefst daar gemaakt waar toch een pauze is, zodat de losse delen niet schoksgewijs op elkaar aansluiten.
    /// </summary>
    public static async Task<List<Chapter>> FindChaptersAsync(IReadOnlyList<Word> words, CutPlan plan, CancellationToken ct = default)
    {
        // Only words that stay in the output count. Their source times are mapped to output time
        // with plan.ToOutputClamped.
        var sentences = Sentences(words.Where(w => !w.Removed).ToList());
        var total = plan.OutputDuration;
        if (sentences.Count < 6 || total < TimeSpan.FromMinutes(2)) return [];

        // One part per 2.5 output minutes, from 3 to 8 parts. For example, 10 min gives 4, 2 min
        // gives 3 and 30 min gives 8.
        var want = Math.Clamp((int)Math.Round(total.TotalMinutes / 2.5), 3, 8);

        // De zin waarmee elk deel begint.
        var starts = new List<int> { 0 };
        for (var part = 1; part < want; part++)
        {
            // For 10 min and 4 parts, part 1 aims at 2:30 with a tolerance of 37.5 s, so the
            // window runs from 1:52.5 to 3:07.5.
            var ideal = TimeSpan.FromTicks(total.Ticks * part / want);
            var tolerance = TimeSpan.FromTicks(total.Ticks / want / 4);

            var best = -1;
            var bestGap = -1.0;
            // Starting two sentences after the previous start gives every part at least two
            // sentences. The break assumes output start times rise with the index.
            for (var i = starts[^1] + 2; i < sentences.Count; i++)
            {
                var at = plan.ToOutputClamped(sentences[i].Start);
                if (at < ideal - tolerance) continue;
                if (at > ideal + tolerance) break;

                var gap = (at - plan.ToOutputClamped(sentences[i - 1].End)).TotalSeconds;
                // Inside the window, the sentence after the longest output pause wins.
                if (gap > bestGap) { bestGap = gap; best = i; }
            }
            // If no sentence falls in the window, the part is skipped and fewer chapters result.
            if (best > 0) starts.Add(best);
        }
        if (starts.Count < 3) return [];

        var system = "Je geeft delen van een preek of bijbelstudie een korte, duidelijke titel voor YouTube-hoofdstukken.";
        var user = new StringBuilder();
        user.AppendLine($"Hieronder staan {starts.Count} delen van een opname. Geef elk deel een titel van hooguit 6 woorden die zegt waar het over gaat.");
        user.AppendLine("Antwoord met precies één regel per deel, zo: nummer | titel");
        for (var part = 0; part < starts.Count; part++)
        {
            // A part runs up to the next start, and the last part runs to the final sentence.
            var end = part + 1 < starts.Count ? starts[part + 1] : sentences.Count;
            var said = string.Join(" ", sentences.Skip(starts[part]).Take(end - starts[part]).Select(s => s.Text));
            user.AppendLine();
            user.AppendLine($"Deel {part + 1}: {Limit(said, 1200)}");
        }

        var answer = await AskAsync(system, user.ToString(), 40 * starts.Count + 40, ct);
        LastAnswer = answer;
        var titles = new Dictionary<int, string>();
        foreach (var line in answer.Split('\n'))
        {
            var m = ChapterLine().Match(line);
            // Numbers outside 1..starts.Count are ignored, and TryAdd keeps the first title given
            // for a number.
            if (m.Success && int.TryParse(m.Groups[1].Value, out var n) && n >= 1 && n <= starts.Count)
                titles.TryAdd(n, m.Groups[2].Value.Trim().Trim('"', '*', ' '));
        }

        // Op YouTube staat het eerste hoofdstuk op 0:00.
        return starts.Select((s, k) =>
        {
            var at = k == 0 ? TimeSpan.Zero : plan.ToOutputClamped(sentences[s].Start);
            var title = titles.GetValueOrDefault(k + 1);
            // A missing or empty title becomes "Deel n".
            return new Chapter(at, title is { Length: > 0 } ? title : $"Deel {k + 1}");
        }).ToList();
    }

    /// <summary>Rekt een stuk op tot minstens 25 seconden en kort het in tot hooguit 60, steeds op een zinsgrens.</summary>
    private static TimeRange FitClip(List<Sentence> sentences, int first, int last)
    {
        while (last + 1 < sentences.Count && sentences[last].End - sentences[first].Start < TimeSpan.FromSeconds(25)) last++;
        while (last > first && sentences[last].End - sentences[first].Start > TimeSpan.FromSeconds(60)) last--;

        // Before this, the end sentence is extended until the clip spans at least 25 s, and then
        // pulled back while it spans more than 60 s. For example, with 8-second sentences, 12–13
        // (16 s) grows to 12–15 (32 s). It can stay under 25 s at the end of the recording, or
        // over 60 s as a single sentence. Then 0.2 s is added before (not below zero) and 0.3 s
        // after.
        var start = sentences[first].Start - TimeSpan.FromSeconds(0.2);
        return new TimeRange(start < TimeSpan.Zero ? TimeSpan.Zero : start, sentences[last].End + TimeSpan.FromSeconds(0.3));
    }

    /// <summary>
    /// Half-open test: clips that only touch do not overlap.
    /// </summary>
    private static bool Overlaps(TimeRange a, TimeRange b) => a.Start < b.End && b.Start < a.End;

    /// <summary>Vraag en antwoord naar het lokale model: geen internet en niets wat op een andere computer wordt opgeslagen.</summary>
    private static async Task<string> AskAsync(string system, string user, int maxTokens, CancellationToken ct)
    {
        var model = FindModel() ?? throw new FileNotFoundException("Er is nog geen taalmodel. Download het op het overzicht (onder \"Nog klaarzetten\").");
        if (!logMuted) { NativeLibraryConfig.All.WithLogCallback((_, _) => { }); logMuted = true; }

        // Ruimte voor de preek, de vraag en het antwoord.
        var contextSize = Math.Clamp(user.Length / 3 + maxTokens + 512, 2048, 16384);
        // Roughly three characters per token, plus the answer and 512 spare tokens, clamped to
        // 2048–16384. For example, 30000 characters with 600 tokens gives 11112. GpuLayerCount = 0
        // keeps everything on the CPU, and half the cores are used.
        var parameters = new ModelParams(model)
        {
            ContextSize = (uint)contextSize,
            GpuLayerCount = 0,
            // De prompt wordt in stukken van dit formaat verwerkt.
            BatchSize = 512,
            Threads = Math.Clamp(Environment.ProcessorCount / 2, 1, 16),
        };

        // Loading and inference run on the thread pool, and the weights are disposed at the end of
        // every call.
        return await Task.Run(async () =>
        {
            using var weights = await LLamaWeights.LoadFromFileAsync(parameters, ct);
            var executor = new StatelessExecutor(weights, parameters);

            // Het stramien ophalen uit het model zelf: anders antwoordt het op de verkeerde plekken onzin.
            var template = new LLamaTemplate(weights, true) { AddAssistant = true };
            // The model's own chat template places the system and user turns, and AddAssistant
            // opens the answer turn.
            template.Add("system", system);
            template.Add("user", user);
            var prompt = Encoding.UTF8.GetString(template.Apply());

            // A low temperature keeps the answers close to the requested format, and MaxTokens
            // caps the length.
            var inference = new InferenceParams { MaxTokens = maxTokens, SamplingPipeline = new DefaultSamplingPipeline { Temperature = 0.3f } };
            var answer = new StringBuilder();
            await foreach (var piece in executor.InferAsync(prompt, inference, ct)) answer.Append(piece);
            return answer.ToString();
        }, ct);
    }

    /// <summary>
    /// Finds the label at a line start, with optional asterisks before the colon, and takes
    /// everything up to the next line that starts with a capitalised label of four or more letters
    /// and a colon, or to the end. For example, "TITEL: Hoop\nBESCHRIJVING: Nu" yields "Hoop" for
    /// TITEL. A missing label gives "".
    /// </summary>
    private static string Field(string answer, string name)
    {
        // Het model zet soms sterretjes om de naam ("**HASHTAGS:**"); die mogen er omheen staan.
        var m = System.Text.RegularExpressions.Regex.Match(answer, @"^\**\s*" + name + @"\s*\**\s*:\s*\**(.*?)(?=^\**\s*[A-Z]{4,}\s*\**\s*:|\z)", RegexOptions.Multiline | RegexOptions.Singleline);
        return m.Success ? m.Groups[1].Value.Trim().Trim('*').Trim() : "";
    }

    /// <summary>
    /// Cuts by characters, not tokens.
    /// </summary>
    private static string Limit(string text, int maxChars) => text.Length > maxChars ? text[..maxChars] : text;

    /// <summary>
    /// 75 s gives "1:15", and 3725 s gives "1:02:05".
    /// </summary>
    public static string Clock(TimeSpan t) => t.TotalHours >= 1 ? t.ToString(@"h\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture) : t.ToString(@"m\:ss", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Het laatste antwoord van het model bij het zoeken naar hoofdstukken.</summary>
    public static string LastAnswer { get; private set; } = "";

    /// <summary>
    /// A hashtag is '#' followed by letters, digits or underscores.
    /// </summary>
    [GeneratedRegex(@"#[\p{L}\p{N}_]+")]
    private static partial Regex HashtagPattern();

    /// <summary>
    /// Leading non-digits are skipped, the range may use a hyphen or an en dash, and the reason
    /// part is optional.
    /// </summary>
    [GeneratedRegex(@"^\D*?(\d+)\s*[-–]\s*(\d+)\s*\|\s*([^|]+?)\s*(?:\|\s*(.*))?$")]
    private static partial Regex ClipLine();

    /// <summary>
    /// For example, "2. Genade" gives 2 and "Genade"; '|', ':', ')' and '-' also work as
    /// separators.
    /// </summary>
    [GeneratedRegex(@"^\D*?(\d+)\s*[|.:)-]\s*(.+)$")]
    private static partial Regex ChapterLine();
}
