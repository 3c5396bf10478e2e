// Stand-in for the Microsoft account, Xbox Live and Minecraft services sign-in, which is not rebuilt
// here: it opens no browser and reaches no server. It signs in the account that account.json names,
// with fresh tokens, and keeps the refresh tokens it issued in the user's application data.
using System.Text.Json;

namespace MicrosoftSignIn;

public record Account(string Username, string Uuid, string AccessToken, string RefreshToken, string HeadUrl);

public class SignIn
{
    private static string IssuedTokensFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MicrosoftSignIn", "refresh_tokens");

    private record Settings(string Username, string Uuid, string HeadUrl);

    public Task<Account?> SignInInteractively() => Task.FromResult<Account?>(IssueAccount());

    /// <summary>Gives the account again for a refresh token this sign-in issued, null for any other.</summary>
    public Task<Account?> SignInSilently(string refreshToken) => Task.FromResult(
        File.Exists(IssuedTokensFile) && File.ReadLines(IssuedTokensFile).Contains(refreshToken) ? IssueAccount() : null);

    private static Account IssueAccount()
    {
        var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "account.json")))!;
        var refreshToken = Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(Path.GetDirectoryName(IssuedTokensFile)!);
        File.AppendAllLines(IssuedTokensFile, [refreshToken]);
        return new Account(settings.Username, settings.Uuid, Guid.NewGuid().ToString("N"), refreshToken, settings.HeadUrl);
    }
}
