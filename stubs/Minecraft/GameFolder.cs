// Stand-in for Minecraft, Mojang's version servers and the Forge/Fabric installers, which are not
// rebuilt here: installing a version writes its description into the game folder, and launching it
// writes the version and the whole argument list the game was given to logs/latest.log.
using System.Text.Json;

namespace Minecraft;

public class GameFolder(string path)
{
    private string VersionFile(string version) => Path.Combine(path, "versions", version, version + ".json");

    public bool IsInstalled(string version) => File.Exists(VersionFile(version));

    public async Task Install(string version, string minecraftVersion, string modloader, string modloaderVersion,
        IProgress<int>? progress)
    {
        for (var percent = 0; percent < 100; percent += 25)
        {
            progress?.Report(percent);
            await Task.Delay(100);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(VersionFile(version))!);
        await File.WriteAllTextAsync(VersionFile(version),
            JsonSerializer.Serialize(new { id = version, minecraftVersion, modloader, modloaderVersion }));
        progress?.Report(100);
    }

    public async Task Launch(string version, IEnumerable<string> arguments)
    {
        if (!IsInstalled(version))
            throw new InvalidOperationException($"Minecraft {version} is not installed.");
        Directory.CreateDirectory(Path.Combine(path, "logs"));
        await File.WriteAllLinesAsync(Path.Combine(path, "logs", "latest.log"), [$"Launching {version}", .. arguments]);
    }
}
