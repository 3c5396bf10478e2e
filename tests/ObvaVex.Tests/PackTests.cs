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
        Assert.Empty(await new ModPackInstaller(pack, folder).Install(["config"], []));
        await TestApp.Until(() => File.Exists(InFolder("mods/lithium.jar")));
        Assert.False(File.Exists(InFolder("config/sodium-options.json")));

        // The pack changes: the options file gets other content, lithium goes; on disk, sodium is damaged.
        var zoomify = pack.GetOptionalElements().SelectMany(g => g.Elements).Single(e => e.FileName == "zoomify.jar");
        pack.Elements = pack.Elements.Where(e => e.FileName is not ("lithium.jar" or "sodium-options.json"))
            .Append(new WebElement("sodium-options.json", zoomify.Checksum, ["config"], "config", "Sodium options", null, await zoomify.GetUri()));
        await File.WriteAllTextAsync(InFolder("mods/sodium.jar"), "damaged");
        var modmenuWritten = File.GetLastWriteTimeUtc(InFolder("mods/modmenu.jar"));

        Assert.Empty(await new ModPackInstaller(pack, folder).Install([], []));

        await TestApp.Until(() => File.Exists(InFolder("config/sodium-options.json"))
                                  && FileUtils.Checksum(InFolder("mods/sodium.jar")) == pack.Elements.First().Checksum);
        Assert.Equal(zoomify.Checksum, FileUtils.Checksum(InFolder("config/sodium-options.json")));
        Assert.False(File.Exists(InFolder("mods/lithium.jar")));
        Assert.Equal(modmenuWritten, File.GetLastWriteTimeUtc(InFolder("mods/modmenu.jar")));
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

        root.IsSelected = true;
        Assert.Equal([a, b, c], root.GetSelectedElements());

        root.IsSelected = false;
        root.SubNodes[1].SubNodes[0].IsSelected = true;
        Assert.Null(root.SubNodes[1].IsSelected);
        Assert.Null(root.IsSelected);
        Assert.Equal([b], root.GetSelectedElements());
    }
}
