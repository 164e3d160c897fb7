/*
 * Returns the created test run's id, overall verdict, relative path and download URL.
 */
namespace AlriTia.Contracts.Reports;

public sealed record CreateGeneralReportResponse(
    Guid TestRunId,
    string OverallVerdict,
    string ExcelRelativePath,
    string DownloadUrl);
