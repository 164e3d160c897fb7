/*
 * Immutable records for a report preview: rows of addressed cells, and merged ranges bounded by
 * first and last row and column.
 */
using System.Collections.Generic;

namespace AlriTia.Contracts.Reports;

public sealed record ReportPreviewMerge(int FirstRow, int FirstCol, int LastRow, int LastCol);

public sealed record ReportPreviewRow(
    int RowNo,
    IReadOnlyList<ReportPreviewCell> Cells);

public sealed record ReportPreviewCell(
    string Address,
    int Col,
    string Value,
    string? Align = null);
