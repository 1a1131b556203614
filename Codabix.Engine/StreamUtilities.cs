/*
 * Drains a stream by reading into a pooled buffer and discarding the data until a read returns
 * zero.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Lorvirix;

internal static class StreamUtilities
{
    internal static async Task ReceiveToEndAsync(Stream stream)
    {
        try
        {
            byte[] buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(Codabix.Common.Constants.ReceiveBufferSize);

            try
            {
                // The buffer goes back to the pool either way, and exceptions for which CanCatch
                // holds end the drain silently.
                while (await stream.ReadAsync(buffer) > 0)
                {
                }
            }
            finally
            {
                System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
            }
        }
        catch (Exception exception) when (exception.CanCatch())
        {
        }
    }
}
