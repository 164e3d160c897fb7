namespace AlriTia.Contracts.Reports;

/// <summary>
/// Bulk-part import request/response DTOs. Covers Claude-driven extraction
/// (image/CSV → JSON list of parts) and bulk insertion into Parts.FactoryMaster.
/// </summary>

public sealed record BulkPartExtractedItem(
    string? PartNo,
    string? PartName,
    string? Customer,
    string? SurfaceSpec,
    string? Notes,
    double? Confidence,
    // Separate from Notes: technical, searchable specification (tolerance grades,
    // thread specs, "around 3-inch talon", "T-slot", "simple 60×40×10 plate").
    // Notes stays for surface/finish/workholding/treatment details.
    string? Spec = null
);

/// <summary>
/// RawJson carries the extracted JSON alongside the parsed Items.
/// </summary>
public sealed record BulkPartsExtractionResponse(
    bool Success,
    string? ErrorMessage,
    string? Customer,
    IReadOnlyList<BulkPartExtractedItem> Items,
    string? RawJson
);

/// <summary>
/// DefaultReportTemplateId may be omitted; it defaults to null.
/// </summary>
public sealed record BulkCreatePartsRequest(
    IReadOnlyList<CreatePartRequest> Parts,
    Guid? DefaultReportTemplateId = null
);

/// <summary>
/// TemplateBindingCount defaults to 0, so a response built without it reports that no parts were
/// bound to a default report template.
/// </summary>
public sealed record BulkCreatePartsResponse(
    IReadOnlyList<PartSummary> Created,
    IReadOnlyList<string> SkippedDuplicates,
    IReadOnlyList<string> Errors,
    int TemplateBindingCount = 0
);
