namespace BeeldKist.Core;

/// <summary>Eén beeld/schuiver in een beweging: hoelang in kwarten, welke look, welke overgang daarna.</summary>
public sealed record MotionSlot(
    double Beats,
    MediaEffect Effect = MediaEffect.Inzoomen,
    Transition Next = Transition.Vervagen,
    string Text = "",
    TextAnimation Animation = TextAnimation.Opkomen,
    CaptionPosition Position = CaptionPosition.Midden);

public sealed class MotionTemplate
{
    public required string Name { get; init; }
    public string Description { get; init; } = "";
    public required string Category { get; init; }

    /// <summary>Standaard-sfeer van de template.</summary>
    public required VideoStyle Look { get; init; }
    public required IReadOnlyList<MotionSlot> Slots { get; init; }
    /// <summary>True = het ritme-blok herhaalt zich tot er genoeg beelden zijn.
    /// False = vaste volgorde, eindigt met de laatste slide.</summary>
    public bool Repeat { get; init; }

    /// <summary>Asset-namen waaruit gekozen wordt; leeg = een standaardset bij het kleurfilter.</summary>
    public IReadOnlyList<string> Samples { get; init; } = Array.Empty<string>();

    public string? Intro { get; init; }
    public string? Outro { get; init; }

    /// <summary>Het sample voor beeld i — uit de eigen lijst, anders uit een set die bij het kleurfilter past.</summary>
    public string SampleFor(int i)
    {
        var list = Samples.Count > 0 ? Samples : Look.Filter switch
        {
            ColorFilter.Koel => new[] { "Sterrenhemel", "Golven", "Wolken" },
            ColorFilter.Helder => new[] { "Wolken", "Zonsopkomst", "Golven" },
            ColorFilter.ZwartWit => new[] { "Licht in het donker", "Kruis in het licht", "Sterrenhemel" },
            ColorFilter.Warm => new[] { "Zonsopkomst", "Lichtvlekken", "Licht in het donker" },
            ColorFilter.Film => new[] { "Licht in het donker", "Lichtvlekken", "Golven" },
            _ => Rotate(new[] { "Golven", "Wolken", "Zonsopkomst", "Lichtvlekken", "Vuur", "Sterrenhemel" },
                         Name.Sum(c => (int)c)),
        };
        // The modulo lets any number of images reuse a three-item set.
        return list[i % list.Count];
    }

    private static string[] Rotate(string[] items, int by) => items.Skip(by % items.Length).Concat(items.Take(by % items.Length)).ToArray();

    /// <summary>Precies één slot per beeld.</summary>
    public List<MotionSlot> SlotsFor(int mediaCount)
    {
        // Eén beeld per clip is het uitgangspunt — de template past zich aan, niet de clip.
        if (mediaCount == Slots.Count) return Slots.ToList();

        if (mediaCount < Slots.Count)
            return mediaCount > 1 ? [.. Slots.Take(mediaCount - 1), Slots[^1]] : [Slots[0]];

        if (!Repeat)
        {
            // Vaste volgorde: de middelste slots worden afgewisseld herhaald (zonder tekst) tot er genoeg zijn.
            var middle = Slots.Count <= 2 ? [Slots[0]] : Slots.Skip(1).Take(Slots.Count - 2).ToList();
            List<MotionSlot> order = [Slots[0], .. Slots.Skip(1).Take(Slots.Count - 2)];
            // Middle slots repeat in turn with their text cleared, so captions are not duplicated.
            // Example: 4 slots and 7 images gives 0,1,2,1,2,1,3.
            for (int j = 0; order.Count < mediaCount - 1; j++) order.Add(middle[j % middle.Count] with { Text = "" });
            order.Add(Slots[^1]);
            return order;
        }

        var result = new List<MotionSlot>();
        for (int i = 0; i < mediaCount; i++)
        {
            // Repeating mode cycles the whole block, and only the first pass keeps its texts; the
            // last slot's text goes to the last clip below.
            var s = Slots[i % Slots.Count];
            result.Add(i < Slots.Count - 1 ? s : s with { Text = "" });
        }
        // Het laatste slot in de template is doorgaans de conclusie met de titel — die hoort bij de
        // laatste clip, ongeacht hoeveel beelden toegevoegd zijn.
        if (Slots[^1].Text.Length > 0 && mediaCount > Slots.Count)
            result[^1] = result[^1] with { Text = Slots[^1].Text, Animation = Slots[^1].Animation };
        return result;
    }
}

/// <summary>De keuzes van de gebruiker per beeld, bovenop een template.</summary>
public sealed class MotionFill
{
    public string Template { get; set; } = "";
    public List<string?> Media { get; set; } = new();
    public List<string> Texts { get; set; } = new();
    public List<MediaEffect?> Effects { get; set; } = new();
    public List<Transition?> Transitions { get; set; } = new();
    public List<TextAnimation?> Animations { get; set; } = new();
    public double Pace { get; set; } = 1;
    public string? Intro { get; set; }
    public string? Outro { get; set; }

    /// <summary>Alles wat de beelden beïnvloedt, samengevoegd tot één sleutel.</summary>
    public string Key => $"{Template}|{Pace}|{string.Join(";", Media)}|{string.Join(";", Texts)}|{Intro}|{Outro}|{string.Join(";", Effects)}|{string.Join(";", Transitions)}|{string.Join(";", Animations)}";

    /// <summary>Eén slot, met het tempo en de per-beeld keuzes over de standaard heen.</summary>
    public MotionSlot Apply(MotionSlot slot, int i)
    {
        // Pace is limited to between half and double speed, so a 2-beat slot lasts 1 to 4 beats.
        var s = slot with { Beats = slot.Beats * Math.Clamp(Pace, 0.5, 2) };
        return s with
        {
            Effect = i < Effects.Count && Effects[i] is { } e ? e : slot.Effect,
            Next = i < Transitions.Count && Transitions[i] is { } t ? t : slot.Next,
            Animation = i < Animations.Count && Animations[i] is { } a ? a : slot.Animation,
        };
    }

    /// <summary>Twee beelden verwisselen, met hun teksten en keuzes.</summary>
    public void Swap(int a, int b)
    {
        Swap(Media, a, b, null!); Swap(Texts, a, b, "");
        Swap(Effects, a, b, null); Swap(Transitions, a, b, null); Swap(Animations, a, b, null);
        // Both lists are padded up to the highest index first, so swapping with an image that has
        // no stored choice still works.
        static void Swap<T>(List<T> list, int x, int y, T fill)
        {
            while (list.Count <= Math.Max(x, y)) list.Add(fill);
            (list[x], list[y]) = (list[y], list[x]);
        }
    }

    static void Set<T>(List<T?> list, int i, T? value) where T : struct
    {
        while (list.Count <= i) list.Add(null);
        list[i] = value;
    }
    public void SetEffect(int i, MediaEffect? value) => Set(Effects, i, value);
    public void SetTransition(int i, Transition? value) => Set(Transitions, i, value);
    public void SetAnimation(int i, TextAnimation? value) => Set(Animations, i, value);
}
