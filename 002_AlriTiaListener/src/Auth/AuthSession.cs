namespace AlriTia.Listener.Auth;

/// <summary>
/// 메모리에만 두는 세션. 상태는 한 번에 통째로 바뀌므로 워커 스레드의 refresh 와 UI 스레드가
/// 반쯤 바뀐 토큰을 보지 않는다.
/// </summary>
public sealed class AuthSession : IAuthSession
{
    private volatile AuthSessionState? _state;

    public bool IsAuthenticated => _state is not null;
    public string? AccessToken => _state?.AccessToken;
    public string? RefreshToken => _state?.RefreshToken;
    public DateTimeOffset? ExpiresAt => _state?.ExpiresAt;
    public string? DisplayName => _state?.DisplayName;
    public string? TenantName => _state?.TenantName;

    public void Apply(AuthSessionState state) => _state = state;

    public void Clear() => _state = null;
}
