/*
 * Immutable record pairing a session identifier with a checkout URL string.
 */
namespace AlriTia.Contracts.Billing;

public sealed record StartCheckoutResponse(string SessionId, string CheckoutUrl);
