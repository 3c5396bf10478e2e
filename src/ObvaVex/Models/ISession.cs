using System.Text.Json.Serialization;

namespace ObvaVex.Models;

/// <summary>
/// The player the game is launched as. A session is saved with its kind, so that it comes back as
/// the same kind of session.
/// </summary>
[JsonDerivedType(typeof(OfflineSession), "offline")]
[JsonDerivedType(typeof(MicrosoftSession), "microsoft")]
public interface ISession
{
    string Username { get; }
    string HeadURI { get; }
    string UUID { get; }
    string AccessToken { get; }
}
