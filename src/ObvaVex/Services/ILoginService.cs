using System.Threading.Tasks;
using ObvaVex.Models;

namespace ObvaVex.Services;

public interface ILoginService
{
    /// <summary>Signs in interactively; null when no account comes back.</summary>
    Task<MicrosoftSession?> GetNewSession();

    /// <summary>Signs in silently with the session's refresh token; null when it is refused.</summary>
    Task<ISession?> RestoreSession(MicrosoftSession session);
}
