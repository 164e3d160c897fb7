namespace AlriTia.Listener.Watching;

/// <summary>
/// Lifecycle milestone recorded for a single watched file.
/// </summary>
public sealed record UploadActivity(
    DateTimeOffset At,
    string SourceKey,
    string FileName,
    UploadActivityStatus Status,
    string Message);
