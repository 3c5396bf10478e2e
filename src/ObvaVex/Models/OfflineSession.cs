using System;
using System.Security.Cryptography;
using System.Text;

namespace ObvaVex.Models;

/// <summary>
/// A player known only by name. Two offline sessions with the same name are equal.
/// </summary>
public record OfflineSession(string Username) : ISession
{
    private const string DefaultUsername = "Steve";

    public string HeadURI => "avares://ObvaVex/Assets/steve.png";

    // The UUID is derived from the name, so a player keeps it from one launch to the next.
    public string UUID => new Guid(MD5.HashData(Encoding.UTF8.GetBytes("OfflinePlayer:" + Username))).ToString("N");

    public string AccessToken => "0";

    public static OfflineSession GetDefaultOfflineSession() => new(DefaultUsername);
}
