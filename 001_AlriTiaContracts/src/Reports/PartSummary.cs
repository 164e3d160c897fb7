using System;

namespace AlriTia.Contracts.Reports;

/// <summary>Resolved part identity for a factory report.</summary>
public sealed record PartSummary(
    Guid Id,
    string PartNo,
    string PartName,
    string Customer,
    string SurfaceSpec,
    string Notes,
    Guid? DefaultTemplateId = null,
    string? DefaultTemplateName = null,
    double? WhiteRustCheckHours = null,
    double? RedRustCheckHours = null,
    int? LoadBoltCount = null,
    double? LoadAmpere = null,
    double? LoadKg = null,
    double? LoadHours = null,
    string? Spec = null);
