using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using AlriTia.Listener.Autostart;
using AlriTia.Listener.Tray;
using AlriTia.Listener.Views;

namespace AlriTia.Listener;

/// <summary>
/// 트레이 상주 프로그램의 시작점. 종료는 트레이의 "종료"로만 한다(ShutdownMode=OnExplicitShutdown).
/// </summary>
public partial class App : Application
{
    private IHost? _host;
    private TrayIconHost? _tray;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // appsettings.json 은 exe 옆에서 읽는다.
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
        {
            Args = e.Args,
            ContentRootPath = AppContext.BaseDirectory,
        });
        // 트레이의 "로그 폴더 열기"가 여는 폴더.
        builder.Logging.AddFile(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AlriTia", "Logs", "listener-{Date}.log"));
        builder.Services.AddListenerServices(builder.Configuration);
        // 닫힌 창은 다시 Show 할 수 없으므로 로그인 창은 매번 새로 만든다. 메인 창은 하나를 숨겼다 보인다.
        builder.Services.AddTransient<LoginWindow>();
        builder.Services.AddSingleton<MainWindow>();
        builder.Services.AddSingleton<AutostartManager>();

        _host = builder.Build();
        await _host.StartAsync();

        _tray = new TrayIconHost(this, _host.Services);
        _tray.Show();
        _host.Services.GetRequiredService<LoginWindow>().Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _tray?.Dispose();
        if (_host is not null)
        {
            _host.StopAsync(TimeSpan.FromSeconds(5)).GetAwaiter().GetResult();
            _host.Dispose();
        }
        base.OnExit(e);
    }
}
