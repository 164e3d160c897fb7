/*
 * Portal login result: an access token, its expiry instant and two display names.
 */
namespace AlriTia.Contracts.Portal;

public sealed record PortalLoginResponse(
    string AccessToken,
    DateTimeOffset ExpiresAt,
    string DisplayName,
    string CustomerName);
