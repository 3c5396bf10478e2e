/*
 * Configures logging, then builds a dependency-injection container of singletons, including pack
 * info downloaded at startup. Once the framework is initialized, the desktop lifetime gets its
 * MainWindow from that container.
 */
using Solnodor.BririnexPack.ZenteRex.PackInfo;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ObvaVex.Assets;
using ObvaVex.Managers;
using ObvaVex.Services;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Configuration;
using System.Reflection;
using System.Threading;

namespace ObvaVex;

public partial class App : Application
{

    private readonly IServiceProvider serviceProvider;
    public App()
    {
        // Logging is set up before any service is built, from a configuration embedded in this
        // assembly.
        LogManager.Setup().LoadConfigurationFromAssemblyResource(typeof(App).GetTypeInfo().Assembly);

        var services = new ServiceCollection();
        ConfigureServices(services);
        // The constructor builds the provider, so it exists before
        // OnFrameworkInitializationCompleted resolves MainWindow.
        serviceProvider = services.BuildServiceProvider();
    }

    public void ConfigureServices(ServiceCollection services)
    {
        // This waits for the download to finish, and the exe's appSettings must contain a
        // PackInfoUri entry.
        var packInfo = PackInfo.GetPackInfoFromWeb(
            ConfigurationManager.OpenExeConfiguration(GetType().Assembly.Location).AppSettings.Settings["PackInfoUri"].Value).Result;
        services.AddSingleton(packInfo);

        services.AddSingleton<IMinecraftLauncherService, MinecraftLauncherService>();

        services.AddSingleton<ILoginService, LoginService>();


        services.AddSingleton<IInstanceFileManager, InstanceFileManager>();
        services.AddSingleton<SavedSessionManager>();
        services.AddSingleton<LauncherConfigurationManager>();
        services.AddSingleton<WebView2InstallationManager>();

        services.AddSingleton(ConfigurationManager.OpenExeConfiguration(GetType().Assembly.Location));

        services.AddSingleton<MainWindow>();
    }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Localized strings use the culture of the thread that starts the UI.
        Assets.Resources.Culture = Thread.CurrentThread.CurrentCulture;
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // On a non-desktop lifetime, no main window is assigned.
            desktop.MainWindow = serviceProvider.GetService<MainWindow>();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
