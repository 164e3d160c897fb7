/*
 * Record holding one source file's parsed JSON, with optional lot and part hints.
 */
namespace AlriTia.Listener.Sources;

public sealed record MeasurementDumpPayload(
    string SourceKey,
    string SourceFileName,
    string? LotHint,
    string? PartHint,
    string ParsedJson);
