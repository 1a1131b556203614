/*
 * Observable file storage over an ScpConnection, holding an interval, a worker thread, a signal
 * and a lock object. The nested CountingStream is a write-only sink that only totals the bytes
 * written to it.
 */
using System;
using System.IO;
using System.Threading;
using Lorvirix;

/// <summary>
/// Provides a file storage that is based upon an scp connection.
/// </summary>
internal sealed partial class ScpStorage : ObservableItemBase
{
    private readonly ScpConnection connection;

    private readonly int interval;

    private Thread thread;

    private SemaphoreSlim signal;

    private readonly object syncRoot = new object();

    public ScpStorage(ScpConnection connection, int interval)
    {
        this.connection = connection;
        this.interval = interval;
    }

    /// <summary>
    /// Data written here is discarded: writes of 10 and then 5 bytes give a Length and Position of
    /// 15. Reading, seeking and SetLength throw.
    /// </summary>
    private sealed class CountingStream : Stream
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private long size;

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => size;

        public override long Position { get => Length; set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A negative count is rejected before it can lower the total.
            Guard.DenyOutOfRange(count, nameof(count), 0, int.MaxValue);

            size += count;
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void Flush() { }

        public override void SetLength(long value) => throw new NotSupportedException();

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
