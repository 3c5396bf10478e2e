// Stand-in for the WebView2 runtime, which exists only on Windows: it counts as installed once its
// stand-in installer, stubs/WindowsPrograms/MicrosoftEdgeWebview2Setup.exe, has written the version file.
namespace WebView2Runtime;

public static class Runtime
{
    private static string VersionFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WebView2Runtime", "version");

    /// <summary>The installed runtime's version, or null when it is not installed.</summary>
    public static string? GetInstalledVersion() => File.Exists(VersionFile) ? File.ReadAllText(VersionFile).Trim() : null;
}
