/*
 * Read-only records for an operator's activity: daily-check totals plus recent audit rows, each
 * tagged with its tenant's name.
 */
namespace AlriTia.Contracts.BackOffice;

public sealed record OperatorActivity(
    int DailyChecksTotal,
    int DailyChecksThisMonth,
    IReadOnlyList<OperatorAuditRow> RecentAudits);

public sealed record OperatorAuditRow(
    Guid Id,
    string Action,
    string TargetType,
    DateTimeOffset OccurredAt,
    string TenantName);
