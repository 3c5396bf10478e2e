/*
 * Holds three settable, shared tag strings for shader packs, mods and config files.
 */
namespace Solnodor.BririnexPack.ZenteRex.Common;

public static class Constants
{
    public static string SHADERPACK_TAG { get; set; } = "shaderpack";
    public static string MOD_TAG { get; set; } = "mod";
    public static string CONFIG_TAG { get; set; } = "config";
}
