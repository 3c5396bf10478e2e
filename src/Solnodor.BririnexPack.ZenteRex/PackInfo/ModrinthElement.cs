/*
 * Pack element whose download address is looked up through the Modrinth client by FileHash, not by
 * Checksum.
 */
using Solnodor.BririnexPack.ZenteRex.IO;

namespace Solnodor.BririnexPack.ZenteRex.PackInfo;

public class ModrinthElement : Element
{
    public string ProjectId { get; set; }
    public string VersionId { get; set; }
    public string FileHash { get; set; }

    public override async Task<string> GetUri() => await ModrinthAPIClient.GetInstance().GetURIForFile(FileHash);
}
