/*
 * Base for a downloadable pack file. The two attributes let JSON for an Element-typed value carry
 * a type discriminator, so it is read back as the matching subclass.
 */
using System.Text.Json.Serialization;
using Solnodor.BririnexPack.ZenteRex.IO;

namespace Solnodor.BririnexPack.ZenteRex.PackInfo;

[JsonDerivedType(typeof(WebElement), "Element")]
[JsonDerivedType(typeof(ModrinthElement), "ModrinthElement")]
public abstract class Element
{
    public string Name { get; set; }
    public string? Description { get; set; }
    public string FileName { get; set; }
    public string Checksum { get; set; }
    public IEnumerable<string> Tags { get; set; }
    public string? Subfolder { get; set; }

    public abstract Task<string> GetUri();

    public override bool Equals(object? obj)
    {
        if(obj is not Element element)
            return false;

        // Identity is file name plus checksum only, so the same file from either subclass matches.
        // Contains and the manifest comparisons rely on this.
        return FileName == element.FileName && Checksum == element.Checksum;
    }
}

public class ElementGroup
{
    public string Name { get; set; }
    public string? Description { get; set; }
    public IEnumerable<string> Tags { get; set; }
    public IEnumerable<Element> Elements { get; set; }
}
