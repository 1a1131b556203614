/*
 * Wraps a readable and writable stream in length-prefixed frames. On the read side,
 * ReadNextFrameAsync reads a 4-byte header through ReadLengthAsync and then the frame body through
 * ReadFrameAsync into a pooled array. ReceiveCoreAsync hands data frames out across calls, keeping
 * the partly consumed frame in currentFrame, currentFrameOffset and currentFrameBuffer. On the
 * write side, WritePayloadCoreAsync splits chunk lists into frames in two passes: it first
 * measures a batch, then fills one buffer and writes it. Both paths clear their isReading or
 * isWriting flag under syncLock when they finish.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvirix;

internal abstract partial class FramedStream : IAsyncDisposable, IDisposable
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private protected readonly object syncLock;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private protected readonly Stream stream;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private protected readonly int bufferSize;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private protected int? frameLength;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private protected bool disposed;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private protected bool isWriting;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private protected bool isReading;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool leaveOpen;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private volatile bool autoFlush;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private FrameHeader? currentFrame;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int currentFrameOffset;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private byte[] currentFrameBuffer;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ExceptionDispatchInfo readFailure;
	private protected FramedStream(Stream stream, int bufferSize = 8192, bool leaveOpen = false)
	{
		Guard.DenyNull(stream, StringTable.eg(1046597348), false);
		ArgumentGuard.DenyNotPositive(bufferSize, StringTable.eg(1046594430));
		if (!stream.CanRead || !stream.CanWrite)
		{
			throw new ArgumentException(StringTable.eg(1046597367));
		}
		this.stream = stream;
		this.bufferSize = bufferSize;
		this.leaveOpen = leaveOpen;
		syncLock = new object();
		// Each WritePayloadCoreAsync call flushes the stream unless this is turned off.
		autoFlush = true;
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	public async ValueTask DisposeAsync()
	{
		await DisposeAsyncCore();
		// Dispose(false) runs after the async cleanup, so synchronous teardown does not repeat the
		// managed work already done.
		Dispose(false);
		GC.SuppressFinalize(this);
	}

	private async ValueTask<(FrameHeader Header, byte[] Buffer)> ReadFrameAsync(int length, CancellationToken token)
	{
		CheckFrameLength(length);
		// A zero-byte read waits for incoming data, on streams that support it, before an array is
		// taken from the pool.
		await stream.ReadAsync(Memory<byte>.Empty, token).ConfigureAwait(false);
		byte[] array = ArrayPool<byte>.Shared.Rent(length);
		try
		{
			ArraySegment<byte> segment = new ArraySegment<byte>(array, 0, length);
			await ReadExactlyAsync(segment, false, token).ConfigureAwait(false);
			return (new FrameHeader(segment), array);
		}
		catch
		{
			// The array is returned only on failure; on success the caller owns it and must return
			// it.
			ArrayPool<byte>.Shared.Return(array);
			throw;
		}
	}

	private async ValueTask WritePayloadCoreAsync(IReadOnlyList<(ReadOnlyMemory<byte> Data, bool IsFinal)> chunks, CancellationToken token)
	{
		try
		{
			// Payload bytes per frame; with frameLength 1024, each frame carries up to 1021
			// payload bytes after a 7-byte header.
			int frameCapacity = frameLength.Value - 3;
			HeaderLayout layout = default;
			layout.HeaderSize = 7;
			(int Index, int Offset) position = (0, 0);
			while (position.Index < chunks.Count)
			{
				ChunkCursor pending = default;
				pending.endPosition = position;
				pending.chunkLength = 0;
				pending.chunkWritten = null;
				pending.cursor = pending.endPosition;
				// The first pass only measures. It advances a (chunk index, offset) cursor and
				// lets TryAppendFrame account for each full or final frame; a false result ends
				// this batch.
				while (pending.cursor.Item1 < chunks.Count)
				{
					(ReadOnlyMemory<byte> Data, bool IsFinal) chunk = chunks[pending.cursor.Item1];
					int count = Math.Min(frameCapacity - pending.chunkWritten.GetValueOrDefault(), chunk.Data.Length - pending.cursor.Item2);
					bool chunkDone = pending.cursor.Item2 + count == chunk.Data.Length;
					if (chunkDone)
					{
						pending.cursor = (pending.cursor.Item1 + 1, 0);
					}
					else
					{
						pending.cursor.Item2 += count;
					}
					bool isFinal = chunkDone && chunk.IsFinal;
					// A final chunk of zero length still produces a frame, so the final flag is
					// always sent.
					if (count > 0 || isFinal)
					{
						pending.chunkWritten = pending.chunkWritten.GetValueOrDefault() + count;
						if ((pending.chunkWritten == frameCapacity || isFinal) && !TryAppendFrame(ref layout, ref pending))
						{
							break;
						}
					}
				}
				// Accounts for a trailing frame that is neither full nor final.
				TryAppendFrame(ref layout, ref pending);
				byte[] buffer = ArrayPool<byte>.Shared.Rent(pending.chunkLength);
				try
				{
					Memory<byte> frame = buffer.AsMemory().Slice(0, pending.chunkLength);
					Memory<byte> free = frame;
					ChunkBuffer current = default;
					pending.chunkWritten = null;
					// The second pass copies from position up to the batch end, compared as an
					// (index, offset) pair, so the bytes match what the first pass measured.
					while (position.Index < pending.endPosition.Item1 || position.Index == pending.endPosition.Item1 && position.Offset < pending.endPosition.Item2)
					{
						(ReadOnlyMemory<byte> Data, bool IsFinal) chunk = chunks[position.Index];
						int count = Math.Min(frameCapacity - pending.chunkWritten.GetValueOrDefault(), chunk.Data.Length - position.Offset);
						ReadOnlyMemory<byte> part = chunk.Data.Slice(position.Offset, count);
						bool chunkDone = position.Offset + count == chunk.Data.Length;
						if (chunkDone)
						{
							position = (position.Index + 1, 0);
						}
						else
						{
							position.Offset += count;
						}
						bool isFinal = chunkDone && chunk.IsFinal;
						if (count > 0 || isFinal)
						{
							if (!pending.chunkWritten.HasValue)
							{
								pending.chunkWritten = 0;
								// Reserves the header bytes in front of each frame's payload;
								// WriteFrameHeader fills them once the frame is full or final.
								current.Payload = free.Slice(0, layout.HeaderSize);
								free = free.Slice(layout.HeaderSize);
							}
							part.CopyTo(free);
							free = free.Slice(part.Length);
							pending.chunkWritten += part.Length;
							if (pending.chunkWritten == frameCapacity || isFinal)
							{
								WriteFrameHeader(isFinal, ref pending, ref current);
							}
						}
					}
					WriteFrameHeader(false, ref pending, ref current);
					// Every byte measured for the batch must have been written; otherwise the two
					// passes disagree.
					if (free.Length != 0)
					{
						throw new InvalidOperationException(StringTable.eg(1046597428));
					}
					await stream.WriteAsync(frame, token).ConfigureAwait(false);
				}
				finally
				{
					ArrayPool<byte>.Shared.Return(buffer);
				}
			}
			if (autoFlush)
			{
				await stream.FlushAsync(token).ConfigureAwait(false);
			}
		}
		finally
		{
			lock (syncLock)
			{
				isWriting = false;
			}
		}
	}

	private async ValueTask<int?> ReadLengthAsync(CancellationToken token)
	{
		await stream.ReadAsync(Memory<byte>.Empty, token).ConfigureAwait(false);
		byte[] array = ArrayPool<byte>.Shared.Rent(4);
		try
		{
			ArraySegment<byte> segment = new ArraySegment<byte>(array, 0, 4);
			// Returns null only when the stream ends cleanly before any header byte arrives; a
			// partial header throws.
			if (!await ReadExactlyAsync(segment, true, token).ConfigureAwait(false))
			{
				return null;
			}
			SpanParser.ReadHeader(segment, out int length);
			return length;
		}
		finally
		{
			ArrayPool<byte>.Shared.Return(array);
		}
	}

	private async ValueTask<(FrameHeader? Header, byte[] Buffer)> ReadNextFrameAsync(CancellationToken token)
	{
		readFailure?.Throw();
		try
		{
			int? length = await ReadLengthAsync(token).ConfigureAwait(false);
			if (!length.HasValue)
			{
				// End of stream is not recorded as a failure, so later calls read again.
				return default;
			}
			(FrameHeader header, byte[] buffer) = await ReadFrameAsync(length.Value, token).ConfigureAwait(false);
			return (header, buffer);
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			readFailure = ExceptionDispatchInfo.Capture(ex);
			throw;
		}
	}

	private async ValueTask<ProxyOptions> ReceiveCoreAsync(Memory<byte> target, CancellationToken token)
	{
		try
		{
			while (true)
			{
				if (!currentFrame.HasValue)
				{
					(FrameHeader? frame, byte[] frameBuffer) = await ReadNextFrameAsync(token).ConfigureAwait(false);
					if (!frame.HasValue)
					{
						// A clean end of stream and a disconnect request both give a close result.
						return new ProxyOptions(FrameKind.Close, 0, true);
					}
					if (frame.Value.IsDisconnectRequest())
					{
						ArrayPool<byte>.Shared.Return(frameBuffer);
						return new ProxyOptions(FrameKind.Close, 0, true);
					}
					if (frame.Value.IsConnectionRequest() || frame.Value.IsConnectionConfirm())
					{
						ArrayPool<byte>.Shared.Return(frameBuffer);
						throw new InvalidDataException(StringTable.eg(1046597483));
					}
					if (frame.Value.IsData())
					{
						// A data frame with no payload beyond its COTP header that is not the last
						// part carries nothing, so it is dropped.
						if (frame.Value.Body.Length == frame.Value.GetCotpLength() && !frame.Value.IsLastPart)
						{
							ArrayPool<byte>.Shared.Return(frameBuffer);
							continue;
						}
						currentFrame = frame;
						currentFrameOffset = frame.Value.GetCotpLength();
						currentFrameBuffer = frameBuffer;
						continue;
					}
					ArrayPool<byte>.Shared.Return(frameBuffer);
					throw new InvalidDataException(StringTable.eg(1046597456));
				}
				ReadOnlyMemory<byte> remaining = currentFrame.Value.Body.Slice(currentFrameOffset);
				// Copies as much as target holds. For example, a body of 100 bytes with a COTP
				// length of 3 and a 50-byte target gives 50 bytes on the first call and 47 on the
				// second.
				ReadOnlyMemory<byte> part = remaining.Slice(0, Math.Min(remaining.Length, target.Length));
				part.CopyTo(target);
				currentFrameOffset += part.Length;
				bool isLastPart = false;
				if (currentFrameOffset == currentFrame.Value.Body.Length)
				{
					// The last-part flag is reported only with the call that drains the frame.
					isLastPart = currentFrame.Value.IsLastPart;
					currentFrame = null;
					ArrayPool<byte>.Shared.Return(currentFrameBuffer);
					currentFrameBuffer = null;
				}
				return new ProxyOptions(FrameKind.Data, part.Length, isLastPart);
			}
		}
		finally
		{
			lock (syncLock)
			{
				isReading = false;
			}
		}
	}

	private async ValueTask<bool> ReadExactlyAsync(ArraySegment<byte> segment, bool allowEndOfStream, CancellationToken token)
	{
		// With throwing turned off, a short count means the stream ended early.
		int count = await stream.ReadAtLeastAsync(segment.AsMemory(), segment.Count, false, token).ConfigureAwait(false);
		// An empty stream counts as a normal end only when the caller allows it and nothing at all
		// was read.
		if (allowEndOfStream && count == 0 && segment.Count > 0)
		{
			return false;
		}
		if (count < segment.Count)
		{
			throw new EndOfStreamException(StringTable.eg(1046597300));
		}
		return true;
	}

	private struct HeaderLayout
	{
		public int HeaderSize;
	}

	/// <summary>
	/// State shared by both write passes. chunkWritten is the payload count of the open frame, or
	/// null when no frame is open; endPosition bounds the batch; chunkLength is the batch's total
	/// byte size.
	/// </summary>
	private struct ChunkCursor
	{
		public int? chunkWritten;
		public (int, int) endPosition;
		public (int, int) cursor;
		public int chunkLength;
	}

	private struct ChunkBuffer
	{
		/// <summary>
		/// The header slice of the frame currently being filled.
		/// </summary>
		public Memory<byte> Payload;
	}
}
