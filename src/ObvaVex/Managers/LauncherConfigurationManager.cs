using System.Threading.Tasks;
using ObvaVex.Models;

namespace ObvaVex.Managers;

public class LauncherConfigurationManager
{
    private const string ConfigurationFile = "configuration.json";

    /// <summary>
    /// Read and written as configuration.json in the launcher folder; the tests find it under
    /// ObvaVex in the application data folder.
    /// </summary>
    public Task<LauncherConfiguration?> GetConfiguration() => LauncherFolder.Read<LauncherConfiguration>(ConfigurationFile);

    public Task SaveConfiguration(LauncherConfiguration configuration) => LauncherFolder.Write(ConfigurationFile, configuration);
}
