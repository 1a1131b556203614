/*
 * Implements ICodabixNodeWriter for one AklanDeviceChannel. The constructor stores the node
 * service, the channel and an optional licensed transmit count. It also creates two cancellation
 * sources and two threads from CodabixTaskFactory, one running DoWork and one running
 * DoAklanMessageLoop. Each thread has a SemaphoreSlim starting at zero, so a waiter blocks until
 * something calls Release. A start/stop queue of port and active-flag pairs has its own semaphore
 * of the same kind. Outbound work is held as QueuedStatusUpdate items and as QueuedEndpointMessage
 * items, the latter in a directory queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Aklan;
using Codabix;
using Codabix.EntityModel;
using Codabix.IO;
using Codabix.Threading;

internal sealed partial class AklanNodeWriter : ICodabixNodeWriter
{
    #region Constructors

    public AklanNodeWriter(ICodabixNodeService nodeService, AklanDeviceChannel deviceChannel, Int64? licensedTransmitCount = default)
    {
        _NodeService = nodeService;
        _DeviceChannel = deviceChannel;
        // Null when the channel acquired a license unit; otherwise the remaining count from the
        // license manager.
        _LicensedTransmitCount = licensedTransmitCount;

        _PluginCancellationTokenSource = new CancellationTokenSource();
        _ProcessorCancellationTokenSource = new CancellationTokenSource();

        _WorkerThread = CodabixTaskFactory.CreateThread(this.DoWork);
        _WorkerNotificationSemaphore = new SemaphoreSlim(0);
        _StartStopQueue = new ConcurrentQueue<(Int16 Port, Boolean Active)>();
        _StartStopNotificationSemaphore = new SemaphoreSlim(0);

        _AklanMessageLoopThread = CodabixTaskFactory.CreateThread(this.DoAklanMessageLoop);
        _MessageLoopNotificationSemaphore = new SemaphoreSlim(0);
    }

    #endregion

    #region Static Members

    /// <summary>
    /// Static and readonly, so it is shared by all instances and can be assigned only in a static
    /// initializer or static constructor.
    /// </summary>
    private static readonly Boolean _IsTraceEnabled;

    #endregion

    #region Readonly Members

    private readonly ICodabixNodeService _NodeService;
    private readonly AklanDeviceChannel _DeviceChannel;
    private readonly Int64? _LicensedTransmitCount;

    private readonly CancellationTokenSource _ProcessorCancellationTokenSource;
    private readonly CancellationTokenSource _PluginCancellationTokenSource;
    private readonly Thread _AklanMessageLoopThread;
    private readonly SemaphoreSlim _MessageLoopNotificationSemaphore;

    private readonly Thread _WorkerThread;
    private readonly SemaphoreSlim _WorkerNotificationSemaphore;

    #endregion

    #region Members

    private AklanChannelSettings.AklanChannelSettingsSnapshot? _Settings;

    /// <summary>
    /// Volatile, so a read on either thread sees the latest write without a lock.
    /// </summary>
    private volatile AklanSComHost? _SComHost;
    private volatile Boolean _Running;
    private Boolean _Locked;

    private EndpointMessage.EndpointPayload? _MessageWritableEndpoint;
    private ConcurrentQueue<QueuedStatusUpdate>? _MessageContextsToWrite;
    private EndpointMessage.EndpointPayload? _DataRequestWritableEndpoint;
    private CodabixDirectoryQueue<QueuedEndpointMessage>? _DataRequestContextsToWrite;
    /// <summary>
    /// Each entry pairs a batch of queued messages and their strings with a callback that takes a
    /// list of nullable node value statuses.
    /// </summary>
    private ConcurrentQueue<((QueuedEndpointMessage, String)[], Action<IReadOnlyList<CodabixNodeValueStatus?>>)>? _DataRequestValueStatusCallbacks;

    private Boolean _MessageFailureReported;

    /// <summary>
    /// Port and active-flag pairs, with their own semaphore that starts at zero.
    /// </summary>
    private ConcurrentQueue<(Int16 Port, Boolean Active)> _StartStopQueue;
    private SemaphoreSlim _StartStopNotificationSemaphore;

    #endregion

    #region Helper Types

    private sealed partial class QueuedEndpointMessage
    {
        private EndpointMessage.EndpointAddress? _Address;

        public QueuedEndpointMessage(EndpointMessage.EndpointAddress address)
        {
            this.SetAddress(address);
        }
    }

    private sealed partial class QueuedStatusUpdate
    {
        private EndpointMessage.EndpointAddress? _Address;
        private CodabixEntityStatusSeverity? _Severity;
        private AklanConnectionState? _ConnectionState;
        private String? _Message;

        public QueuedStatusUpdate(EndpointMessage.EndpointAddress address)
        {
            this.SetAddress(address);
        }

        /// <summary>
        /// This form carries a connection state, message and severity but no address; the other
        /// form carries only an address.
        /// </summary>
        public QueuedStatusUpdate(AklanConnectionState connectionState, String message, CodabixEntityStatusSeverity severity)
        {
            this.SetConnectionState(connectionState);
            this.SetMessage(message);
            this.SetSeverity(severity);
        }
    }

    #endregion
}
