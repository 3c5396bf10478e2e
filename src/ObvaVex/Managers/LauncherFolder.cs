using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace ObvaVex.Managers;

/// <summary>
/// The launcher's own folder under the user's application data. It lies apart from the pack's
/// profile folder, which a full reinstall empties.
/// </summary>
internal static class LauncherFolder
{
    private static string PathOf(string fileName) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObvaVex", fileName);

    /// <summary>Null when nothing is saved under that name.</summary>
    public static async Task<T?> Read<T>(string fileName) where T : class =>
        File.Exists(PathOf(fileName)) ? JsonSerializer.Deserialize<T>(await File.ReadAllTextAsync(PathOf(fileName))) : null;

    public static async Task Write<T>(string fileName, T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(PathOf(fileName))!);
        await File.WriteAllTextAsync(PathOf(fileName), JsonSerializer.Serialize(value));
    }
}
