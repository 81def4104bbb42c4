namespace BeeldKist.Core;

/// <summary>A tool (ffmpeg) failed: a message for the user, and the end of the tool's error output.</summary>
public sealed class ToolException(string message, string details) : Exception(message)
{
    public string Details { get; } = details;
}
