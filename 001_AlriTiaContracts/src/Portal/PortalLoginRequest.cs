/*
 * Immutable value record carrying the email and password for a portal login.
 */
namespace AlriTia.Contracts.Portal;

public sealed record PortalLoginRequest(string Email, string Password);
