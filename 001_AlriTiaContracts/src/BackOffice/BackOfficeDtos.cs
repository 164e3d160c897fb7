/*
 * Immutable records carry tenant, user and report rows, a tenant detail that nests one tenant row
 * with read-only user and report lists, and a count point keyed by year, month and type.
 */
namespace AlriTia.Contracts.BackOffice;

/// <summary>
/// LastActivityAt is nullable, unlike CreatedAt, so a row can carry no recorded activity.
/// </summary>
public sealed record OperatorTenantRow(
    Guid Id, string Name, string CompanyName, string Plan,
    bool IsActive, bool IsTestMode, string MemberNo,
    int UserCount, int ReportCount,
    DateTimeOffset CreatedAt, DateTimeOffset? LastActivityAt);

public sealed record OperatorTenantDetail(
    OperatorTenantRow Tenant,
    IReadOnlyList<OperatorUserRow> Users,
    IReadOnlyList<OperatorReportRow> RecentReports);

public sealed record OperatorUserRow(
    Guid Id, string Email, string DisplayName, string Role,
    bool IsActive, DateTimeOffset? LastLoginAt, string TenantName);

public sealed record OperatorReportRow(
    Guid Id, string Type, string Status, string OverallVerdict,
    DateTimeOffset CreatedAt, string PartNo, string TenantName);

/// <summary>
/// Month is a plain int with no range check, so values outside 1 to 12 are not rejected here.
/// </summary>
public sealed record MonthlyReportPoint(int Year, int Month, string Type, int Count);
