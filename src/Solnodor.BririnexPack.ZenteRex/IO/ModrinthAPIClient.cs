/*
 * Wraps one shared Modrinth client, created lazily under a lock, and turns a file's hash into the
 * URL Modrinth lists for that file, or null when the lookup answers 404.
 */
using Modrinth;
using Modrinth.Exceptions;

namespace Solnodor.BririnexPack.ZenteRex.IO;

public class ModrinthAPIClient
{
    private readonly ModrinthClient _client;
    private static readonly object _lock = new();

    private static ModrinthAPIClient? _instance;

    private ModrinthAPIClient()
    {
        var clientConfig = new ModrinthClientConfig { UserAgent = "BririnexPack" };
        _client = new ModrinthClient(clientConfig, null);
    }

    public static ModrinthAPIClient GetInstance()
    {
        if (_instance == null)
        {
            lock (_lock)
            {
                _instance ??= new ModrinthAPIClient();
            }
        }

        return _instance;
    }


    public async Task<string?> GetURIForFile(string fileHash)
    {
        try
        {
            // The version found by hash can list several files; the one whose SHA-1 equals the
            // given hash is the one taken.
            return (await _client.VersionFile.GetVersionByHashAsync(fileHash)).Files.First(f => f.Hashes.Sha1 == fileHash).Url;
        }
        catch (ModrinthApiException ex) when (ex.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }
    }
}
