using System;

namespace AlriTia.Contracts.Templates;

/// <summary>
/// One cell assignment to apply onto the report template. <paramref name="Address"/> is an
/// Excel-style reference ("C7") — cell coordinates are WG-wide global positions, the same for
/// every table, so one address is enough. <paramref name="Value"/> is written verbatim,
/// formulas included (a leading '=' means formula). Empty Value clears the cell.
/// </summary>
public sealed record TemplateCellEdit(string Address, string Value);

/// <summary>Template-update result — how many cells were actually written.</summary>
public sealed record UpdateTemplateCellsResponse(Guid TemplateId, int Applied);

/// <summary>
/// POST body — binds a published template to a Part (part-side is the binding unit).
/// <paramref name="IsDefault"/> true makes it the Part's fallback form when no rule matches.
/// </summary>
public sealed record BindPartTemplateRequest(Guid ReportTemplateId, bool IsDefault);

/// <summary>The salt-spray "active" switch. Global singleton — at most one program is
/// actively running, so one shared tab may serve as its form. <paramref name="TemplateId"/> null = none.</summary>
public sealed record SaltSprayActiveResponse(Guid? TemplateId, string? TemplateName);

/// <summary>PUT body — switch the active salt-spray program. Null clears the active program.</summary>
public sealed record SetSaltSprayActiveRequest(Guid? TemplateId);

/// <summary>Summary of one Part↔template binding (the part-side binding model).</summary>
public sealed record PartTemplateBindingSummary(
    Guid BindingId,
    Guid PartId,
    Guid ReportTemplateId,
    string TemplateName,
    bool IsDefault);

/// <summary>
/// One ranked report-template recommendation for a test instance, on the Part/instance-condition
/// basis. Reason says WHY this template was recommended — auditability; the tech decides.
/// </summary>
public sealed record TemplateRecommendation(
    Guid TemplateId,
    string TemplateName,
    double Similarity,   // 0..1 — equal basis, base_bonus, recency
    string Reason);      // short human-readable basis
