/*
 * Immutable records carry one measurement submission, linking a tenant, part, optional lot and
 * timestamp to an optional inspector and source, plus items, photo references, string fields and
 * notes.
 */
using System;
using System.Collections.Generic;

namespace AlriTia.Contracts.Measurements;

public sealed record MeasurementPayload(
    int SchemaVersion,
    string Type,
    Guid TenantId,
    Guid PartId,
    string? LotNo,
    DateTimeOffset MeasuredAt,
    MeasurementInspector? Inspector,
    MeasurementSourceRef? Source,
    IReadOnlyList<MeasurementItem> Items,
    IReadOnlyList<MeasurementPhotoRef> Photos,
    IReadOnlyDictionary<string, string> Fields,
    string? Notes);

public sealed record MeasurementInspector(Guid? UserId, string? DisplayName);

public sealed record MeasurementSourceRef(string Kind, string Raw);

/// <summary>
/// Value and TextValue are both nullable, so an item can hold a numeric reading, a text reading, or
/// neither.
/// </summary>
public sealed record MeasurementItem(
    string Category,
    int Index,
    double? Value,
    string? TextValue,
    string? Unit,
    string? Verdict);

public sealed record MeasurementPhotoRef(string Role, string RelativePath);
