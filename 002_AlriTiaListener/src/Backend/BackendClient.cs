/*
 * Wraps the listener's HTTP calls to the backend: login, token refresh, the part list and
 * multipart measurement-dump uploads. Before each authorized call, EnsureAuthAsync checks the
 * access token in the shared IAuthSession. If the token is missing or within a minute of expiry,
 * it trades the refresh token for a new one under a single-slot semaphore and writes the result
 * back to the session. NewAuthorized then stamps the current access token as a Bearer header.
 * Failures mostly come back as empty lists, null or a failed UploadResult rather than exceptions,
 * and upload responses are searched for an auto-report, a skip reason or a payment message.
 */
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using AlriTia.Contracts.Auth;
using AlriTia.Contracts.Reports;
using AlriTia.Listener.Auth;
using AlriTia.Listener.Sources;

namespace AlriTia.Listener.Backend;

/// <summary>
/// 백엔드(AlriTia.Api) 호출 전담. 로그인 / 부품 목록 / 측정 덤프 업로드.
/// 세션은 호출부에서 주입받은 AuthSession을 단일 진실 원천으로 사용한다 (모든 요청에 Bearer).
/// Access token이 만료 직전이면 요청 전에 refresh token으로 자동 교환한다.
/// </summary>
public sealed class BackendClient
{
    private readonly HttpClient _http;
    private readonly IAuthSession _session;
    private readonly ILogger<BackendClient> _logger;
    private readonly ListenerSettings _settings;
    /// <summary>
    /// Single-slot gate so that concurrent callers who all find the token stale trigger only one
    /// refresh; the others wait and then see the renewed expiry.
    /// </summary>
    private readonly SemaphoreSlim _refreshGate;

    public BackendClient(
        HttpClient http,
        IOptions<ListenerSettings> options,
        IAuthSession session,
        ILogger<BackendClient> logger)
    {
        _http = http;
        _session = session;
        _logger = logger;
        _settings = options.Value;
        _refreshGate = new SemaphoreSlim(1, 1);
    }

    public string BackendUrl => _settings.BackendUrl;

    /// <summary>
    /// Returns true when a usable access token is in the session, refreshing it first if needed;
    /// false means the caller must skip its request because a new login is required.
    /// </summary>
    private async Task<bool> EnsureAuthAsync(CancellationToken ct)
    {
        // Sixty-second margin: a token expiring in 45 seconds counts as stale and is refreshed, so
        // it cannot lapse mid-request. A null ExpiresAt also falls through to the refresh path.
        if (_session.ExpiresAt is { } exp && exp > DateTimeOffset.UtcNow.AddSeconds(60))
        {
            return true; // 유효한 token
        }

        var refresh = _session.RefreshToken;
        // Without a refresh token nothing can be renewed, so false is returned and the session is
        // left untouched.
        if (string.IsNullOrEmpty(refresh))
        {
            return false; // 재로그인 필요
        }

        await _refreshGate.WaitAsync(ct);
        try
        {
            // double-check: 다른 호출이 먼저 refresh 했을 수 있음
            if (_session.ExpiresAt is { } exp2 && exp2 > DateTimeOffset.UtcNow.AddSeconds(60))
            {
                return true;
            }

            // Uses the refresh token as it stands after the wait, falling back to the one read
            // before waiting if the session now holds none.
            var resp = await RefreshAsync(_session.RefreshToken ?? refresh, ct);
            if (resp is null)
            {
                _logger.LogWarning("토큰 refresh 실패 — 세션을 초기화합니다.");
                // A rejected refresh clears the whole session rather than leaving a stale token
                // behind.
                _session.Clear();
                return false;
            }

            // Replaces every session field at once from the refresh response, including the
            // rotated refresh token and the user and tenant details.
            _session.Apply(new AuthSessionState(
                resp.AccessToken,
                resp.RefreshToken,
                resp.AccessTokenExpiresAt,
                resp.User.Id,
                resp.User.Email,
                resp.User.DisplayName,
                resp.Tenant.Id,
                resp.Tenant.Name));
            return true;
        }
        finally
        {
            // Released in finally so that an exception or cancellation inside RefreshAsync does
            // not leave later callers blocked on the gate.
            _refreshGate.Release();
        }
    }

    /// <summary>
    /// Returns the parsed response on success and null on any non-success status; it does not write
    /// to the session, so the caller must apply the result. Transport exceptions propagate.
    /// </summary>
    public async Task<LoginResponse?> LoginAsync(string email, string password, CancellationToken ct)
    {
        _logger.LogInformation("로그인 시도: {Email} → {BackendUrl}", email, _settings.BackendUrl);
        var resp = await _http.PostAsJsonAsync("auth/login", new LoginRequest(email, password), ct);
        if (!resp.IsSuccessStatusCode)
        {
            _logger.LogWarning("로그인 실패 {Status} ({Email})", (int)resp.StatusCode, email);
            return null;
        }
        var dto = await resp.Content.ReadFromJsonAsync<LoginResponse>(ct);
        _logger.LogInformation("로그인 성공: {Email} / tenant={Tenant}", email, dto?.Tenant.Name);
        return dto;
    }

    /// <summary>
    /// Called by EnsureAuthAsync while it holds the gate; the anonymous object sends the token in a
    /// JSON field named refreshToken, and null is returned on any non-success status.
    /// </summary>
    public async Task<LoginResponse?> RefreshAsync(string refreshToken, CancellationToken ct)
    {
        _logger.LogInformation("토큰 refresh 시도");
        var resp = await _http.PostAsJsonAsync("auth/refresh", new { refreshToken }, ct);
        if (!resp.IsSuccessStatusCode)
        {
            _logger.LogWarning("토큰 refresh 실패 {Status}", (int)resp.StatusCode);
            return null;
        }
        var dto = await resp.Content.ReadFromJsonAsync<LoginResponse>(ct);
        _logger.LogInformation("토큰 refresh 성공 / tenant={Tenant}", dto?.Tenant.Name);
        return dto;
    }

    /// <summary>
    /// Returns an empty list when auth cannot be ensured, on a non-success status, or when the body
    /// deserializes to null; exceptions from SendAsync propagate.
    /// </summary>
    public async Task<IReadOnlyList<PartSummary>> ListPartsAsync(CancellationToken ct)
    {
        if (!await EnsureAuthAsync(ct)) return Array.Empty<PartSummary>();

        // The relative path is resolved against the HttpClient's BaseAddress.
        using var request = NewAuthorized(HttpMethod.Get, "parts");
        using var resp = await _http.SendAsync(request, ct);
        if (!resp.IsSuccessStatusCode)
        {
            _logger.LogWarning("부품 목록 조회 실패 {Status}", (int)resp.StatusCode);
            return Array.Empty<PartSummary>();
        }
        var list = await resp.Content.ReadFromJsonAsync<List<PartSummary>>(ct);
        return list ?? new List<PartSummary>();
    }

    public async Task<UploadResult> UploadDumpAsync(
        MeasurementDumpPayload payload,
        Stream fileStream,
        Guid? partId,
        string? lotNo,
        bool startNewSession,
        CancellationToken ct)
    {
        if (!await EnsureAuthAsync(ct))
        {
            return new UploadResult(false, "로그인이 필요합니다.");
        }

        // sourceKey and metadata are always sent, while partId, lotNo and startNewSession are
        // added only when present, so the backend sees an absent field rather than an empty one;
        // startNewSession is only ever sent as true.
        using var content = new MultipartFormDataContent();
        content.Add(new StringContent(payload.SourceKey), "sourceKey");
        content.Add(new StringContent(payload.ParsedJson), "metadata");
        if (partId is { } pid)
        {
            content.Add(new StringContent(pid.ToString()), "partId");
        }
        if (!string.IsNullOrWhiteSpace(lotNo))
        {
            content.Add(new StringContent(lotNo), "lotNo");
        }
        if (startNewSession)
        {
            content.Add(new StringContent("true"), "startNewSession");
        }

        // The file goes in as the "file" part, carrying the original file name and a content type
        // guessed from its extension.
        var filePart = new StreamContent(fileStream);
        filePart.Headers.ContentType = new MediaTypeHeaderValue(GuessContentType(payload.SourceFileName));
        content.Add(filePart, "file", payload.SourceFileName);

        using var request = NewAuthorized(HttpMethod.Post, "measurement-dumps");
        request.Content = content;

        _logger.LogInformation(
            "업로드 시작: source={Source} file={File} part={Part} lot={Lot} newSession={NewSession} size={Size}",
            payload.SourceKey, payload.SourceFileName, partId, lotNo, startNewSession, fileStream.Length);
        // Only sending and reading the response are inside the try; exceptions from
        // EnsureAuthAsync or from building the form reach the caller.
        try
        {
            using var resp = await _http.SendAsync(request, ct);
            var body = await resp.Content.ReadAsStringAsync(ct);
            if (resp.IsSuccessStatusCode)
            {
                _logger.LogInformation("업로드 완료: {File}", payload.SourceFileName);
                var report = TryParseAutoReport(body);
                // A skip reason is looked for only when no auto-report object came back.
                var skipReason = report is null ? TryParseSkipReason(body) : null;
                return new UploadResult(true, null, report, skipReason);
            }
            if (resp.StatusCode == HttpStatusCode.PaymentRequired)
            {
                var message = TryParseMessage(body) ?? "구독이 만료되어 업로드할 수 없습니다. 결제 후 다시 이용할 수 있습니다.";
                _logger.LogWarning("구독 만료로 업로드 거부(402): {File}", payload.SourceFileName);
                // A 402 gets its own result carrying the server's message or a default text, with
                // the last argument true to mark the subscription case.
                return new UploadResult(false, message, null, null, true);
            }
            _logger.LogWarning("업로드 실패 {Status}: {Body}", (int)resp.StatusCode, body);
            // Other statuses produce text such as "500 Internal Server Error"; the body is only
            // logged.
            return new UploadResult(false, $"{(int)resp.StatusCode} {resp.ReasonPhrase}");
        }
        catch (Exception ex)
        {
            // Any exception from sending or reading, including cancellation through ct, becomes a
            // failed result carrying its message.
            _logger.LogError(ex, "업로드 중 오류: {File}", payload.SourceFileName);
            return new UploadResult(false, ex.Message);
        }
    }

    /// <summary>백엔드 업로드 응답의 <c>autoReport</c> 객체를 꺼낸다. 없거나 파싱 실패면 null.</summary>
    private static AutoReportSummary? TryParseAutoReport(string body)
    {
        if (string.IsNullOrWhiteSpace(body)) return null;
        try
        {
            using var doc = JsonDocument.Parse(body);
            // Anything other than a JSON object under autoReport yields null.
            if (!doc.RootElement.TryGetProperty("autoReport", out var ar) || ar.ValueKind != JsonValueKind.Object)
                return null;
            // Missing or non-string fields become empty strings, so a partial object still yields
            // a summary.
            string Get(string key) => ar.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String
                ? v.GetString() ?? string.Empty
                : string.Empty;
            return new AutoReportSummary(Get("fileName"), Get("verdict"), Get("downloadUrl"));
        }
        catch
        {
            // Malformed JSON makes Parse throw; it is turned into null so that a successful upload
            // is not reported as failed.
            return null;
        }
    }

    /// <summary>응답의 <c>message</c> 를 꺼낸다. 없거나 파싱 실패면 null.</summary>
    private static string? TryParseMessage(string body)
    {
        if (string.IsNullOrWhiteSpace(body)) return null;
        try
        {
            using var doc = JsonDocument.Parse(body);
            // Only a string message counts; a number or object yields null, and the caller then
            // falls back to its default text.
            return doc.RootElement.TryGetProperty("message", out var v)
                && v.ValueKind == JsonValueKind.String
                ? v.GetString()
                : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>응답의 <c>autoReportSkipReason</c> 을 꺼낸다. 없거나 파싱 실패면 null.</summary>
    private static string? TryParseSkipReason(string body)
    {
        if (string.IsNullOrWhiteSpace(body)) return null;
        try
        {
            using var doc = JsonDocument.Parse(body);
            return doc.RootElement.TryGetProperty("autoReportSkipReason", out var v)
                && v.ValueKind == JsonValueKind.String
                ? v.GetString()
                : null;
        }
        catch
        {
            return null;
        }
    }

    private HttpRequestMessage NewAuthorized(HttpMethod method, string relativeUrl)
    {
        var request = new HttpRequestMessage(method, relativeUrl);
        // With no access token the request goes out without an Authorization header.
        if (!string.IsNullOrWhiteSpace(_session.AccessToken))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _session.AccessToken);
        }
        return request;
    }

    private static string GuessContentType(string fileName)
    {
        // Lower-cased so that "Report.CSV" maps to text/csv; a name without an extension gives an
        // empty string and falls through to octet-stream.
        var ext = Path.GetExtension(fileName).ToLowerInvariant();
        return ext switch
        {
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".csv" => "text/csv",
            ".xml" => "application/xml",
            ".json" => "application/json",
            _ => "application/octet-stream"
        };
    }
}
