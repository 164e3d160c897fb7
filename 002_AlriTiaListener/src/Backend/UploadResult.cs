namespace AlriTia.Listener.Backend;

/// <summary>측정 덤프 업로드 결과. 402(구독 만료)면 PaymentRequired 가 true.</summary>
public sealed record UploadResult(
    bool Success,
    string? Error,
    AutoReportSummary? AutoReport = null,
    string? SkipReason = null,
    bool PaymentRequired = false);

/// <summary>업로드 응답의 자동 보고서(판정·파일명·다운로드 주소).</summary>
public sealed record AutoReportSummary(string FileName, string Verdict, string DownloadUrl);
