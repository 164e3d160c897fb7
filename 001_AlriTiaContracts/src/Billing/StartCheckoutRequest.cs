/*
 * Immutable record bundling a plan code with success and cancel URL strings.
 */
namespace AlriTia.Contracts.Billing;

public sealed record StartCheckoutRequest(
    string PlanCode,
    string SuccessUrl,
    string CancelUrl);
