/*
 * Carries a file name and a start, end or error state for download notifications.
 */
namespace Solnodor.BririnexPack.ZenteRex.ModPacks;

public class DownloadEventArgs : EventArgs
{
    public DownloadEventArgs(string filename, Status status)
    {
        FileName = filename;
        State = status;
    }

    public string? FileName { get; set; }

    public Status State { get; set; }

    public enum Status { START, END, ERROR }
}
