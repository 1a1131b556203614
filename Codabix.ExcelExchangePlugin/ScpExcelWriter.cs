/*
 * Holds the SCP-backed workbook writer, which keeps its ScpSource and a lock object. Its nested
 * CountingStream is write-only and records how many bytes pass through without storing them.
 * LocalExcelWriter holds a LockState that pairs an owner object with a pass-through flag.
 */
using System;
using System.Diagnostics;
using System.IO;

#pragma warning disable CS9098

#region Excel.Modules/ScpExcelWriter.cs
internal sealed partial class ScpExcelWriter
    : ExcelFileBase
{
    private readonly ScpSource Source;
    private readonly Object _lock = new Object();
    /// <summary>
    /// The base constructor, including its Save(path) call, completes before Source is assigned.
    /// </summary>
    public ScpExcelWriter(ScpSource source, String path, String directory, String password)
        : base(path, directory, password)
    {
        Source = source;
    }
    private sealed class CountingStream
        : Stream
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int64 LengthField;
        public override Boolean CanRead => false;
        public override Boolean CanSeek => false;
        public override Boolean CanWrite => true;
        public override Int64 Length => this.LengthField;
        /// <summary>
        /// Because the stream only appends, the position always equals the byte count.
        /// </summary>
        public override Int64 Position
        {
            get => this.Length;
            set => throw new NotSupportedException();
        }
        public override void Flush()
        {
        }
        public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
            => throw new NotSupportedException();
        public override Int64 Seek(Int64 offset, SeekOrigin origin)
            => throw new NotSupportedException();
        public override void SetLength(Int64 value)
            => throw new NotSupportedException();
        /// <summary>
        /// Only count is recorded and buffer contents are ignored; writes of 512 and 100 bytes give
        /// Length 612.
        /// </summary>
        public override void Write(Byte[] buffer, Int32 offset, Int32 count)
        {
            Lorvirix.Guard.DenyOutOfRange<Int32>(count, nameof(count), 0, Int32.MaxValue);
            this.LengthField += count;
        }
    }
}
#endregion
#region Excel.Modules/LocalExcelWriter.cs
internal sealed partial class LocalExcelWriter
    : ExcelFileBase
{
    private sealed class LockState
    {
        private readonly Object Owner;
        /// <summary>
        /// Defaults to false; only the owner is set by the constructor.
        /// </summary>
        private Boolean PassThrough;

        public LockState(Object owner)
            => this.Owner = owner;
    }
}
#endregion
