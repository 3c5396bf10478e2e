using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace ObvaVex.Utils;

public static class ImageHelper
{
    private static readonly HttpClient Client = new();

    /// <summary>
    /// An avares:// image comes from the program's resources; an http(s) one is downloaded.
    /// </summary>
    public static async Task<Bitmap> Load(string uri)
    {
        if (uri.StartsWith("avares://"))
            return new Bitmap(AssetLoader.Open(new Uri(uri)));

        return new Bitmap(new MemoryStream(await Client.GetByteArrayAsync(uri)));
    }
}
