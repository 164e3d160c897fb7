/*
 * Immutable snapshot of one login, swapped into AuthSession as a whole.
 */
namespace AlriTia.Listener.Auth;

public sealed record AuthSessionState(
    string AccessToken,
    string RefreshToken,
    DateTimeOffset ExpiresAt,
    Guid UserId,
    string Email,
    string DisplayName,
    Guid TenantId,
    string TenantName);
