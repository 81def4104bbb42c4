namespace BeeldKist.Core;

/// <summary>A short sentence: its number (from 1), the indexes of its first and last word, its times and text.</summary>
public sealed record Sentence(int Number, int FirstWord, int LastWord, TimeSpan Start, TimeSpan End, string Text);
