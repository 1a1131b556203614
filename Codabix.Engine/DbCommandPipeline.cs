/*
 * Sets up an asynchronous database writer that hands work to three background threads: one for
 * writing, one for requests and one for responses. The constructor stores the limits and
 * callbacks, builds the queues, dictionaries and semaphores, and only then creates and starts the
 * threads. writeReady, requestReady and requestHmiReady start at zero, so a thread waiting on them
 * blocks until something releases them. canWrite starts at 50000 and requestPlcReady at the
 * project's history buffer capacity. Dispose forwards to Dispose(true) and then suppresses
 * finalization.
 */
using System.Data.Common;
using Codabix;
using Codabix.Configuration;
using Codabix.Threading;

/// <summary>
/// An asynchronous database writer.
/// The caller should call <see cref="Dispose()"/> in order to let the worker threads terminate normally.
/// </summary>
internal sealed partial class DbCommandPipeline : IDisposable
{
    private static readonly object staticSyncRoot = new object();

    private readonly RateLimiter connection;

    private readonly int commandsPerTransaction;
    /// <summary>
    /// Each queued item pairs a list of actions that fill a DbCommand with two optional longs and a
    /// flag.
    /// </summary>
    private readonly Queue<(IReadOnlyList<Action<DbCommand>>, long?, long?, bool)> readWriteQueue;
    private readonly SemaphoreSlim writeReady;
    private readonly SemaphoreSlim canWrite;

    private readonly object requestTaskCompletionSourceLock = new object();
    private readonly Queue<(HistoryEntry, bool)> requestQueue;
    /// <summary>
    /// Waiting history entries are keyed by a long, and entries for the PLC side are kept in their
    /// own dictionary.
    /// </summary>
    private readonly IDictionary<long, HistoryEntry> requestWaitQueue;
    private readonly IDictionary<long, HistoryEntry> requestPlcWaitQueue;
    private readonly SemaphoreSlim requestReady;
    private readonly SemaphoreSlim requestPlcReady;
    private readonly SemaphoreSlim requestHmiReady;

    private readonly Thread writeTask;
    private readonly Thread requestTask;
    private readonly Thread responseTask;

    private readonly Action<Exception>? onWriterTaskTermination;
    private readonly Action<Exception>? onResponderTaskTermination;

    // growing or shrinking module
    private bool canGrow;
    private DateTime? grewOn;
    private DateTime? shrinkOn;

    private string? dbFilePath;
    private long maxPlcHistoryBytes;
    private long maxHmiHistoryBytes;

    private readonly object syncRoot = new object();

    public DbCommandPipeline(RateLimiter connection, int commandsPerTransaction, long maxPlcHistoryBytes, long maxHmiHistoryBytes,
        Action<Exception>? onWriterTaskTermination = null, Action<Exception>? onResponderTaskTermination = null)
    {
        var projectSettings = CodabixProjectSettings.Instance;

        // The byte limits are mutable, unlike most fields, so they are written under syncRoot.
        lock (syncRoot)
        {
            this.maxPlcHistoryBytes = maxPlcHistoryBytes;
            this.maxHmiHistoryBytes = maxHmiHistoryBytes;
        }

        this.connection = connection;

        this.commandsPerTransaction = commandsPerTransaction;

        this.onWriterTaskTermination = onWriterTaskTermination;
        this.onResponderTaskTermination = onResponderTaskTermination;

        // The 100 only presizes the queues; it does not cap how many items they hold.
        readWriteQueue = new Queue<(IReadOnlyList<Action<DbCommand>>, long?, long?, bool)>(100);
        writeReady = new SemaphoreSlim(0);
        canWrite = new SemaphoreSlim(50000);

        requestQueue = new Queue<(HistoryEntry, bool)>(100);
        requestWaitQueue = new Dictionary<long, HistoryEntry>();
        requestPlcWaitQueue = new Dictionary<long, HistoryEntry>();
        requestReady = new SemaphoreSlim(0);
        // This count comes from the project settings read at the top of the constructor.
        requestPlcReady = new SemaphoreSlim(projectSettings.HistoryBufferCapacity);
        requestHmiReady = new SemaphoreSlim(0);

        // This full fence orders every field write above before any worker thread is created.
        Thread.MemoryBarrier();

        // worker tasks must start running after everything else is initialized - otherwise there might be race conditions
        this.writeTask = CodabixTaskFactory.CreateThread(WriteTask);
        // Each thread starts right after it is created, in the order write, request, response.
        this.writeTask.Start();

        this.requestTask = CodabixTaskFactory.CreateThread(RequestTask);
        this.requestTask.Start();

        this.responseTask = CodabixTaskFactory.CreateThread(ResponseTask);
        this.responseTask.Start();
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        this.Dispose(true);
        // No finalizer needs to run once disposal has been done explicitly.
        GC.SuppressFinalize(this);
    }

    public sealed partial class HistoryEntry
    {
        private long id;
        private CodabixNodeValueCategory category;
        private CodabixNodeValueStatus status;
        private DateTime timestamp;
        private DateTime storedTimestamp;
        private long sequence;
        private string? value;
    }
}
