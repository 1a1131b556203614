/*
 * Fills a caller's buffer completely from chunks fetched on demand, keeping a chunk's unread tail
 * in currentChunk and chunkOffset for the next call. A chunk is requested, with -1, only when none
 * is pending.
 */
using System;
using System.Threading.Tasks;

internal sealed class ChunkReader
{
    private readonly Func<int, Task<PayloadBuffer?>> readChunk;
    private Memory<byte>? currentChunk;
    private int chunkOffset;

    public ChunkReader(Func<int, Task<PayloadBuffer?>> readChunk)
    {
        this.readChunk
            = readChunk;
    }

    public async Task<bool> ReadAsync(Memory<byte> destination)
    {
        int offset = 0;
        while (offset < destination.Length)
        {
            if (!currentChunk.HasValue)
            {
                PayloadBuffer? chunk = await readChunk(-1).ConfigureAwait(continueOnCapturedContext: false);
                if (!chunk.HasValue)
                {
                    // A null chunk ends the data; bytes already copied stay in destination, but
                    // the call reports false.
                    return false;
                }
                currentChunk = chunk.Value.GetMemory();
                chunkOffset = 0;
            }

            Memory<byte> memory = currentChunk.Value;
            int count = Math.Min(destination.Length - offset, memory.Length - chunkOffset);
            memory.Slice(chunkOffset, count).CopyTo(destination.Slice(offset, destination.Length - offset));
            chunkOffset += count;
            // Example: a 6-byte chunk with 4 bytes still needed gives count 4 and chunkOffset 4,
            // so the last 2 bytes serve the next call. An empty chunk is dropped at once.
            if (chunkOffset == memory.Length)
            {
                currentChunk = null;
                chunkOffset = 0;
            }
            offset += count;
        }
        return true;
    }
}
