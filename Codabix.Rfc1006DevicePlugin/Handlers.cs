/*
 * Delegate types for asynchronous callbacks: handling an exception, consuming received bytes,
 * swapping a stream for a transformed one, and reacting to cancellation.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal delegate ValueTask ExceptionHandlerAsync(Exception exception, CancellationToken cancellationToken);

internal delegate ValueTask DataHandlerAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken);

internal delegate ValueTask<Stream> StreamTransformAsync(Stream stream, CancellationToken cancellationToken);

internal delegate ValueTask CancellationHandlerAsync(CancellationToken cancellationToken);
