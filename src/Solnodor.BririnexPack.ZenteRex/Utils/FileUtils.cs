/*
 * Computes a file's MD5 checksum as 32 uppercase hex characters without dashes, the form
 * BitConverter gives once its separators are removed.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Solnodor.BririnexPack.ZenteRex.Utils;

public static class FileUtils
{

    public static string Checksum(string path)
    {
        using MD5 md5 = MD5.Create();
        using FileStream stream = File.OpenRead(path);
        byte[] hash = md5.ComputeHash(stream);
        return BitConverter.ToString(hash).Replace("-", string.Empty);
    }
}
