/*
 * Immutable record describing one stored report template with its schema, blob path and state
 * flags; Customer may be omitted.
 */
using System;

namespace AlriTia.Contracts.Templates;

public sealed record ReportTemplateDetail(
    Guid Id,
    string Type,
    string Name,
    int Version,
    bool IsActive,
    bool IsDraft,
    string BlobRelativePath,
    TemplateSchema Schema,
    DateTimeOffset CreatedAt,
    string? Customer = null
);
