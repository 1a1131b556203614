/*
 * Script-facing file writer whose per-session state holds an optional FileStream and StreamWriter.
 * WriteLinesAsync writes each string in list order, with or without a line terminator, then
 * flushes once. CloseAsync disposes the writer first and the stream second, and the stream is
 * disposed even when the writer's disposal throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Jurassic;

internal sealed partial class FileWriter : EngineObject<FileWriter.FileWriterSession>
{
    public sealed partial class FileWriterSession : DeferredActionBase
    {
        private FileStream? fileStream;
        private StreamWriter? streamWriter;

        public override async Task CloseAsync()
        {
            try
            {
                if (streamWriter != null)
                {
                    await streamWriter.DisposeAsync();
                }
            }
            finally
            {
                // This sits in finally so the file handle is released even if disposing the writer
                // fails.
                if (fileStream != null)
                {
                    await fileStream.DisposeAsync();
                }
            }
        }
    }

    private static async Task<Undefined> WriteLinesAsync(FileWriterSession session, bool useWriteLine, IReadOnlyList<string> lines)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            if (useWriteLine)
            {
                // The null-forgiving operator only silences the compiler; a null entry is passed
                // through as is.
                await session.GetWriter().WriteLineAsync(lines[i]!);
            }
            else
            {
                await session.GetWriter().WriteAsync(lines[i]!);
            }
        }

        // One flush after the loop pushes all buffered text out; an empty list still flushes.
        await session.GetWriter().FlushAsync();

        return Undefined.Value;
    }
}
