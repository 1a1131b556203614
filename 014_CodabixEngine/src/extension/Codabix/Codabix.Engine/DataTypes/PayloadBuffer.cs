using System;

internal struct PayloadBuffer
{
    private readonly Memory<byte> memory;
    private readonly ChunkFlags flags;
    private byte[] arrayCache;
    private string stringCache;

    public PayloadBuffer(Memory<byte> memory, ChunkFlags flags)
    {
        this.memory = memory;
        this.flags = flags;
        this.arrayCache = null;
        this.stringCache = null;
    }
}
