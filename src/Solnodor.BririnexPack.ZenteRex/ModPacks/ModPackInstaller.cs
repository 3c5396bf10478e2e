/*
 * Installs or updates a modpack in a folder under the user's roaming application data. Install
 * reads the saved installation manifest to choose a fresh install or an update, downloads the
 * chosen elements through the shared downloader, writes them to disk, writes a new manifest, then
 * saves the pack description as JSON. That JSON is what PreviousPackInfo reads on the next run, so
 * an update needs both files from an earlier install. Every write and delete is first checked to
 * stay inside the instance folder.
 */
using System.Security.Cryptography;
using Solnodor.BririnexPack.ZenteRex.IO;
using Solnodor.BririnexPack.ZenteRex.PackInfo;
using Solnodor.BririnexPack.ZenteRex.Utils;

namespace Solnodor.BririnexPack.ZenteRex.ModPacks;

public class ModPackInstaller
{
    private static readonly string RoamingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    private IProgress<RessourceDownloader<PackInfo.Element>.ProgressReport> downloadProgress;

    public enum InstallType
    {
        Install,
        SameInstall,
        Update,
    }

    public delegate void DownloadEventHandler(object sender, DownloadEventArgs args);

    private CancellationTokenSource? cts;

    public PackInfo.PackInfo PackInfo { get; set; }

    public string InstancePath { get; set; }


    public IProgress<int>? InstallProgress { get; set; }

    public ModPackInstaller(PackInfo.PackInfo packInfo, string instancePath)
    {
        PackInfo = packInfo;
        // Path.Combine returns instancePath unchanged when it is already absolute; a relative name
        // lands under roaming data.
        InstancePath = Path.Combine(RoamingPath, instancePath);
    }

    private string PackInfoSavePath => Path.Combine(InstancePath, PackInfo.Name + ".json");

    private PackInfo.PackInfo? PreviousPackInfo
    {
        get
        {
            return ZenteRex.PackInfo.PackInfo.GetPackInfoFromDisk(PackInfoSavePath);
        }
    }

    public IEnumerable<ElementGroup>? GetPresentOptionalElements()
    {
        InstallationManifest? savedManifest = InstallationManifest.GetManifestFromDisk(InstancePath);
        IEnumerable<ElementGroup> optionnalElements = PackInfo.GetOptionalElements();
        // Null when no manifest is saved.
        IEnumerable<Element>? presentElements = savedManifest?.GetUnchangedElement(optionnalElements.SelectMany(g => g.Elements));
        

        // A group counts as present only if every one of its elements is unchanged in the
        // manifest; with no manifest only groups without elements pass, since All is true on an
        // empty set.
        return optionnalElements.Where(g =>
            g.Elements.All(e => presentElements?.Contains(e) == true)
        );
    }

    public async Task<ICollection<string>> Install(IEnumerable<string> excludedTags,
        IEnumerable<ElementGroup> includedOptionalGroups)
    {
        IEnumerable<Element> includedOptionals = includedOptionalGroups.SelectMany(g => g.Elements);
        InstallationManifest? savedManifest = InstallationManifest.GetManifestFromDisk(InstancePath);
        ICollection<string>? installErrors;
        
        if (savedManifest == null)
        {
            installErrors = await FreshInstall(excludedTags, includedOptionals);
        }
        else
        {
            installErrors = await UpdateInstall(savedManifest, excludedTags, includedOptionals);
        }


        // Saved after the files and manifest, and only if no exception escaped; it becomes
        // PreviousPackInfo for the next update.
        File.WriteAllText(PackInfoSavePath, PackInfo.ToString());

        return installErrors;
    }


    /// <summary>
    /// Download failures become messages with the element name and the exception text; the
    /// CancellationTokenSource is kept in a field for the batch and disposed when it ends.
    /// </summary>
    private async Task<List<string>> DownloadElements(IEnumerable<Element> elementsToDownload)
    {
        var installErrors = new List<string>() ;
        
        IEnumerable<RessourceDownloader<PackInfo.Element>.WebData>? datas = null;
        using (cts = new CancellationTokenSource())
        {
            downloadProgress = new Progress<RessourceDownloader<PackInfo.Element>.ProgressReport>(ProgressHandler);
            datas = await RessourceDownloader<PackInfo.Element>.GetInstance().Download(downloadProgress,
                elementsToDownload,
                async e => await e.GetUri(),
                cts);

            if (datas.Any(d => !d.Completed))
            {
                installErrors.AddRange(datas.Where(d => !d.Completed).Select(d => d.Ex != null ? d.Ressource.Name + ": " + d.Ex.Message : "Une erreur non gérée est survenue."));
            }

            // The files are written here, before the manifest, and a write error is listed like a download error.
            foreach (var data in datas.Where(d => d is { Completed: true, Data: not null }))
            {
                try
                {
                    await WriteElementToDisk(data.Ressource, data.Data!);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    installErrors.Add(data.Ressource.Name + ": " + ex.Message);
                }
            }
        }

       

        return installErrors;
    }

    private async Task<ICollection<string>> FreshInstall(IEnumerable<string> excludedTags, IEnumerable<Element> includedOptionals)
    {
        // The tag exclusion filters only the pack's own elements; chosen optionals are appended
        // without it.
        IEnumerable<Element> elementsToDownload = PackInfo.Elements
            .Where(e => !e.Tags.Any(tag => excludedTags.Contains(tag))).Concat(includedOptionals);

        ICollection<string>? installErrors = await DownloadElements(elementsToDownload);
        
        // The manifest lists this same selection, which is enumerated a second time here.
        WriteManifest(elementsToDownload);
        
        return installErrors;
    }

    private async Task<ICollection<string>> UpdateInstall(InstallationManifest manifest, IEnumerable<string> excludedTags, IEnumerable<Element> includedOptionals)
    {
        // An existing manifest without the saved pack JSON stops the update here.
        if (PreviousPackInfo == null)
            throw new InvalidOperationException("Le PreviousPackInfo ne devrait pas être null.");


        IEnumerable<Element> elements = PackInfo.Elements.Concat(includedOptionals);
        IEnumerable<Element>? unchangedElements = manifest.GetUnchangedElement(elements);
        // New elements, plus unchanged ones whose file on disk is missing or no longer matches its
        // checksum, are fetched again.
        IEnumerable<Element>? elementsToDownload = manifest.GetNewElement(elements).Concat(ControlChecksum(unchangedElements));

        // Each element GetOldElement reports is deleted before any download starts.
        foreach (Element element in manifest.GetOldElement(elements))
        {
            DeleteElement(element);
        }

        // Exclusion is applied after the checksum check, so excluded elements are skipped even
        // when new or damaged.
        elementsToDownload = elementsToDownload
            .Where(e => !e.Tags.Any(tag => excludedTags.Contains(tag)));

        ICollection<string>? installErrors = await DownloadElements(elementsToDownload);

        // Excluded elements are left on disk as they are, and no longer listed as installed.
        WriteManifest(elements.Where(e => !e.Tags.Any(tag => excludedTags.Contains(tag))));
        
        return installErrors;
    }

    private IEnumerable<Element> ControlChecksum(IEnumerable<Element> elementsToControl)
    {
         return elementsToControl.Where(element => !ControlChecksum(element));
    }

    /// <summary>
    /// A path outside the instance folder returns false, which marks the element for download; the
    /// write step later skips it.
    /// </summary>
    private bool ControlChecksum(Element elementToControl)
    {
        string elementPath = Path.Combine(InstancePath, elementToControl.Subfolder ?? string.Empty, elementToControl.FileName);
        if (!IsInsideInstance(elementPath)) return false;

        var elementInfo = new FileInfo(elementPath);

        // Checksums are compared ignoring case, so upper- and lower-case hex strings match.
        if (elementInfo.Exists &&
            string.Equals(FileUtils.Checksum(elementInfo.FullName), elementToControl.Checksum,
                StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Failed entries forward nothing, so the reported percentage can jump, for example from 25 to
    /// 75 when the second of four downloads fails.
    /// </summary>
    private void ProgressHandler(RessourceDownloader<PackInfo.Element>.ProgressReport progressReport)
    {
        if (progressReport.WebData is { Completed: true, Data: not null })
        {
            InstallProgress?.Report(progressReport.PercentageComplete);
        }
    }

    private async Task WriteElementToDisk(Element element, byte[] data)
    {
        string directory;

        if (string.IsNullOrWhiteSpace(element.Subfolder))
        {
            directory = InstancePath;
        }
        else
        {
            directory = Path.Combine(InstancePath, element.Subfolder);
        }

        string filePath = Path.Combine(directory, element.FileName);
        // Both the folder and the file are checked; if either resolves outside the instance folder
        // the element is skipped without an error.
        if (!IsInsideInstance(directory) || !IsInsideInstance(filePath)) return;

        if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

        await File.WriteAllBytesAsync(filePath, data);
    }

    private bool IsInsideInstance(string path)
    {
        // Worked cases: with the instance at X, X/mods/a.jar gives mods/a.jar and passes, X/../b
        // gives ../b and fails, and a path on another drive comes back rooted and fails.
        string relative = Path.GetRelativePath(Path.GetFullPath(InstancePath), Path.GetFullPath(path));
        return relative != ".."
               && !relative.StartsWith(".." + Path.DirectorySeparatorChar)
               && !Path.IsPathRooted(relative);
    }

    public void DeleteElement(Element element)
    {
        string directory;

        if (string.IsNullOrWhiteSpace(element.Subfolder))
        {
            directory = InstancePath;
        }
        else
        {
            directory = Path.Combine(InstancePath, element.Subfolder);
        }

        string filePath = Path.Combine(directory, element.FileName);
        if (!IsInsideInstance(filePath)) return;

        // File.Delete ignores a missing file but throws on a missing folder, hence the folder
        // check.
        if (Directory.Exists(directory)) File.Delete(filePath);
    }

    /// <summary>
    /// Builds a manifest from the current pack and the given elements and hands it to
    /// WriteManifestToDisk for the instance folder.
    /// </summary>
    private void WriteManifest(IEnumerable<Element> installedElements)
    {
        var installationManifest = new InstallationManifest(PackInfo, installedElements);

        installationManifest.WriteManifestToDisk(InstancePath);
    }

    /// <summary>
    /// No saved pack means Install, the same modpack version SameInstall, a different one Update.
    /// </summary>
    private InstallType GetInstallType()
    {
        if (PreviousPackInfo == null) return InstallType.Install;

        if (PreviousPackInfo.ModpackVersion == PackInfo.ModpackVersion) return InstallType.SameInstall;

        return InstallType.Update;
    }
}
