using System.Threading.Tasks;
using MicrosoftSignIn;
using ObvaVex.Models;

namespace ObvaVex.Services;

public class LoginService : ILoginService
{
    private readonly SignIn _signIn = new();

    /// <summary>
    /// A cancelled or failed sign-in gives no account, and so a null session.
    /// </summary>
    public async Task<MicrosoftSession?> GetNewSession() => ToSession(await _signIn.SignInInteractively());

    /// <summary>
    /// Only the refresh token is reused. A refused token gives null, and the launcher then keeps
    /// its default player.
    /// </summary>
    public async Task<ISession?> RestoreSession(MicrosoftSession session) =>
        ToSession(await _signIn.SignInSilently(session.RefreshToken));

    private static MicrosoftSession? ToSession(Account? account) => account is null
        ? null
        : new MicrosoftSession(account.Username, account.Uuid, account.AccessToken, account.RefreshToken, account.HeadUrl);
}
