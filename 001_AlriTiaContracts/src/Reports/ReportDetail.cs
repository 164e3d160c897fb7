/*
 * Immutable records that carry a report's details with its measurement results, a request to edit
 * one measurement's value, and a sheet preview with rows and optional merges.
 */
using System;
using System.Collections.Generic;

namespace AlriTia.Contracts.Reports;

/// <summary>
/// CompanyName is optional and defaults to null.
/// </summary>
public sealed record ReportDetail(
    Guid Id,
    string LotNo,
    Guid PartId,
    string PartNo,
    string PartName,
    string? Customer,
    string? SurfaceSpec,
    string Type,
    string Status,
    string? OverallVerdict,
    DateTimeOffset CreatedAt,
    string ExcelRelativePath,
    string? InspectorName,
    string TemplateName,
    IReadOnlyList<MeasurementSummary> Measurements,
    string? CompanyName = null);

/// <summary>
/// Value and TextValue are each nullable.
/// </summary>
public sealed record MeasurementSummary(
    Guid Id,
    string Category,
    int Index,
    double? Value,
    string? TextValue,
    string Unit,
    string? Verdict);

public sealed record UpdateMeasurementRequest(
    double? Value,
    string? TextValue);

/// <summary>
/// Merges is null when omitted.
/// </summary>
public sealed record ReportPreviewResponse(
    string SheetName,
    IReadOnlyList<ReportPreviewRow> Rows,
    int MaxRow,
    int MaxCol,
    IReadOnlyList<ReportPreviewMerge>? Merges = null);
