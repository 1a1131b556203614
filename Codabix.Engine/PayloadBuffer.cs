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

    /// <summary>Gets the kind of the data (text or binary message, stream chunk).</summary>
    public ChunkFlags Flags => this.flags;

    /// <summary>Gets the received bytes as UTF-8 text.</summary>
    public string Text => this.stringCache ??= System.Text.Encoding.UTF8.GetString(this.memory.Span);

    public ChunkFlags GetFlags() => this.flags;

    public Memory<byte> GetMemory() => this.memory;
}
