/*
 * Hosts the WPF application on a .NET generic host. OnStartup builds the host with the
 * executable's directory as the configuration base path, registers every service, view model and
 * view as a singleton, starts the host and shows the MainWindow resolved from the container.
 * OnExit stops and disposes the host. Between those two events the static host backs GetService,
 * which views use to fetch singletons such as their view models.
 */
using System.Windows;
using BravoLin.Services;
using BravoLin.ViewModels;
using BravoLin.Views.UserControls;
using BravoLin.Views.Windows;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace BravoLin;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Null before OnStartup and after OnExit; GetService dereferences it without a check, so it
    /// works only between those two events.
    /// </summary>
    private static IHost? host;

    public static T GetService<T>() where T : class => host!.Services.GetService(typeof(T)) as T ?? throw new Exception("App.GetService exception. The requested service \"T\" was not found in the service register.");

    public App()
    {
        // Blocks the calling thread for 1.5 seconds before any startup work runs.
        Thread.Sleep(1500);
    }

    private async void OnStartup(object sender, StartupEventArgs e)
    {
        var appLocation = AppContext.BaseDirectory;
        host = Host.CreateDefaultBuilder(e.Args)
            .ConfigureAppConfiguration(c => { c.SetBasePath(appLocation!); })
            .ConfigureServices(ConfigureServices)
            .Build();

        await host.StartAsync();

        host.Services.GetRequiredService<MainWindow>().Show();
    }

    private void ConfigureServices(HostBuilderContext context, IServiceCollection services)
    {
        services.AddSingleton<DeviceCollectionManager>()
            .AddSingleton<StandardDiscoverClient>()
            .AddSingleton<LegacyToolboxDiscoverClient>()
            .AddSingleton<MainWindowViewModel>()
            .AddSingleton<MainWindow>()
            .AddSingleton<DevicesGridUserControl>()
            .AddSingleton<DevicesGridViewModel>()
            .AddSingleton<HelpDialog>()
            .AddSingleton<ConfigureDeviceDialog>()
            .AddSingleton<StandardDeviceConfigureViewModel>();
    }

    private async void OnExit(object sender, ExitEventArgs e)
    {
        await host!.StopAsync();
        host.Dispose();
        host = null;
    }
}
