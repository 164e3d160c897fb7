/*
 * Result of creating a salt spray report: run id, verdict, Excel relative path and download URL.
 */
namespace AlriTia.Contracts.Reports;

public sealed record CreateSaltSprayReportResponse(
    Guid TestRunId,
    string OverallVerdict,
    string ExcelRelativePath,
    string DownloadUrl);
