using System.Collections.Generic;

namespace AlriTia.Contracts.Templates;

/// <summary>
/// Body for PUT /api/v1/templates/{id}/schema. Replaces the schema JSON and,
/// if the template was originally created as Draft, also promotes it to
/// Ready in the same call.
/// </summary>
public sealed record UpdateTemplateSchemaRequest(
    string Name,
    TemplateSchema Schema,
    bool PromoteFromDraft,
    string? Customer = null);

/// <summary>Grid snapshot for the designer's live preview pane.</summary>
public sealed record TemplatePreviewResponse(
    string SheetName,
    IReadOnlyList<TemplatePreviewRow> Rows,
    int MaxRow,
    int MaxCol,
    IReadOnlyList<TemplatePreviewMerge>? Merges = null);

/// <summary>
/// One preview row; each cell carries its own Col, so a column is never implied by its index in
/// Cells.
/// </summary>
public sealed record TemplatePreviewRow(
    int RowNo,
    IReadOnlyList<TemplatePreviewCell> Cells);

/// <summary>
/// Address and Col both name the cell's column, so whoever builds a cell must keep the two
/// consistent.
/// </summary>
public sealed record TemplatePreviewCell(
    string Address,
    int Col,
    string Value);

/// <summary>
/// Merged range for the designer preview. 1-based inclusive bounds matching
/// <see cref="TemplateCellRef"/>'s convention.
/// </summary>
public sealed record TemplatePreviewMerge(
    int FirstRow,
    int FirstCol,
    int LastRow,
    int LastCol);

/// <summary>
/// In-place edits to the cached workbook.
/// </summary>
public sealed record UpdateTemplateCellsRequest(
    IReadOnlyList<TemplateCellEdit> Cells);
