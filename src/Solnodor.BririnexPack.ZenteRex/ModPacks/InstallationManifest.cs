/*
 * Records which pack elements were installed into a folder and when, stored as a JSON file in that
 * folder. A fresh manifest is built from the pack info and the installed elements, then written.
 * On a later run the stored manifest is read back. It is then compared with the elements about to
 * be installed, splitting them into new, unchanged and old sets.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Solnodor.BririnexPack.ZenteRex.PackInfo;

namespace Solnodor.BririnexPack.ZenteRex.ModPacks;

internal class InstallationManifest
{
    private const string ManifestFileName = ".bririnexPackManifest.json";

    public PackInfo.PackInfo PackInfo { get; set; }
    public DateTime InstallationDate { get; set; } = DateTime.Now;
    public IEnumerable<InstalledElement> InstalledElements { get; set; } = Enumerable.Empty<InstalledElement>();

    public InstallationManifest(PackInfo.PackInfo packInfo, IEnumerable<Element> installedElements)
    {
        this.PackInfo = packInfo;
        // An element counts as optional when the pack's mandatory element list does not contain
        // it, matched through Element.Equals on file name and checksum. Select is deferred, so
        // this test runs each time the sequence is enumerated, such as during serialization.
        this.InstalledElements = installedElements.Select(e => new InstalledElement(e, !packInfo.Elements.Contains(e)));
    }

    [JsonConstructor]
    public InstallationManifest(DateTime installationDate, PackInfo.PackInfo packInfo, IEnumerable<InstalledElement> installedElements)
    {
        this.InstallationDate = installationDate;
        this.PackInfo = packInfo;
        this.InstalledElements = installedElements;
    }

    public void WriteManifestToDisk(string basePath) => WriteManifestToDisk(basePath, this);

    /// <summary>
    /// With installed {A, B} and {B, C} to install, new gives {C}, unchanged gives {B} and old
    /// gives {A}.
    /// </summary>
    public IEnumerable<Element> GetNewElement(IEnumerable<Element> elementsToInstall) 
        => elementsToInstall.Where(e => !InstalledElements.Any(i => i.Element.Equals(e)));
    
    public IEnumerable<Element> GetUnchangedElement(IEnumerable<Element> elementsToInstall) 
        => InstalledElements.Where(e => elementsToInstall.Contains(e.Element)).Select(e => e.Element);

    public IEnumerable<Element> GetOldElement(IEnumerable<Element> elementsToInstall) 
        => InstalledElements.Where(e => !elementsToInstall.Contains(e.Element)).Select(e => e.Element);

    public static InstallationManifest? GetManifestFromDisk(string basePath)
    {
        string path = Path.Combine(basePath, ManifestFileName);
        FileInfo file = new(path);

        return file.Exists ? JsonSerializer.Deserialize<InstallationManifest>(File.ReadAllText(path)) : null;
    }

    public static void WriteManifestToDisk(string basePath, InstallationManifest manifest)
    {
        string path = Path.Combine(basePath, ManifestFileName);
        FileInfo file = new(path);
        if(file.Exists)
            File.Delete(path);

        var serializedData = JsonSerializer.Serialize(manifest);
        
        File.WriteAllText(path, serializedData);
    }
    
    public record InstalledElement(Element Element, bool IsOptional);
}
