using System;
using System.IO;
using System.Threading.Tasks;
using Codabix.Engine;
using Codabix.Engine.Backup;
using Codabix.Engine.HttpHandler;

namespace Codabix.Handlers.Configuration;

/// <summary>A handler of engine HTTP requests that completes with a task.</summary>
internal interface ICodabixHandler
{
    Task ProcessRequestAsync(ICodabixEngineHttpContext context);
}

public partial class ConfigurationHandler
{
    // The "/syncer" route: the configuration WebSocket and the backup download form.
    internal sealed partial class BackupHandler : ICodabixHandler
    {
        ValueTask ICodabixEngineHttpHandler.HandleRequestAsync(ICodabixEngineHttpContext context)
        {
            return new ValueTask(((ICodabixHandler)this).ProcessRequestAsync(context));
        }
    }

    /// <summary>A backup that is streamed as the response of a backup download form.</summary>
    private sealed class BackupJobContext
    {
        public ICodabixEngineHttpContext Context;

        /// <summary>The file name of the backup.</summary>
        public string Path;

        public CodabixBackupScanOptions Options;

        public TaskCompletionSource Completion;

        /// <summary>Writes the backup into the response (runs on a thread of its own).</summary>
        public void RunBackup()
        {
            try
            {
                var response = this.Context.Response;
                response.ContentType = "application/octet-stream";
                response.AppendHeader("Content-Disposition", "attachment; filename=\"" + System.IO.Path.GetFileName(this.Path).Replace("\"", "") + "\"");
                CodabixEngine.GetBackupProvider().CreateBackup(this.CreateStream, this.Options);
                this.Completion.TrySetResult();
            }
            catch (Exception ex)
            {
                this.Completion.TrySetException(ex);
            }
        }

        private Stream CreateStream() => new NonClosingStream(this.Context.Response.Body);

        /// <summary>The response body, which the backup writer must not close.</summary>
        private sealed class NonClosingStream : Stream
        {
            private readonly Stream inner;

            public NonClosingStream(Stream inner)
            {
                this.inner = inner;
            }

            public override bool CanRead => false;

            public override bool CanSeek => false;

            public override bool CanWrite => true;

            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            // The backup is written on a thread of its own, which may wait for the asynchronous writes of the response.
            public override void Flush() => this.inner.FlushAsync().GetAwaiter().GetResult();

            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

            public override void SetLength(long value) => throw new NotSupportedException();

            public override void Write(byte[] buffer, int offset, int count) => this.inner.WriteAsync(buffer, offset, count).GetAwaiter().GetResult();
        }
    }
}
