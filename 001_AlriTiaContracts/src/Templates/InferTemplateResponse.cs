/*
 * Immutable record holding an inferred template schema, its blob path and reasoning.
 */
using System;

namespace AlriTia.Contracts.Templates;

/// <summary>
/// Confidence may be null; Customer defaults to null when omitted.
/// </summary>
public sealed record InferTemplateResponse(
    Guid TemplateId,
    string BlobRelativePath,
    TemplateSchema InferredSchema,
    double? Confidence,
    string Reasoning,
    string? Customer = null);
