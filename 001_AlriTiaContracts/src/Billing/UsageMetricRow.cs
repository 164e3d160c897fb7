/*
 * Immutable record pairing a metric name with its used and limit counts.
 */
namespace AlriTia.Contracts.Billing;

public sealed record UsageMetricRow(
    string Metric,
    int Used,
    int Limit);
