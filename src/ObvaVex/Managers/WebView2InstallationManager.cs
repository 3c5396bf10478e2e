using System.Diagnostics;
using System.Threading.Tasks;
using WebView2Runtime;

namespace ObvaVex.Managers;

/// <summary>
/// The Microsoft sign-in needs the WebView2 runtime.
/// </summary>
public class WebView2InstallationManager
{
    public bool IsWebView2Available() => Runtime.GetInstalledVersion() is not null;

    /// <summary>Runs the runtime's installer, found on the PATH, and waits for it to finish.</summary>
    public async Task InstallWebView2()
    {
        using var installer = Process.Start("MicrosoftEdgeWebview2Setup.exe", "/silent /install");
        await installer.WaitForExitAsync();
    }
}
