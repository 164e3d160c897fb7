/*
 * Immutable value record for a stored photo; CapturedAt is null when omitted.
 */
namespace AlriTia.Contracts.Photos;

public sealed record PhotoUploadResponse(
    Guid PhotoId,
    string RelativePath,
    string ContentType,
    long SizeBytes,
    DateTime? CapturedAt = null);
