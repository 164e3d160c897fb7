/*
 * Immutable request and response records for sign-in, registration and token refresh. A login
 * response carries both tokens, the access-token expiry, user and tenant summaries, and an
 * entitlement that is null whenever the caller omits it.
 */
namespace AlriTia.Contracts.Auth;

public sealed record LoginRequest(string Email, string Password);

public sealed record RegisterRequest(string CompanyName, string DisplayName, string Email, string Password);

public sealed record LoginResponse(
    string AccessToken,
    string RefreshToken,
    DateTimeOffset AccessTokenExpiresAt,
    UserSummary User,
    TenantSummary Tenant,
    EntitlementDto? Entitlement = null);

/// <summary>
/// 現在のテナント契約状態。
/// PeriodEnd は給付期限、GraceUntil は Past-due 給付期限(無ければ null)。
/// CanWrite は ReadOnly 判定の結果で、クライアントは true でない限り書き込み UI を表示しない。
/// </summary>
public sealed record EntitlementDto(
    string State,
    string? PlanCode,
    DateTimeOffset? PeriodEnd,
    DateTimeOffset? GraceUntil,
    bool CanWrite);

/// <summary>
/// Holds only the refresh token string, the same value a LoginResponse hands out in RefreshToken.
/// </summary>
public sealed record RefreshRequest(string RefreshToken);

public sealed record UserSummary(Guid Id, string Email, string DisplayName);

public sealed record TenantSummary(Guid Id, string Name);
