/*
 * Immutable request and response records for editing a test run's report: changing its lot number,
 * regenerating the Excel output, and applying cell edits addressed by string.
 */
using System;
using System.Collections.Generic;

namespace AlriTia.Contracts.Reports;

/// <summary>
/// LotNo is nullable, so a request may carry no lot number at all.
/// </summary>
public sealed record UpdateLotRequest(string? LotNo);

public sealed record UpdateLotResponse(
    Guid TestRunId,
    Guid LotId,
    string LotNo);

public sealed record RegenerateReportResponse(Guid TestRunId, string ExcelRelativePath);

public sealed record UpdateReportCellsRequest(IReadOnlyList<ReportCellEdit> Cells);

public sealed record ReportCellEdit(string Address, string Value);

public sealed record UpdateReportCellsResponse(Guid TestRunId, int Applied);
