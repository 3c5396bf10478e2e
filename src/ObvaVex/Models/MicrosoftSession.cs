namespace ObvaVex.Models;

/// <summary>
/// A signed-in Microsoft account; its refresh token lets the login service restore it later.
/// </summary>
public record MicrosoftSession(string Username, string UUID, string AccessToken, string RefreshToken, string HeadURI)
    : ISession;
