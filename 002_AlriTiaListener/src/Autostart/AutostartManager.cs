/*
 * Manages a value named after the program under the current user's Run key, pointing at the
 * running exe, so Windows starts the program at sign-in; callers can check, add or remove that
 * value.
 */
using Microsoft.Win32;

namespace AlriTia.Listener.Autostart;

/// <summary>
/// 현재 사용자의 Windows 시작 프로그램(HKCU\...\Run) 항목으로 실행 중인 exe 를 등록·해제한다.
/// </summary>
public sealed class AutostartManager
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "AlriTia Listener";

    public bool IsEnabled
    {
        get
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath);
            // Only a string value counts as enabled; a missing key or a value of another type
            // gives false.
            return key?.GetValue(ValueName) is string;
        }
    }

    public void Enable()
    {
        var exe = Environment.ProcessPath
            ?? throw new InvalidOperationException("실행 파일 경로를 확인할 수 없습니다.");
        using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
        // The path is quoted so the command stays whole when a folder name contains spaces.
        key.SetValue(ValueName, $"\"{exe}\"");
    }

    public void Disable()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true);
        // OpenSubKey gives null when the key is absent, and a missing value is ignored, so Disable
        // can run repeatedly without error.
        key?.DeleteValue(ValueName, throwOnMissingValue: false);
    }
}
