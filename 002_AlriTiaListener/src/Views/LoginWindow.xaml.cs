/*
 * Sends the entered email and password to the backend login and, on success, copies the returned
 * tokens, user and tenant into the shared auth session before closing; failures stay on screen as
 * status text.
 */
using System.Windows;
using AlriTia.Listener.Auth;
using AlriTia.Listener.Backend;

namespace AlriTia.Listener.Views;

public partial class LoginWindow : Window
{
    private readonly BackendClient _client;
    private readonly IAuthSession _session;

    public LoginWindow(BackendClient client, IAuthSession session)
    {
        _client = client;
        _session = session;
        InitializeComponent();
    }

    private async void OnLoginClick(object sender, RoutedEventArgs e)
    {
        var email = EmailBox.Text?.Trim() ?? string.Empty;
        var password = PasswordBox.Password ?? string.Empty;

        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            StatusText.Text = "이메일과 비밀번호를 입력하세요.";
            return;
        }

        // Blocks a second parallel login; the finally re-enables it on every exit, including the
        // null-response return.
        LoginButton.IsEnabled = false;
        StatusText.Text = "로그인 중...";

        try
        {
            var response = await _client.LoginAsync(email, password, CancellationToken.None);
            // A null response means rejected credentials, not an exception, so the window stays
            // open for retry.
            if (response is null)
            {
                StatusText.Text = "로그인 실패. 자격 증명을 확인하세요.";
                return;
            }

            _session.Apply(new AuthSessionState(
                response.AccessToken,
                response.RefreshToken,
                response.AccessTokenExpiresAt,
                response.User.Id,
                response.User.Email,
                response.User.DisplayName,
                response.Tenant.Id,
                response.Tenant.Name));

            // Reached only if Apply succeeds; otherwise the catch shows the error and the window
            // stays open.
            Close();
        }
        catch (Exception ex)
        {
            StatusText.Text = $"오류: {ex.Message}";
        }
        finally
        {
            LoginButton.IsEnabled = true;
        }
    }
}
