using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Minecraft;
using ObvaVex.Models;
using Solnodor.BririnexPack.ZenteRex.PackInfo;

namespace ObvaVex.Services;

/// <summary>
/// Installs and starts the pack's game version in the pack's profile folder, the folder that
/// ModPackInstaller fills.
/// </summary>
public class MinecraftLauncherService(PackInfo packInfo) : IMinecraftLauncherService
{
    private readonly GameFolder _gameFolder = new(packInfo.ProfilePath);

    public IProgress<int>? InstallProgress { get; set; }

    public Task<bool> IsModpackVersionInstalledAsync() => Task.FromResult(_gameFolder.IsInstalled(packInfo.FullVersionName));

    public Task InstalModpackVersion() => _gameFolder.Install(packInfo.FullVersionName, packInfo.MinecraftVersion,
        packInfo.Modloader.ToString(), packInfo.ModloaderVersion, InstallProgress);

    /// <summary>
    /// The JVM's arguments come first, then the game's; an option that is not set is left out.
    /// </summary>
    public Task StartModpack(ISession session, LaunchOptions launchOptions)
    {
        var arguments = new List<string>();
        if (launchOptions.AllocatedMb is { } allocatedMb)
            arguments.Add($"-Xmx{allocatedMb}M");
        // A saved JVM argument may hold several, separated by spaces.
        arguments.AddRange(launchOptions.JvmArguments?.SelectMany(a => a.Split(' ', StringSplitOptions.RemoveEmptyEntries)) ?? []);
        arguments.AddRange(["--username", session.Username, "--uuid", session.UUID, "--accessToken", session.AccessToken,
            "--gameDir", packInfo.ProfilePath]);
        if (launchOptions.ScreenWidth is { } width)
            arguments.AddRange(["--width", width.ToString()]);
        if (launchOptions.ScreenHeight is { } height)
            arguments.AddRange(["--height", height.ToString()]);
        if (launchOptions.Fullscreen)
            arguments.Add("--fullscreen");

        return _gameFolder.Launch(packInfo.FullVersionName, arguments);
    }
}
