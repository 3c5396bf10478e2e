/*
 * Enumerates mod loader choices: none, Forge or Fabric.
 */
using System.Runtime.CompilerServices;

namespace Solnodor.BririnexPack.ZenteRex.PackInfo;

public enum Modloader
{
    None,
    Forge,
    Fabric
}
