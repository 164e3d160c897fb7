/*
 * Records that carry a test run's report shapes as indexed text blocks, for reading them and for
 * sending edited text back.
 */
using System;
using System.Collections.Generic;

namespace AlriTia.Contracts.Reports;

/// <summary>
/// The same record is used both in the shapes response and in the update request.
/// </summary>
public sealed record ReportShapeText(int Index, string Text);

/// <summary>Report shapes as editable text blocks.</summary>
public sealed record ReportShapesResponse(IReadOnlyList<ReportShapeText> Shapes);

public sealed record UpdateReportShapesRequest(IReadOnlyList<ReportShapeText> Shapes);

public sealed record UpdateReportShapesResponse(Guid TestRunId, int Applied);
