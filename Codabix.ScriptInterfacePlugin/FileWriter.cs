using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Jurassic;

internal sealed partial class FileWriter : EngineObject<FileWriter.FileWriterSession>
{
    public sealed partial class FileWriterSession : DeferredActionBase
    {
        private FileStream? r_fileStream;
        private StreamWriter? r_streamWriter;

        public override async Task CloseAsync()
        {
            try
            {
                if (r_streamWriter != null)
                {
                    await r_streamWriter.DisposeAsync();
                }
            }
            finally
            {
                if (r_fileStream != null)
                {
                    await r_fileStream.DisposeAsync();
                }
            }
        }
    }

    private static async Task<Undefined> WriteLinesAsync(FileWriterSession r_session, bool r_useWriteLine, IReadOnlyList<string> r_lines)
    {
        for (int i = 0; i < r_lines.Count; i++)
        {
            if (r_useWriteLine)
            {
                await r_session.GetWriter().WriteLineAsync(r_lines[i]!);
            }
            else
            {
                await r_session.GetWriter().WriteAsync(r_lines[i]!);
            }
        }

        await r_session.GetWriter().FlushAsync();

        return Undefined.Value;
    }
}
