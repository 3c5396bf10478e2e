/*
 * Downloads a batch of resources of type T in parallel over one shared HttpClient, with a delegate
 * supplying each resource's URI. Each type argument of GetInstance gets its own singleton. A call
 * to Download holds a one-slot semaphore for its whole run, so batches on the same instance run
 * one after another. Each finished resource becomes a WebData entry holding its bytes or the
 * exception that stopped it, and is pushed to the caller's progress sink with a running
 * percentage.
 */
using System.Collections.Concurrent;
using System.Net;

namespace Solnodor.BririnexPack.ZenteRex.IO;

internal class RessourceDownloader<T>
{
    private static readonly object _lock = new object();

    private static RessourceDownloader<T>? _instance;

    /// <summary>
    /// Completed is true only when no exception was caught; Data is null on failure.
    /// </summary>
    public record WebData(T Ressource, byte[]? Data, bool Completed = true, Exception? Ex = null);

    public record ProgressReport(WebData WebData, int PercentageComplete);

    private const int MAX_PARALLELISM = 10;
    private const int POOLED_CONNECTION_LIFETIME = 2;

    //On limite à une instance à la fois, car on n'a pas besoins de lancer des milliers de threads.
    public SemaphoreSlim DownloaderAvailable = new SemaphoreSlim(1);

    private readonly object syncObj = new object();

    private RessourceDownloader()
    {
    }

    /// <summary>
    /// Built on the first download and reused for every later batch of this instance; each request
    /// asks the server to close the connection afterwards.
    /// </summary>
    private readonly Lazy<HttpClient> client = new Lazy<HttpClient>(() =>
    {
        var httpClient = new HttpClient(new SocketsHttpHandler()
        {
            AllowAutoRedirect = true,
            AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate,
            CookieContainer = new CookieContainer(),
            PooledConnectionLifetime = TimeSpan.FromMinutes(POOLED_CONNECTION_LIFETIME)
        }, true);

        httpClient.Timeout = TimeSpan.FromSeconds(60);
        httpClient.DefaultRequestHeaders.Add("User-Agent",
            "Mozilla/5.0 (Windows NT 10; Win64; x64; rv:56.0) Gecko/20100101 Firefox/56.0");
        httpClient.DefaultRequestHeaders.Add("Cache-Control", "no-cache");
        httpClient.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate");
        httpClient.DefaultRequestHeaders.ConnectionClose = true;

        return httpClient;
    });


    /// <summary>
    /// Bag for the current batch, filled by ReportProgress from the parallel workers.
    /// </summary>
    private ConcurrentBag<WebData>? processed;
    private int progressCount;
    private int totalCount;

    public static RessourceDownloader<T> GetInstance()
    {
        if (_instance == null)
        {
            lock (_lock)
            {
                _instance ??= new RessourceDownloader<T>();
            }
        }

        return _instance;
    }

    /// <summary>
    /// Runs a one-element batch and returns its single entry.
    /// </summary>
    public async Task<WebData> Download(IProgress<ProgressReport> progress,  T ressource, Func<T,Task<string>> getUriDelegate, CancellationTokenSource cts)
    {
        IEnumerable<WebData> result = await Download(progress, [ressource], getUriDelegate, cts);
        return result.First();
    }

    public async Task<List<WebData>?> Download(IProgress<ProgressReport> progress, IEnumerable<T> ressource, Func<T, Task<string>> getUriDelegate, CancellationTokenSource cts)
    {
        //On attend d'avoir accès à l'indicateur que la Task de téléchargement est en train de tourner.
        await DownloaderAvailable.WaitAsync();

        //On crée une liste privée pour la sécurité des threads ; on garde la nôtre, car un appel suivant remplace le champ.
        var results = processed = new ConcurrentBag<WebData>();

        //On initialise les compteurs.
        progressCount = 0;
        // An empty batch starts no worker, so the percentage division by this total is never
        // reached with zero.
        totalCount = ressource.Count();

        try
        {
            //On lance les tâches en parallèle.
           var options = new ParallelOptions
           {
               MaxDegreeOfParallelism = MAX_PARALLELISM,
               CancellationToken = cts.Token
           };

           await Parallel.ForEachAsync(ressource, options,
                async (d, token) =>
                {
                    try
                    {
                        var relatedClient = client.Value;

                        // Both the URI lookup and the download sit in this try, so a failure of
                        // either, including a cancellation of this item, becomes a failed entry
                        // instead of ending the batch.
                        byte[] dataArray = await relatedClient.GetByteArrayAsync(await getUriDelegate(d), token);
                        
                        ReportProgress(progress, dataArray, d, null);
                    }
                    catch (Exception ex)
                    {
                        ReportProgress(progress, null, d, ex);
                    }
                });
        }
        catch (TaskCanceledException)
        {
            //pass
        }
        finally
        {
            DownloaderAvailable.Release();
        }

        // Entries follow no set order; each carries its Ressource so it can be matched back to its
        // input.
        return results.ToList();
    }

    
    private void ReportProgress(IProgress<ProgressReport>? progress, byte[]? data, T ressource, Exception? ex)
    {
        lock (syncObj)
        {
            progressCount++;
            // The lock keeps the count and the percentage consistent across workers; for example
            // the 3rd of 8 to finish gives 3 * 100 / 8 = 37, as integer division rounds down.
            int percentComplete = (progressCount * 100 / totalCount);

            var dataReport = new WebData(ressource, data, ex == null, ex);

            processed.Add(dataReport);

            progress?.Report(new ProgressReport(dataReport, percentComplete));
        }
    }
    
}
