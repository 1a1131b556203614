/*
 * Connection states carried by ConnectionStateEventArgs and QueuedStatusUpdate, numbered zero to
 * seven.
 */
namespace Aklan;

internal enum AklanConnectionState
{
    Closed = 0,
    Overrun = 1,
    OfflineSpool = 2,
    Offline = 3,
    OnlineSpool = 4,
    Online = 5,
    Locked = 6,
    RemoteLocked = 7,
}
