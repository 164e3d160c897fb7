/*
 * Immutable records describing how report data maps onto the worksheet named by SheetName: each
 * keyed field goes to one cell with an optional format, each series category to lists of value and
 * verdict cells, and each photo role to an anchor cell.
 */
using System.Collections.Generic;

namespace AlriTia.Contracts.Templates;

public sealed record TemplateSchema(
    int SchemaVersion,
    string SheetName,
    IReadOnlyDictionary<string, TemplateFieldMap> Fields,
    IReadOnlyList<TemplateSeriesMap> Series,
    IReadOnlyList<TemplatePhotoMap> Photos
);

public sealed record TemplateFieldMap(
    string Cell,
    string? Format = null
);

public sealed record TemplateSeriesMap(
    string Category,
    IReadOnlyList<string> ValueCells,
    IReadOnlyList<string> VerdictCells,
    string? Unit
);

public sealed record TemplatePhotoMap(
    string Role,
    string AnchorCell
);
