namespace ObvaVex.Models;

public class LauncherConfiguration
{
    /// <summary>
    /// Starts as a new object, so a configuration built here never has null launch options.
    /// </summary>
    public LaunchOptions LaunchOptions { get; set; } = new();
}
