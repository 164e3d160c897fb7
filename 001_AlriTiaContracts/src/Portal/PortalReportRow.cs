/*
 * Immutable portal report row whose status and verdict are plain strings and whose creation time
 * keeps its offset.
 */
namespace AlriTia.Contracts.Portal;

public sealed record PortalReportRow(
    Guid TestRunId,
    string LotNo,
    string PartNo,
    string PartName,
    string Type,
    string Status,
    string OverallVerdict,
    DateTimeOffset CreatedAt);
