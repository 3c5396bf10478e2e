/*
 * Pack element whose download address is a fixed URI held in a private field, which JsonInclude
 * and the JSON constructor let the serializer read and write.
 */
using System.Text.Json.Serialization;

namespace Solnodor.BririnexPack.ZenteRex.PackInfo;

public class WebElement : Element
{
    [JsonInclude]
    private readonly string uri;

    public WebElement() { }

    /// <summary>
    /// No network lookup; an instance made with the parameterless constructor returns null here.
    /// </summary>
    public override Task<string> GetUri() => Task.FromResult(uri);
    
    [JsonConstructor]
    public WebElement(string fileName, string checksum, IEnumerable<string> tags, string? subfolder, string name, string? description, string uri)
    {
        this.FileName = fileName;
        this.Checksum = checksum;
        this.Tags = tags;
        this.Subfolder = subfolder;
        this.Name = name;
        this.Description = description;
        this.uri = uri;
    }
}
