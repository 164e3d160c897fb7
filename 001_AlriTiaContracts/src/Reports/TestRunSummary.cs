/*
 * Summarizes one test run: id, lot, part, type, status, verdict, creation time and path.
 */
namespace AlriTia.Contracts.Reports;

public sealed record TestRunSummary(
    Guid Id,
    string LotNo,
    string PartNo,
    string PartName,
    string Type,
    string Status,
    string OverallVerdict,
    DateTimeOffset CreatedAt,
    string ExcelRelativePath);
