/*
 * Starts the dashboard. With AlwaysAdmin set in an unelevated process it asks Windows to start the
 * program again as Administrator and ends this one; a refused request goes on unelevated. The
 * --startup argument that SettingsStore.SetStartup writes into the Run entry creates the main
 * window hidden, so only the tray icon appears; otherwise the splash runs first. The application
 * ends only through MainWindow.CloseApp (ShutdownMode is OnExplicitShutdown in App.xaml).
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace UpdateForgeUltimate;

public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        if (SettingsStore.Load().AlwaysAdmin && !Environment.IsPrivilegedProcess)
        {
            try { Process.Start(new ProcessStartInfo(Environment.ProcessPath!, e.Args) { UseShellExecute = true, Verb = "runas" }); Shutdown(); return; }
            catch (Win32Exception) { }
        }
        if (e.Args.Contains("--startup")) { new MainWindow(); return; }
        await new SplashWindow().RunAsync();
        new MainWindow().Show();
    }
}
