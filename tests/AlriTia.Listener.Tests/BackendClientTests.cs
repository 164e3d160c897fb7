/*
 * Tests BackendClient inside the program's real service wiring, with requests captured by a
 * RecordingHandler. They cover login success and rejection, a refresh sent before a call when the
 * token is close to expiry, and a failed refresh that empties the session. xUnit creates a new
 * instance per test, so each test gets a fresh host, session and request list.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using AlriTia.Contracts.Auth;
using AlriTia.Contracts.Reports;
using AlriTia.Listener.Auth;
using AlriTia.Listener.Backend;

namespace AlriTia.Listener.Tests;

public sealed class BackendClientTests : IDisposable
{
    /// <summary>
    /// Web defaults (camelCase names, case-insensitive reading) are used both to build fake
    /// responses and to read back the bodies the client sent.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);
    private readonly RecordingHandler _handler = new();
    private readonly IHost _host;

    /// <summary>
    /// The host is built but never started, so InboxWorker does not run and only the container
    /// wiring is used.
    /// </summary>
    public BackendClientTests() => _host = ListenerTestHost.Build(Path.GetTempPath(), _handler);

    public void Dispose() => _host.Dispose();

    private BackendClient Client => _host.Services.GetRequiredService<BackendClient>();
    private IAuthSession Session => _host.Services.GetRequiredService<IAuthSession>();

    private static string LoginJson(string access, string refresh) => JsonSerializer.Serialize(new LoginResponse(
        access, refresh, DateTimeOffset.UtcNow.AddMinutes(15),
        new UserSummary(Guid.NewGuid(), "kim@example.com", "김측정"), new TenantSummary(Guid.NewGuid(), "알리티아")), Web);

    /// <summary>
    /// Places a session directly, with tokens named old-* so assertions can tell them apart from
    /// the ones a refresh returns.
    /// </summary>
    private void SignIn(DateTimeOffset expiresAt) => Session.Apply(new AuthSessionState(
        "old-access", "old-refresh", expiresAt, Guid.NewGuid(), "kim@example.com", "김측정", Guid.NewGuid(), "알리티아"));

    [Fact]
    public async Task Login_returns_the_response_or_null_when_rejected()
    {
        _handler.Respond = _ => (HttpStatusCode.OK, LoginJson("a1", "r1"));
        var ok = await Client.LoginAsync("kim@example.com", "pw", CancellationToken.None);

        Assert.Equal(("a1", "r1", "김측정", "알리티아"), (ok!.AccessToken, ok.RefreshToken, ok.User.DisplayName, ok.Tenant.Name));
        var sent = Assert.Single(_handler.Requests);
        Assert.Equal("/api/v1/auth/login", sent.Path);
        Assert.Equal(new LoginRequest("kim@example.com", "pw"), JsonSerializer.Deserialize<LoginRequest>(sent.Body, Web));

        // A 401 on login yields null rather than an exception.
        _handler.Respond = _ => (HttpStatusCode.Unauthorized, "");
        Assert.Null(await Client.LoginAsync("kim@example.com", "wrong", CancellationToken.None));
    }

    [Fact]
    public async Task Token_near_expiry_is_refreshed_before_the_call()
    {
        // Thirty seconds of validity left is expected to trigger a refresh before the parts call.
        SignIn(DateTimeOffset.UtcNow.AddSeconds(30));
        var part = new PartSummary(Guid.NewGuid(), "P-100", "브래킷", "현대", "ZnNi", "");
        // The fake server routes by path: refresh returns new tokens and anything else returns a
        // one-part list.
        _handler.Respond = path => path.EndsWith("auth/refresh")
            ? (HttpStatusCode.OK, LoginJson("new-access", "new-refresh"))
            : (HttpStatusCode.OK, JsonSerializer.Serialize(new[] { part }, Web));

        var parts = await Client.ListPartsAsync(CancellationToken.None);

        Assert.Equal(part.PartNo, Assert.Single(parts).PartNo);
        // Order matters: the refresh must complete before the parts request so that request can
        // carry the new access token.
        Assert.Equal(["/api/v1/auth/refresh", "/api/v1/parts"], _handler.Requests.Select(r => r.Path));
        Assert.Contains("old-refresh", _handler.Requests[0].Body);
        Assert.Equal("new-access", _handler.Requests[1].Bearer);
        Assert.Equal(("new-access", "new-refresh"), (Session.AccessToken, Session.RefreshToken));
    }

    [Fact]
    public async Task Failed_refresh_clears_the_session_and_sends_no_call()
    {
        // The token expired 5 seconds ago and every request is answered with 401, so the refresh
        // fails.
        SignIn(DateTimeOffset.UtcNow.AddSeconds(-5));
        _handler.Respond = _ => (HttpStatusCode.Unauthorized, "");

        // The parts request is never sent, and the client returns an empty list instead of
        // throwing.
        Assert.Empty(await Client.ListPartsAsync(CancellationToken.None));

        Assert.Equal("/api/v1/auth/refresh", Assert.Single(_handler.Requests).Path);
        Assert.False(Session.IsAuthenticated);
        Assert.Null(Session.RefreshToken);
    }
}
