/*
 * Immutable record carrying a plan code, a status string and a day offset.
 */
namespace AlriTia.Contracts.Billing;

public sealed record DevSetSubscriptionRequest(
    string PlanCode,
    string Status,
    int DaysFromNow);
