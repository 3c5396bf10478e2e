// Replacement for the Modrinth.Net package, which no registry here serves, with only what the pack
// library calls. It asks the Modrinth API for real; the MODRINTH_API_URL environment variable sets
// the API's address (the stand-in pack server here), else the public API is asked.
using System.Net.Http.Json;
using Modrinth.Exceptions;

namespace Modrinth
{
    public class ModrinthClientConfig
    {
        public string UserAgent { get; set; } = "";
    }

    public class ModrinthClient(ModrinthClientConfig config, HttpClient? httpClient)
    {
        public VersionFileEndpoint VersionFile { get; } = new(config, httpClient ?? new HttpClient());
    }

    public class VersionFileEndpoint(ModrinthClientConfig config, HttpClient httpClient)
    {
        private static string ApiUrl => Environment.GetEnvironmentVariable("MODRINTH_API_URL") ?? "https://api.modrinth.com/v2/";

        public async Task<Models.Version> GetVersionByHashAsync(string hash)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, $"{ApiUrl.TrimEnd('/')}/version_file/{hash}?algorithm=sha1");
            request.Headers.UserAgent.ParseAdd(config.UserAgent);
            var response = await httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                throw new ModrinthApiException(response);
            return (await response.Content.ReadFromJsonAsync<Models.Version>())!;
        }
    }
}

namespace Modrinth.Models
{
    public record Hashes(string Sha1);
    public record File(string Url, Hashes Hashes);
    public record Version(File[] Files);
}

namespace Modrinth.Exceptions
{
    public class ModrinthApiException(HttpResponseMessage response)
        : Exception($"The Modrinth API answered {(int)response.StatusCode}.")
    {
        public HttpResponseMessage Response => response;
    }
}
