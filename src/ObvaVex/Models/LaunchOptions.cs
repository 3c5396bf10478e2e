namespace ObvaVex.Models;

/// <summary>
/// What the player sets for the game's start; null leaves the game's own default.
/// </summary>
public class LaunchOptions
{
    public int? AllocatedMb { get; set; }
    public string[]? JvmArguments { get; set; }
    public int? ScreenWidth { get; set; }
    public int? ScreenHeight { get; set; }
    public bool Fullscreen { get; set; }
}
