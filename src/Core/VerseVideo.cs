namespace BeeldKist.Core;

/// <summary>A verse video: reference, translation and text, with an optional background.
/// Saved in the project JSON.</summary>
public sealed class VerseVideo {
    public string Reference { get; set; } = "";
    public string Translation { get; set; } = "";
    public string Text { get; set; } = "";
    public string? Background { get; set; }

    /// <summary>Who says the verse; with <see cref="VoiceMode.Eigen"/> the recording in <see cref="VoiceFile"/>.</summary>
    public VoiceMode Voice { get; set; }
    public string? VoiceFile { get; set; }

    /// <summary>Everything that decides what the video <em>is</em>: the verse, the background and the voice. When
    /// this no longer matches the last render, the project is called changed.</summary>
    public string Key => $"{Reference}|{Translation}|{Text}|{Background}|{Voice}|{VoiceFile}";
}
