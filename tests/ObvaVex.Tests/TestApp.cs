using System.Diagnostics;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia.Controls;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.ViewModels;
using MsBox.Avalonia.Windows;
using ObvaVex.Tests;
using Solnodor.BririnexPack.ZenteRex.PackInfo;
using TestOptionSelector.ViewModels;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: AssemblyFixture(typeof(StandIns))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObvaVex.Tests;

/// <summary>
/// Runs the launcher headless as the program joins it, against the stand-ins of stubs/: the pack
/// server on 127.0.0.1:8765, Explorer and the WebView2 installer on the PATH, and an application
/// data folder of its own, emptied before each test.
/// </summary>
public static class TestApp
{
    public const string PackServer = "http://127.0.0.1:8765/";
    public static readonly string AppData = Directory.CreateTempSubdirectory("obvavex-tests").FullName;
    public static readonly ClassicDesktopStyleApplicationLifetime Lifetime = new() { ShutdownMode = ShutdownMode.OnExplicitShutdown };

    public static AppBuilder BuildAvaloniaApp()
    {
        var builder = AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions())
            .AfterPlatformServicesSetup(_ =>
            {
                foreach (var folder in Directory.GetDirectories(AppData))
                    Directory.Delete(folder, true);
            });
        // The program runs with the desktop lifetime, which the message boxes need; the headless
        // session has no public way to give it one.
        typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(builder, Lifetime);
        return builder;
    }

    /// <summary>
    /// Starts the launcher window again, as App builds it at the program's start. App waits for the
    /// pack description there, which the test's own UI thread can't do, hence another thread.
    /// </summary>
    public static async Task<(MainWindow Window, PackInfo Pack)> Start()
    {
        var services = new ServiceCollection();
        var app = (App)Application.Current!;
        await Task.Run(() => app.ConfigureServices(services));
        var provider = services.BuildServiceProvider();
        var window = provider.GetRequiredService<MainWindow>();
        window.Show();
        return (window, provider.GetRequiredService<PackInfo>());
    }

    /// <summary>Clicks the button that shows this text.</summary>
    public static void Click(Window window, string text) => window.GetLogicalDescendants().OfType<Button>()
        .First(b => b.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == text))
        .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Waits for a message box, answers it and gives its message.</summary>
    public static async Task<string> Answer(ButtonResult answer)
    {
        MsBoxWindow? box = null;
        await Until(() => (box = Lifetime.Windows.OfType<MsBoxWindow>().FirstOrDefault()) is not null);
        var message = ((AbstractMsBoxViewModel)box!.DataContext!).ContentMessage;
        var view = (MsBoxStandardView)box.Content!;
        view.SetButtonResult(answer);
        view.Close();
        await Until(() => !Lifetime.Windows.Contains(box));
        return message;
    }

    public static async Task NoMessageBox()
    {
        await Task.Delay(300);
        Assert.Empty(Lifetime.Windows.OfType<MsBoxWindow>());
    }

    public static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 400 && !done(); i++)
            await Task.Delay(25);
        Assert.True(done(), "timed out");
    }

    public static TextBox Box(this Window window, string name) => window.FindControl<TextBox>(name)!;

    public static string? PlayerName(this Window window) => window.FindControl<TextBlock>("tbkUsernameDisplay")!.Text;

    public static List<OptionNode> Tree(this Window window) =>
        window.FindControl<TreeView>("optionTreeView")!.Items.Cast<OptionNode>().ToList();

    public static string GameLog(this PackInfo pack) => Path.Combine(pack.ProfilePath, "logs", "latest.log");
}

/// <summary>
/// Points the launcher at the stand-ins and serves the stand-in pack server while the tests run.
/// </summary>
public sealed class StandIns : IDisposable
{
    private readonly Process _server;

    public StandIns()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "ObvaVex.slnx")))
            root = Path.GetDirectoryName(root)!;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestApp.AppData);
        Environment.SetEnvironmentVariable("MODRINTH_API_URL", TestApp.PackServer + "v2/");
        Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "WindowsPrograms") + ":" + Environment.GetEnvironmentVariable("PATH"));
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "ObvaVex.local.config"),
            $"<appSettings><add key=\"PackInfoUri\" value=\"{TestApp.PackServer}TestServer/SkyTest10.json\" /></appSettings>");

        _server = Process.Start(new ProcessStartInfo("python3",
            ["-m", "http.server", "8765", "--bind", "127.0.0.1", "--directory", Path.Combine(root, "stubs", "PackServer")])
            { RedirectStandardOutput = true, RedirectStandardError = true })!;
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();
        using var client = new HttpClient();
        for (var i = 0; i < 100 && !Answers(client); i++)
            Thread.Sleep(100);
    }

    private static bool Answers(HttpClient client)
    {
        try { return client.GetAsync(TestApp.PackServer).Result.IsSuccessStatusCode; }
        catch (AggregateException) { return false; }
    }

    public void Dispose() => _server.Kill();
}
