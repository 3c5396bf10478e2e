/*
 * Parses a string as a Version, giving null instead of throwing: "1.20.1" parses, while "1.20-pre"
 * gives null.
 */
using System.Diagnostics.CodeAnalysis;
using Version = System.Version;

namespace Solnodor.BririnexPack.ZenteRex.Utils;

public static class Extensions
{
    public static Version? TryGetVersion(this string item) => Version.TryParse(item, out Version? version) ? version : null;
}
