/*
 * Reads delimiter-separated records from a stream through a read-ahead buffer. Unread bytes stay
 * in readBuffer between bufferStart and bufferEnd. ReadToDelimiter and ReadToDelimiterAsync check
 * the delimiter and share one loop. The loop searches the buffered bytes, hands out the bytes that
 * cannot belong to a split delimiter, and otherwise compacts the buffer and reads more. Read and
 * ReadAsync drain buffered bytes before they touch the stream, so plain reads can be mixed with
 * delimiter reads without losing data. Disposal closes the stream unless leaveOpen was given.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lorvirix;

namespace Codabix.IO
{
    public class DelimiterStreamReader : IDisposable, IAsyncDisposable
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Stream stream;

        /// <summary>
        /// Read-ahead storage; never shorter than the longest delimiter accepted, because the
        /// delimiter methods reject anything longer.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Memory<Byte> readBuffer;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Boolean leaveOpen;

        /// <summary>
        /// Unread bytes occupy readBuffer from bufferStart up to, but not including, bufferEnd;
        /// both are 0 when the buffer is empty or has just been compacted.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 bufferStart;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 bufferEnd;
        #endregion

        #region Objektkonstruktion
        public DelimiterStreamReader(Stream stream, Memory<Byte> buffer = default(Memory<Byte>), Boolean leaveOpen = false)
        {
            Guard.DenyNull(stream, "stream", false);

            this.stream = stream;
            this.readBuffer = buffer;
            this.leaveOpen = leaveOpen;

            // An empty or default buffer argument is replaced by a private 4096-byte array.
            if (buffer.Length == 0)
                this.readBuffer = new Byte[4096];
        }
        #endregion

        #region Öffentliche Methoden
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }


        public async ValueTask DisposeAsync()
        {
            await this.DisposeAsyncCore();

            this.Dispose(false);

            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// While buffered bytes remain, only those are returned, even if fewer than span can hold.
        /// The stream is read directly only once the buffer is empty, so byte order is kept.
        /// </summary>
        public int Read(Span<Byte> span)
        {
            if (this.bufferStart < this.bufferEnd)
                return Copy(span);

            return this.stream.Read(span);
        }


        public ValueTask<int> ReadAsync(Memory<Byte> buffer, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (this.bufferStart < this.bufferEnd)
                return ValueTask.FromResult(this.Copy(buffer.Span));

            return this.stream.ReadAsync(buffer, cancellationToken);
        }


        public (Int32 DataRead, Boolean EndOfContentReached) ReadToDelimiter(Memory<Byte> buffer, ReadOnlyMemory<byte> delimiter)
        {
            // The buffer must hold the delimiter.Length - 1 retained bytes plus at least one byte
            // read from the stream, or the stream read in the loop would get an empty slice.
            if (delimiter.Length > this.readBuffer.Length)
                throw new ArgumentException("delimiter is too long");

            if (delimiter.Length == 0)
                throw new ArgumentException("delimiter is empty");

            // With useAsync false the helper never awaits, so the returned ValueTask is already
            // complete and GetResult only unwraps it.
            return this.ReadToDelimiter(buffer, delimiter, false, default(CancellationToken)).GetAwaiter().GetResult();
        }


        public ValueTask<(Int32, Boolean)> ReadToDelimiterAsync(Memory<Byte> buffer, ReadOnlyMemory<Byte> delimiter, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (delimiter.Length > this.readBuffer.Length)
                throw new ArgumentException("delimiter is too long");

            if (delimiter.Length == 0)
                throw new ArgumentException("delimiter is empty");

            return this.ReadToDelimiter(buffer, delimiter, true, cancellationToken);
        }


        /// <summary>
        /// Only the disposing path closes the stream. DisposeAsync calls this with false after
        /// DisposeAsyncCore has already closed the stream, so nothing is closed twice.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposing)
                return;

            if (this.leaveOpen)
                return;

            this.stream.Dispose();
        }


        protected virtual ValueTask DisposeAsyncCore()
        {
            if (this.leaveOpen)
                return default(ValueTask);

            return this.stream.DisposeAsync();
        }
        #endregion

        #region Hilfsmethoden
        /// <summary>
        /// Returns the byte count copied into buffer and true only when the delimiter was found and
        /// consumed. False means buffer filled up, the data seen so far contains no delimiter, or
        /// the stream ended; the caller calls again to continue.
        /// </summary>
        private async ValueTask<(Int32, Boolean)> ReadToDelimiter(Memory<Byte> buffer, ReadOnlyMemory<Byte> delimiter, Boolean useAsync, CancellationToken cancellationToken)
        {
            for (;;)
            {
                var available = this.bufferEnd - this.bufferStart;
                var index = this.readBuffer.Span.Slice(this.bufferStart, available).IndexOf(delimiter.Span);

                if (index >= 0)
                {
                    // If the data before the delimiter does not fit, buffer is filled and the rest
                    // plus the delimiter stay buffered for the next call; index equal to
                    // buffer.Length still fits.
                    if (index > buffer.Length)
                        return (this.Copy(buffer.Span), false);

                    this.Copy(buffer.Span.Slice(0, index));
                    // Copy has already advanced bufferStart by index; this skips the delimiter
                    // itself so the next call starts after it.
                    this.bufferStart += delimiter.Length;

                    return (index, true);
                }

                // The last delimiter.Length - 1 bytes may be the start of a delimiter split across
                // reads, so they are held back. Example: 2-byte delimiter, 5 bytes available: 4
                // are returned and 1 is kept.
                var safeLength = available - (delimiter.Length - 1);

                if (safeLength > 0)
                    return (this.Copy(buffer.Span.Slice(0, Math.Min(safeLength, buffer.Length))), false);

                // Reached only when at most delimiter.Length - 1 bytes remain; moving them to the
                // front leaves room for the stream read.
                this.CompactBuffer();

                Int32 read;

                if (useAsync)
                    read = await this.stream.ReadAsync(this.readBuffer.Slice(this.bufferEnd), cancellationToken).ConfigureAwait(false);
                else
                    read = this.stream.Read(this.readBuffer.Span.Slice(this.bufferEnd));

                // End of stream: the leftover bytes, which cannot contain a whole delimiter, are
                // returned as data; once they are gone every call returns (0, false).
                if (read == 0)
                    return (this.Copy(buffer.Span), false);

                this.bufferEnd += read;
            }
        }


        private Int32 Copy(Span<Byte> destination)
        {
            var c = this.bufferStart;
            // d is the count actually copied. Example: 10 buffered bytes and a 4-byte destination
            // give d = 4, and bufferStart advances by 4.
            var d = Math.Min(destination.Length, this.bufferEnd - this.bufferStart);

            this.readBuffer.Slice(c, this.bufferStart + d - c).Span.CopyTo(destination);

            this.bufferStart += d;

            return d;
        }


        private void CompactBuffer()
        {
            if (this.bufferStart == 0)
                return;

            if (this.bufferStart == this.bufferEnd)
            {
                this.bufferStart = 0;
                this.bufferEnd = 0;

                return;
            }

            var start = this.bufferStart;

            // Source and destination can overlap; span copying handles overlap, so the unread
            // bytes arrive intact at offset 0.
            this.readBuffer.Slice(start, this.bufferEnd - start).CopyTo(this.readBuffer);

            this.bufferEnd -= this.bufferStart;
            this.bufferStart = 0;
        }
        #endregion
    }
}
