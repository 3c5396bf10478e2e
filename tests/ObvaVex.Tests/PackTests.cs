using Avalonia.Headless.XUnit;
using Solnodor.BririnexPack.ZenteRex.IO;
using Solnodor.BririnexPack.ZenteRex.ModPacks;
using Solnodor.BririnexPack.ZenteRex.PackInfo;
using Solnodor.BririnexPack.ZenteRex.Utils;
using TestOptionSelector.ViewModels;

namespace ObvaVex.Tests;

/// <summary>The rules the launcher's jobs rest on: the pack's install and update, Modrinth, the option tree.</summary>
public class PackTests
{
    private static Task<PackInfo> TestPack() => PackInfo.GetPackInfoFromWeb(TestApp.PackServer + "TestServer/SkyTest10.json");

    [AvaloniaFact]
    public async Task UpdateFetchesWhatChangedOrIsCorruptedDeletesWhatWasRemovedAndSkipsExcludedTags()
    {
        var pack = await TestPack();
        var folder = Directory.CreateTempSubdirectory().FullName;
        string InFolder(string name) => Path.Combine(folder, name);
        // The "config" tag is excluded, so the options file is not installed.
        Assert.Empty(await new ModPackInstaller(pack, folder).Install(["config"], []));
        Assert.True(File.Exists(InFolder("mods/lithium.jar")));
        Assert.False(File.Exists(InFolder("config/sodium-options.json")));

        // The pack changes: the options file gets other content, lithium goes; on disk, sodium is damaged.
        var zoomify = pack.GetOptionalElements().SelectMany(g => g.Elements).Single(e => e.FileName == "zoomify.jar");
        pack.Elements = pack.Elements.Where(e => e.FileName is not ("lithium.jar" or "sodium-options.json"))
            .Append(new WebElement("sodium-options.json", zoomify.Checksum, ["config"], "config", "Sodium options", null, await zoomify.GetUri()));
        // A checksum mismatch on an unchanged element must trigger a download again.
        await File.WriteAllTextAsync(InFolder("mods/sodium.jar"), "damaged");
        var modmenuWritten = File.GetLastWriteTimeUtc(InFolder("mods/modmenu.jar"));

        Assert.Empty(await new ModPackInstaller(pack, folder).Install([], []));

        Assert.Equal(pack.Elements.First().Checksum, FileUtils.Checksum(InFolder("mods/sodium.jar")));
        Assert.Equal(zoomify.Checksum, FileUtils.Checksum(InFolder("config/sodium-options.json")));
        Assert.False(File.Exists(InFolder("mods/lithium.jar")));
        // An unchanged, intact file is not written again.
        Assert.Equal(modmenuWritten, File.GetLastWriteTimeUtc(InFolder("mods/modmenu.jar")));
    }

    [AvaloniaFact]
    public async Task TwoInstallsAtOnceBothFinishAndExcludedOrUnwritableFilesAreNotListedAsPresent()
    {
        var pack = await TestPack();
        var (first, second) = (Directory.CreateTempSubdirectory().FullName, Directory.CreateTempSubdirectory().FullName);
        var shaders = pack.GetOptionalElements().Single(g => g.Name == "Complementary");
        // A folder with the file's name makes writing lithium.jar fail.
        Directory.CreateDirectory(Path.Combine(first, "mods", "lithium.jar"));

        // Both start on the UI thread, as the launcher's clicks do.
        var errors = await Task.WhenAll(new ModPackInstaller(pack, first).Install([], []),
            new ModPackInstaller(pack, second).Install([], [shaders]));
        Assert.StartsWith("Lithium: ", Assert.Single(errors[0]));
        Assert.Empty(errors[1]);
        Assert.Equal([shaders], new ModPackInstaller(pack, second).GetPresentOptionalElements());

        // An update that excludes the shaders' tag leaves their file, no longer listed as installed.
        Assert.Empty(await new ModPackInstaller(pack, second).Install(["shaderpack"], [shaders]));
        Assert.True(File.Exists(Path.Combine(second, "shaderpacks", "complementary.zip")));
        Assert.Empty(new ModPackInstaller(pack, second).GetPresentOptionalElements()!);
    }

    [Fact]
    public async Task ModrinthElementIsFoundByItsFileHash()
    {
        var modMenu = (await TestPack()).Elements.OfType<ModrinthElement>().Single();

        Assert.Equal(TestApp.PackServer + "TestServer/files/modmenu.jar", await modMenu.GetUri());
        Assert.Null(await ModrinthAPIClient.GetInstance().GetURIForFile("0000000000000000000000000000000000000000"));
    }

    [Fact]
    public void TickingAGroupTicksItsChildrenAndAMixedChildMakesItsParentMixed()
    {
        ElementGroup Group(string name) => new() { Name = name, Elements = [] };
        var (a, b, c) = (Group("a"), Group("b"), Group("c"));
        var root = OptionNode.FromModCategory(new PackInfo.ModCategory("root", "", false,
            [new PackInfo.ModCategory("sub", "", false, null, [b, c])], [a]));

        // Ticking a node ticks every group under it.
        root.IsSelected = true;
        Assert.Equal([a, b, c], root.GetSelectedElements());

        root.IsSelected = false;
        root.SubNodes[1].SubNodes[0].IsSelected = true;
        // One of the two children ticked makes the subcategory, and then the root, mixed (null).
        Assert.Null(root.SubNodes[1].IsSelected);
        Assert.Null(root.IsSelected);
        Assert.Equal([b], root.GetSelectedElements());

        var onlySubcategories = new PackInfo.ModCategory("only sub", "", true, [new PackInfo.ModCategory("sub", "", false, null, [c])], null);
        // A category with only subcategories still yields their groups.
        Assert.Equal([c], new PackInfo { OptionalCategories = [onlySubcategories] }.GetOptionalElements());
        Assert.Equal("sub", OptionNode.FromModCategory(onlySubcategories).SubNodes.Single().Title);
    }
}
