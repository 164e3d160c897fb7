namespace AlriTia.Listener.Auth;

/// <summary>
/// 로그인 세션. 창들과 업로드 워커가 같은 인스턴스를 공유한다.
/// </summary>
public interface IAuthSession
{
    bool IsAuthenticated { get; }
    string? AccessToken { get; }
    string? RefreshToken { get; }
    DateTimeOffset? ExpiresAt { get; }
    string? DisplayName { get; }
    string? TenantName { get; }

    void Apply(AuthSessionState state);
    void Clear();
}
