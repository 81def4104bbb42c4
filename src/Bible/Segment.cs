/*
 * Record types for pieces of formatted text, with one subtype per kind of piece for consumers to
 * pattern-match on.
 */
using System.Collections.Generic;

namespace BeeldKist.Bible;

public abstract record Segment;

public sealed record TextSegment(string Text, TextStyle Style) : Segment;

public sealed record LineBreakSegment : Segment;

public sealed record IndentSegment : Segment;

public sealed record HeadingSegment(string Text) : Segment;

public sealed record StrongSegment(string Code, bool Untranslated) : Segment {
    
    public bool Guessed { get; init; }
    /// <summary>
    /// Empty, not null, when no morph value is set.
    /// </summary>
    public string Morph { get; init; } = "";
    
}

public sealed record MarkSegment(string Label) : Segment;

/// <summary>
/// Content nests further segments, so a note can hold other notes.
/// </summary>
public sealed record NoteSegment(string Label, string Text, IReadOnlyList<Segment> Content) : Segment;
