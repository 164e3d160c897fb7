/*
 * Immutable records holding tenant, user and report totals, plus per-plan counts as a read-only
 * list.
 */
using System.Collections.Generic;

namespace AlriTia.Contracts.BackOffice;

public sealed record OperatorOverview(
    int TotalTenants,
    int ActiveTenants,
    int TestModeTenants,
    int TotalUsers,
    int TotalReports,
    int ReportsThisMonth,
    IReadOnlyList<PlanCount> PlanDistribution);

/// <summary>
/// Pairs one plan name with its count.
/// </summary>
public sealed record PlanCount(string Plan, int Count);
