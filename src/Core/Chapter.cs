namespace BeeldKist.Core;

/// <summary>A YouTube chapter: where it starts in the video and its title.</summary>
public sealed record Chapter(TimeSpan Start, string Title);
