namespace AlriTia.Listener;

public sealed class ListenerSettings
{
    public const string SectionName = "Listener";

    public string BackendUrl { get; set; } = "http://localhost:5154";
    public int DebounceMilliseconds { get; set; } = 1000;
    public List<MeasurementSourceSettings> Sources { get; set; } = new();
}

public sealed class MeasurementSourceSettings
{
    public string Key { get; set; } = string.Empty;
    public string InboxPath { get; set; } = string.Empty;
    public string? ProcessedPath { get; set; }
    public string? FailedPath { get; set; }

    public string? HandshakeMarkerName { get; set; }

    // 상대 경로로 적거나 생략하면 Listener 실행 폴더(%LocalAppData%\AlriTia\Listener) 기준으로 해석된다.
    // inbox 는 생략 시 "<BaseDir>\inbox\<Key>" 가 기본값이라 실수로 코드 폴더에 파일이 만들어지는 일을 막는다.
    // processed/failed 는 생략 시 inbox 와 같은 부모 아래인 "<BaseDir>\processed",
    // "<BaseDir>\failed" 를 기본값으로 쓴다.
    public string ResolvedInboxPath =>
        ResolvePath(InboxPath, Path.Combine("inbox", string.IsNullOrWhiteSpace(Key) ? "default" : Key));

    /// <summary>
    /// Processed and failed defaults are shared by every source, so files from all keys land in one
    /// "&lt;BaseDir&gt;\processed" or "&lt;BaseDir&gt;\failed".
    /// </summary>
    public string ResolvedProcessedPath =>
        ResolvePath(ProcessedPath, "processed");

    public string ResolvedFailedPath =>
        ResolvePath(FailedPath, "failed");

    private static string ResolvePath(string? raw, string defaultRelativePath)
    {
        // Null, empty and whitespace-only values all fall back to the default under BaseDir.
        if (string.IsNullOrWhiteSpace(raw))
            return Path.Combine(BaseDir, defaultRelativePath);
        // A rooted path is returned unchanged; a relative one is joined under BaseDir, so
        // "archive" becomes "<BaseDir>\archive", never the working directory.
        return Path.IsPathRooted(raw) ? raw : Path.Combine(BaseDir, raw);
    }

    public static string BaseDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "AlriTia", "Listener");
}
