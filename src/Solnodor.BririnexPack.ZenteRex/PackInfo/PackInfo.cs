/*
 * Describes a modpack: its versions, loader, mandatory elements and a tree of optional categories,
 * loaded as JSON from a URL or a file. GetOptionalElements flattens that tree into element groups.
 * ProfilePath places the pack under the user's roaming application data folder.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Solnodor.BririnexPack.ZenteRex.IO;

namespace Solnodor.BririnexPack.ZenteRex.PackInfo;

public class PackInfo
{
    private static readonly string RoamingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    public string Name { get; set; }
    public string ModpackVersion { get; set; }
    public string MinecraftVersion { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public Modloader Modloader { get; set; }

    public string ModloaderVersion { get; set; }
    public string FullVersionName { get; set; }
    public string RecommendedMaxMemory { get; set; }
    public string Changelog { get; set; }

    public IEnumerable<ModCategory> OptionalCategories { get; set; }
    public IEnumerable<Element> Elements { get; set; }

    /// <summary>
    /// A pack named Foo gets a folder named .Foo inside that roaming folder.
    /// </summary>
    public string ProfilePath => Path.Combine(RoamingPath, $".{Name}");

    public record ModCategory(string Lib, string Description, bool IsDefault, IEnumerable<ModCategory>? SubCategories, IEnumerable<ElementGroup>? Elements);

    public static async Task<PackInfo> GetPackInfoFromWeb(string URI)
    {
        RessourceDownloader<string>.WebData webData;
        using (CancellationTokenSource cts = new CancellationTokenSource())
            webData = await RessourceDownloader<string>.GetInstance().Download(null, URI, async e => await Task.FromResult(e), cts);

        // Anything short of a completed download with data and no error becomes a plain Exception
        // with no message.
        if (webData is not { Completed: true, Ex: null, Data: not null })
            throw new Exception();

        string rString = Encoding.UTF8.GetString(webData.Data);
        var serializerOptions = new JsonSerializerOptions { IncludeFields = true};
        return JsonSerializer.Deserialize<PackInfo>(rString, serializerOptions)!;
    }

    public static PackInfo? GetPackInfoFromDisk(string path)
    {
        FileInfo file = new(path);
        if (!file.Exists)
            return null;

        // Unlike the web path, no serializer options are passed here, and a missing file gives
        // null.
        return JsonSerializer.Deserialize<PackInfo>(File.ReadAllText(path));
    }

    /// <summary>
    /// With onlyDefaults, only the categories marked IsDefault are flattened: the pack's own
    /// default choice.
    /// </summary>
    public IEnumerable<ElementGroup> GetOptionalElements(bool onlyDefaults = false)
        => OptionalCategories.Where(c => !onlyDefaults || c.IsDefault).SelectMany(GetOptionalElements);

    /// <summary>
    /// Works depth-first: a category's own groups come first, then each subcategory's groups in
    /// order. Subcategories are not filtered by IsDefault, so a default parent brings in every
    /// group beneath it.
    /// </summary>
    private static IEnumerable<ElementGroup> GetOptionalElements(ModCategory category)
    {
        // A category may hold only subcategories, with no groups of its own.
        List<ElementGroup> elementList = category.Elements?.ToList() ?? [];
        if (category.SubCategories != null)
            elementList.AddRange(category.SubCategories.SelectMany(GetOptionalElements));

        return elementList;
    }

    public override string ToString() => JsonSerializer.Serialize(this);
}
