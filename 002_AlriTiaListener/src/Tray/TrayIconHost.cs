/*
 * Places a Windows Forms notification-area icon beside a WPF application, with a menu to open the
 * main window, open the log folder under local app data, or shut the application down. Menu and
 * double-click handlers that touch WPF windows or shut the application down run through the WPF
 * dispatcher. Opening shows the login window while the session from the service provider is
 * unauthenticated, otherwise shows and restores the main window. The icon exists only between Show
 * and Dispose.
 */
using System.Drawing;
using System.IO;
using System.Diagnostics;
using WinForms = System.Windows.Forms;
using WpfApp = System.Windows.Application;
using Microsoft.Extensions.DependencyInjection;
using AlriTia.Listener.Auth;
using AlriTia.Listener.Views;

namespace AlriTia.Listener.Tray;

public sealed class TrayIconHost : IDisposable
{
    private readonly WpfApp _app;
    private readonly IServiceProvider _services;
    /// <summary>
    /// Null until Show runs, and again after Dispose.
    /// </summary>
    private WinForms.NotifyIcon? _notifyIcon;

    public TrayIconHost(WpfApp app, IServiceProvider services)
    {
        _app = app;
        _services = services;
    }

    public void Show()
    {
        var menu = new WinForms.ContextMenuStrip();
        var openItem = new WinForms.ToolStripMenuItem("열기");
        openItem.Click += (_, _) => OpenMain();

        var logsItem = new WinForms.ToolStripMenuItem("로그 폴더 열기");
        logsItem.Click += (_, _) => OpenLogsFolder();

        var exitItem = new WinForms.ToolStripMenuItem("종료");
        // Shutdown goes through the WPF dispatcher so it runs on the thread that owns the
        // application.
        exitItem.Click += (_, _) => _app.Dispatcher.Invoke(() => _app.Shutdown());

        menu.Items.Add(openItem);
        menu.Items.Add(logsItem);
        menu.Items.Add(new WinForms.ToolStripSeparator());
        menu.Items.Add(exitItem);

        _notifyIcon = new WinForms.NotifyIcon
        {
            Text = "AlriTia Listener",
            Icon = LoadIcon(),
            Visible = true,
            ContextMenuStrip = menu,
        };

        _notifyIcon.DoubleClick += (_, _) => OpenMain();
    }

    private void OpenMain()
    {
        _app.Dispatcher.Invoke(() =>
        {
            // The session is resolved on every open, so the login check reflects the state at
            // click time.
            var session = _services.GetRequiredService<IAuthSession>();
            if (!session.IsAuthenticated)
            {
                var login = _services.GetRequiredService<LoginWindow>();
                login.Show();
                login.Activate();
                return;
            }

            var main = _services.GetRequiredService<MainWindow>();
            if (!main.IsVisible)
            {
                main.Show();
            }
            // Resetting to Normal restores a minimized window before Activate brings it forward.
            main.WindowState = System.Windows.WindowState.Normal;
            main.Activate();
        });
    }

    private static void OpenLogsFolder()
    {
        var logsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AlriTia",
            "Logs");
        // CreateDirectory leaves an existing folder alone, so the shell always has a real path to
        // open.
        Directory.CreateDirectory(logsPath);

        try
        {
            // Shell execution opens the folder itself; any failure is swallowed so the menu click
            // never throws.
            Process.Start(new ProcessStartInfo
            {
                FileName = logsPath,
                UseShellExecute = true
            });
        }
        catch
        {
            // ignore
        }
    }

    private static Icon LoadIcon()
    {
        // Use the process executable icon so we don't ship a separate resource.
        try
        {
            var exe = Environment.ProcessPath;
            if (!string.IsNullOrEmpty(exe))
            {
                var icon = Icon.ExtractAssociatedIcon(exe);
                if (icon is not null)
                {
                    return icon;
                }
            }
        }
        catch
        {
            // ignore
        }

        // Used when there is no process path or extraction fails.
        return SystemIcons.Application;
    }

    public void Dispose()
    {
        if (_notifyIcon is not null)
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            // Clearing the field makes a repeated Dispose do nothing.
            _notifyIcon = null;
        }
    }
}
