using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using MsBox.Avalonia.Enums;
using ObvaVex.Assets;
using ObvaVex.Managers;
using ObvaVex.Models;
using Solnodor.BririnexPack.ZenteRex.ModPacks;
using Solnodor.BririnexPack.ZenteRex.PackInfo;

namespace ObvaVex.Tests;

/// <summary>The jobs of the launcher's window, clicked through as a player does.</summary>
public class LauncherTests
{
    [AvaloniaFact]
    public void StartShowsThePackWindow()
    {
        var window = (MainWindow)TestApp.Lifetime.MainWindow!;

        Assert.Equal("Obtedex 2 - powered by ObvaVex v0.2.0", window.Title);
        Assert.NotNull(window.Icon);
        Assert.IsType<ImageBrush>(window.FindControl<Border>("Border")!.Background);
        Assert.Equal("Steve", window.PlayerName());
        Assert.NotNull(window.FindControl<Image>("imgUserDisplay")!.Source);
        Assert.Equal(["Performance", "Visuals"], window.Tree().Select(n => n.Title));
    }

    [AvaloniaFact]
    public async Task InitialChoiceIsWhatIsInstalledElseTheDefaultCategories()
    {
        var (window, pack) = await TestApp.Start();
        // Nothing is installed yet, so the default categories are ticked: Performance is, Visuals
        // is not.
        Assert.Equal([true, false], window.Tree().Select(n => n.IsSelected));

        var zoomify = pack.OptionalCategories.Single(c => c.Lib == "Visuals").Elements!.Single();
        await new ModPackInstaller(pack, pack.ProfilePath).Install([], [zoomify]);
        window.PrepareOptionalModTree();

        // Only part of Visuals is installed, so that node is mixed (null) and Performance is no
        // longer ticked.
        Assert.Equal([false, null], window.Tree().Select(n => n.IsSelected));
        Assert.Equal([zoomify], window.Tree().SelectMany(n => n.GetSelectedElements()));
    }

    [AvaloniaFact]
    public async Task LaunchInstallsTheGameAndThePackThenStartsTheGame()
    {
        var (window, pack) = await TestApp.Start();
        window.FindControl<CheckBox>("cbCloseAfterInstall")!.IsChecked = true;

        TestApp.Click(window, Resources.Launch);
        Assert.Equal(Resources.DefaultUsernameWarning, await TestApp.Answer(ButtonResult.Yes));
        // With close-after-install ticked, the window hides once the game has started.
        await TestApp.Until(() => !window.IsVisible);

        var version = Path.Combine(pack.ProfilePath, "versions", pack.FullVersionName, pack.FullVersionName + ".json");
        foreach (var file in new[] { version, "mods/sodium.jar", "mods/modmenu.jar", "mods/entityculling.jar",
                     "config/sodium-options.json", ".bririnexPackManifest.json", "SkyTest10.json" })
            await TestApp.Until(() => File.Exists(Path.Combine(pack.ProfilePath, file)));
        // Visuals is not a default category, so its mod stays out.
        Assert.False(File.Exists(Path.Combine(pack.ProfilePath, "mods/zoomify.jar")));
        // Options that are not set are left out.
        Assert.Equal([$"Launching {pack.FullVersionName}", "--username", "Steve", "--uuid", OfflineSession.GetDefaultOfflineSession().UUID,
            "--accessToken", "0", "--gameDir", pack.ProfilePath], await File.ReadAllLinesAsync(pack.GameLog()));
    }

    [AvaloniaFact]
    public async Task AFailedDownloadOrLaunchIsShownInABoxAndTheGameIsNotStarted()
    {
        var (window, pack) = await TestApp.Start();
        // A file that cannot be downloaded. Its error line starts with the element's name.
        pack.Elements = pack.Elements.Append(new WebElement("gone.jar", "0", ["mod"], "mods", "Gone", null,
            TestApp.PackServer + "TestServer/files/gone.jar"));

        TestApp.Click(window, Resources.Launch);

        Assert.StartsWith("Gone: ", await TestApp.Answer(ButtonResult.Ok));
        await TestApp.NoMessageBox();
        // The other files are still written when one download fails.
        Assert.True(File.Exists(Path.Combine(pack.ProfilePath, "mods/sodium.jar")));
        Assert.False(File.Exists(pack.GameLog()));

        // The game version is deleted after the launcher installed it.
        pack.Elements = pack.Elements.SkipLast(1);
        Directory.Delete(Path.Combine(pack.ProfilePath, "versions"), true);
        TestApp.Click(window, Resources.Launch);
        await TestApp.Answer(ButtonResult.Yes);
        Assert.Equal(string.Format(Resources.SomethingWentWrong, $"Minecraft {pack.FullVersionName} is not installed."),
            await TestApp.Answer(ButtonResult.Ok));
        Assert.True(window.IsVisible);
    }

    [AvaloniaFact]
    public async Task OpenModpackFolderShowsAnErrorUntilTheFolderExists()
    {
        var (window, pack) = await TestApp.Start();

        TestApp.Click(window, Resources.OpenModpackFolder);
        Assert.Equal(Resources.CannotOpenModpackFolder, await TestApp.Answer(ButtonResult.Ok));

        Directory.CreateDirectory(pack.ProfilePath);
        TestApp.Click(window, Resources.OpenModpackFolder);
        await TestApp.NoMessageBox();

        // Without Explorer on the PATH, the failure is shown.
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", "");
        TestApp.Click(window, Resources.OpenModpackFolder);
        // PATH is restored before awaiting the box, so the empty value only covers the click.
        Environment.SetEnvironmentVariable("PATH", path);
        Assert.StartsWith(string.Format(Resources.SomethingWentWrong, ""), await TestApp.Answer(ButtonResult.Ok));
    }

    [AvaloniaFact]
    public async Task FullReinstallKeepsSavesAndInstallsAgain()
    {
        var (window, pack) = await TestApp.Start();
        var save = Path.Combine(pack.ProfilePath, "saves", "world", "level.dat");
        // A file the pack does not list, used to check that a full reinstall removes it while
        // saves stay.
        var stray = Path.Combine(pack.ProfilePath, "mods", "stray.jar");
        foreach (var file in new[] { save, stray })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, "kept?");
        }

        TestApp.Click(window, Resources.FullReinstall);
        // Four boxes in this order: the warning, the done message, then the default-name warning
        // before launch.
        Assert.Equal(Resources.FullReinstallWarning, await TestApp.Answer(ButtonResult.Yes));
        Assert.Equal(Resources.FullReinstallDone, await TestApp.Answer(ButtonResult.Ok));
        Assert.Equal(Resources.DefaultUsernameWarning, await TestApp.Answer(ButtonResult.Yes));
        await TestApp.Until(() => File.Exists(pack.GameLog()));

        Assert.True(File.Exists(save));
        Assert.False(File.Exists(stray));
        Assert.True(File.Exists(Path.Combine(pack.ProfilePath, "mods/sodium.jar")));
    }

    [AvaloniaFact]
    public async Task LaunchOptionsAreSavedShownAgainAndUsedAtLaunch()
    {
        var (window, pack) = await TestApp.Start();
        window.Box("tbxScreenWidth").Text = "1280";
        window.Box("tbxScreenHeight").Text = "tall";
        TestApp.Click(window, Resources.Save);
        // An invalid value rejects the whole save and is quoted back. The valid width is not
        // stored either.
        Assert.Contains("\"tall\"", await TestApp.Answer(ButtonResult.Ok));
        Assert.Null(window.Config!.LaunchOptions.ScreenWidth);

        window.Box("tbxMemory").Text = "3072";
        window.Box("tbxJvmArguments").Text = "-XX:+UseG1GC -Xss2M";
        // A blank field counts as not set and comes back empty.
        window.Box("tbxScreenHeight").Text = " ";
        TestApp.Click(window, Resources.Save);
        await TestApp.Until(() => File.Exists(Path.Combine(TestApp.AppData, "ObvaVex", "configuration.json")));

        var (again, _) = await TestApp.Start();
        await TestApp.Until(() => again.Box("tbxMemory").Text == "3072");
        Assert.Equal("-XX:+UseG1GC -Xss2M", again.Box("tbxJvmArguments").Text);
        Assert.Equal("1280", again.Box("tbxScreenWidth").Text);
        Assert.Null(again.Box("tbxScreenHeight").Text);

        TestApp.Click(again, Resources.Launch);
        await TestApp.Answer(ButtonResult.Yes);
        await TestApp.Until(() => File.Exists(pack.GameLog()));
        var arguments = await File.ReadAllLinesAsync(pack.GameLog());
        // Memory is given in megabytes as -Xmx, and the JVM arguments are split on spaces.
        Assert.Equal(["-Xmx3072M", "-XX:+UseG1GC", "-Xss2M"], arguments[1..4]);
        // The width comes last. The height, not set, is left out.
        Assert.Equal(["--width", "1280"], arguments[^2..]);
    }

    [AvaloniaFact]
    public async Task OfflineNameIsTakenSavedAndRestoredButABlankOneIsIgnored()
    {
        var (window, _) = await TestApp.Start();
        // A blank name is ignored and the default player stays.
        window.Box("tbxUsername").Text = "  ";
        TestApp.Click(window, "check");
        Assert.Equal("Steve", window.PlayerName());

        window.Box("tbxUsername").Text = "Alex";
        TestApp.Click(window, "check");
        Assert.Equal("Alex", window.PlayerName());
        // An accepted name clears the text box.
        Assert.Empty(window.Box("tbxUsername").Text!);

        await TestApp.Until(() => File.Exists(Path.Combine(TestApp.AppData, "ObvaVex", "session.json")));
        var (again, _) = await TestApp.Start();
        await TestApp.Until(() => again.PlayerName() == "Alex");
    }

    [AvaloniaFact]
    public async Task MicrosoftSignInInstallsWebView2ThenIsSavedAndRestored()
    {
        var (window, _) = await TestApp.Start();
        TestApp.Click(window, Resources.MicrosoftAccount);
        // Declining the WebView2 install leaves the default player and shows no further box.
        Assert.Contains("WebView2", await TestApp.Answer(ButtonResult.No));
        await TestApp.NoMessageBox();
        Assert.Equal("Steve", window.PlayerName());

        TestApp.Click(window, Resources.MicrosoftAccount);
        await TestApp.Answer(ButtonResult.Yes);
        await TestApp.Until(() => window.PlayerName() == "StandIn");

        var (again, _) = await TestApp.Start();
        await TestApp.Until(() => again.PlayerName() == "StandIn");
        // With a saved Microsoft session, clicking again shows no box.
        TestApp.Click(again, Resources.MicrosoftAccount);
        await TestApp.NoMessageBox();
    }

    [AvaloniaFact]
    public async Task ARefusedRefreshTokenGivesTheDefaultPlayer()
    {
        await new SavedSessionManager().SaveSession(new MicrosoftSession("Someone", "uuid", "token", "never issued",
            "avares://ObvaVex/Assets/steve.png"));
        var (window, _) = await TestApp.Start();
        // Gives the restore attempt time to run before checking the name is still the default.
        await Task.Delay(300);
        Assert.Equal("Steve", window.PlayerName());
    }
}
