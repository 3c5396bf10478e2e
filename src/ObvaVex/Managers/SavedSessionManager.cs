using System.Threading.Tasks;
using ObvaVex.Models;

namespace ObvaVex.Managers;

public class SavedSessionManager
{
    private const string SessionFile = "session.json";

    /// <summary>
    /// Gives back whichever session was saved last, Microsoft or offline, behind the ISession
    /// interface.
    /// </summary>
    public Task<ISession?> GetLastUsedSession() => LauncherFolder.Read<ISession>(SessionFile);

    public Task SaveSession(ISession session) => LauncherFolder.Write(SessionFile, session);
}
