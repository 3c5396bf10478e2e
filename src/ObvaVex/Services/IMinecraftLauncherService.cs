using System;
using System.Threading.Tasks;
using ObvaVex.Models;

namespace ObvaVex.Services;

public interface IMinecraftLauncherService
{
    IProgress<int>? InstallProgress { get; set; }

    Task<bool> IsModpackVersionInstalledAsync();

    Task InstalModpackVersion();

    Task StartModpack(ISession session, LaunchOptions launchOptions);
}
