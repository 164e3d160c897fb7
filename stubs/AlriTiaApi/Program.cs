// Stand-in for the AlriTia web API, which is not part of this repository. It serves the routes the
// Listener's BackendClient calls (auth/login, auth/refresh, parts, measurement-dumps) plus the
// dev/subscription switch, with its data in appsettings.json and its state in memory.
using System.Security.Cryptography;
using AlriTia.Contracts.Auth;
using AlriTia.Contracts.Billing;
using AlriTia.Contracts.Reports;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration.GetSection("Stub").Get<StubSettings>() ?? new StubSettings();
var app = builder.Build();
var state = new StubState(settings);
var uploadsDir = Path.Combine(app.Environment.ContentRootPath, "uploads");
var api = app.MapGroup("/api/v1");

api.MapPost("auth/login", (LoginRequest req) =>
    settings.Users.FirstOrDefault(u => string.Equals(u.Email, req.Email, StringComparison.OrdinalIgnoreCase) && u.Password == req.Password) is { } user
        ? Results.Ok(state.Issue(user))
        : Results.Unauthorized());

api.MapPost("auth/refresh", (RefreshRequest req) =>
    state.TakeRefresh(req.RefreshToken) is { } user ? Results.Ok(state.Issue(user)) : Results.Unauthorized());

api.MapGet("parts", (HttpRequest http) => state.IsLive(http) ? Results.Ok(settings.Parts) : Results.Unauthorized());

api.MapPost("measurement-dumps", async (HttpRequest http) =>
{
    if (!state.IsLive(http)) return Results.Unauthorized();
    if (!state.SubscriptionActive)
        return Results.Json(new { message = "구독이 활성화되지 않아 업로드할 수 없습니다. 결제 후 다시 이용할 수 있습니다." }, statusCode: 402);

    var form = await http.ReadFormAsync();
    if (form.Files["file"] is not { } file || string.IsNullOrWhiteSpace(form["sourceKey"]))
        return Results.BadRequest(new { message = "sourceKey 와 file 이 필요합니다." });
    Guid? partId = Guid.TryParse(form["partId"], out var pid) ? pid : null;
    var lotNo = form["lotNo"].ToString();
    var sessionNo = state.NextSession(partId, form["startNewSession"] == "true");

    var id = Guid.NewGuid();
    Directory.CreateDirectory(uploadsDir);
    await using (var target = File.Create(Path.Combine(uploadsDir, $"{id:N}_{Path.GetFileName(file.FileName)}")))
        await file.CopyToAsync(target);
    await File.WriteAllTextAsync(Path.Combine(uploadsDir, $"{id:N}.json"), form["metadata"].ToString());

    var part = settings.Parts.FirstOrDefault(p => p.Id == partId);
    return part is null
        ? Results.Ok(new { id, sessionNo, autoReportSkipReason = partId is null ? "부품 미배정" : "등록되지 않은 부품" })
        : Results.Ok(new { id, sessionNo, autoReport = new { fileName = $"{part.PartNo}_{lotNo}_{sessionNo}.xlsx", verdict = "", downloadUrl = "" } });
}).DisableAntiforgery();

// Only tests and tries call this; the subscription starts inactive, like an unpaid account.
api.MapPost("dev/subscription", (DevSetSubscriptionRequest req) =>
{
    var until = string.Equals(req.Status, "active", StringComparison.OrdinalIgnoreCase) && req.DaysFromNow > 0
        ? DateTimeOffset.UtcNow.AddDays(req.DaysFromNow)
        : (DateTimeOffset?)null;
    state.SetSubscription(until);
    return Results.Ok(new { active = until is not null, activeUntil = until });
});

app.Run();

sealed class StubSettings
{
    public string TenantName { get; set; } = "AlriTia";
    public int AccessTokenSeconds { get; set; } = 900;
    public List<StubUser> Users { get; set; } = new();
    public List<PartSummary> Parts { get; set; } = new();
}

sealed class StubUser
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
}

/// <summary>Tokens, the subscription and the session counter, all in memory under one lock.</summary>
sealed class StubState(StubSettings settings)
{
    private readonly object _gate = new();
    private readonly Guid _tenantId = Guid.NewGuid();
    private readonly Dictionary<string, (StubUser User, DateTimeOffset ExpiresAt)> _access = new();
    private readonly Dictionary<string, StubUser> _refresh = new();
    private DateTimeOffset? _subscriptionUntil;
    private Guid? _lastPartId;
    private int _sessionNo;

    public bool SubscriptionActive
    {
        get { lock (_gate) return _subscriptionUntil > DateTimeOffset.UtcNow; }
    }

    public LoginResponse Issue(StubUser user)
    {
        var access = NewToken();
        var refresh = NewToken();
        var expiresAt = DateTimeOffset.UtcNow.AddSeconds(settings.AccessTokenSeconds);
        lock (_gate)
        {
            _access[access] = (user, expiresAt);
            _refresh[refresh] = user;
        }
        return new LoginResponse(access, refresh, expiresAt,
            new UserSummary(user.Id, user.Email, user.DisplayName), new TenantSummary(_tenantId, settings.TenantName));
    }

    /// <summary>A refresh token is good for one exchange.</summary>
    public StubUser? TakeRefresh(string token)
    {
        lock (_gate) return _refresh.Remove(token, out var user) ? user : null;
    }

    public bool IsLive(HttpRequest http)
    {
        var header = http.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.Ordinal)) return false;
        lock (_gate) return _access.TryGetValue(header["Bearer ".Length..], out var entry) && entry.ExpiresAt > DateTimeOffset.UtcNow;
    }

    public void SetSubscription(DateTimeOffset? until)
    {
        lock (_gate) _subscriptionUntil = until;
    }

    /// <summary>The session number moves on when asked to, or when the part differs from the last upload's.</summary>
    public int NextSession(Guid? partId, bool startNew)
    {
        lock (_gate)
        {
            if (startNew || partId != _lastPartId || _sessionNo == 0) _sessionNo++;
            _lastPartId = partId;
            return _sessionNo;
        }
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
}
