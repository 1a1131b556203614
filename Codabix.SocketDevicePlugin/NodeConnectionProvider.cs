/*
 * Keeps a socket connection to a device open and writes what it receives into one Codabix node.
 * RunCoreAsync loops until cancelled. Each pass creates a fresh Pipe and runs two tasks together:
 * writePipeAsync fills the pipe from the socket, and readPipeAsync drains it and splits the bytes
 * at the configured line ending. Each message becomes a write request through sendPipeAsync and
 * writeNodeValueAsync. After both tasks finish, the outcome is reported to the channel, and the
 * next attempt starts one second later.
 */
using System;
using System.Buffers;
using System.IO.Pipelines;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.ComponentModel.Dataflow;
using Codabix.ComponentModel.Dataflow.Specialized;
using Codabix.Threading;
using Lorvirix;

internal sealed partial class NodeConnectionProvider : CodabixDataProvider<CodabixNodeRequest>.Async
{

	/// <summary>
	/// Assigned at the start of RunCoreAsync. Every other method reads settings, logger, lifetime
	/// and the target node through it, so they only work after that assignment.
	/// </summary>
	private LicensedDeviceChannel.ChannelDataContext channelContext;


	/// <inheritdoc/>
	protected override async Task RunCoreAsync(CodabixDataContext nodeDataContext, CancellationToken cancellationToken)
	{
		// Any other context type stops the provider at once with an ArgumentException.
		if ((this.channelContext = nodeDataContext as LicensedDeviceChannel.ChannelDataContext) == null) throw new ArgumentException("NotFound", "SocketDevice");

		while (!cancellationToken.IsCancellationRequested)
		{
			var pipe = new Pipe();
			bool isConnected = false;
			Exception remoteException = null;

			// The writer's result is captured into the locals. Awaiting both tasks means a pass
			// ends only after the socket side has completed the pipe and the reader has finished.
			var tasks = new Task[] {
				Codabix.Threading.CodabixTaskFactory.WrapTaskExecution(async ()=>(isConnected, remoteException) = await writePipeAsync(pipe,cancellationToken),true),
				Codabix.Threading.CodabixTaskFactory.WrapTaskExecution(()=>readPipeAsync(pipe,cancellationToken),true),
			};
			await Task.WhenAll(tasks);

			// isConnected becomes true once the socket is opened and authenticated, even if
			// reading fails later. Otherwise remoteException holds the cause.
			if (isConnected)
				await channelContext.NodeDataReceived(ResourceMessages.RequestPullAnswerMessage());
			else
				await channelContext.ReportConnectionErrorAsync(remoteException.Message);

			//waits 1 sec before next connection attempt. returns early on cancel
			if (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					await Task.Delay(1000, cancellationToken);
				}
				catch (OperationCanceledException)
				{ }
			}
		}
	}

	/// <summary>
	/// Writes a value to the node.
	/// </summary>
	private async Task writeNodeValueAsync(CodabixNodeValue value)
	{
		CodabixNodeRequest.WriteValues writeValuesReq = CodabixNodeRequest.WriteValues.Create(
			new CodabixWriteNodeValueTuple[] { new CodabixWriteNodeValueTuple(channelContext.GetReceiveResolver().Node, value) }
		);

		await OfferAsync(writeValuesReq);
	}

	/// <summary>
	/// Writes a status without a value to the node.
	/// </summary>
	private async Task reportStatusAsync(CodabixNodeValueStatusCode statusCode, string message)
	{
		var status = new CodabixNodeValueStatus(statusCode, message);
		// The value is null and only the status is written, so the node reflects the connection
		// state.
		await writeNodeValueAsync(new CodabixNodeValue(null, status));
	}

	/// <summary>
	/// Writes the received data to the node.
	/// </summary>
	private async Task sendPipeAsync(ReadOnlySequence<byte> payload)
	{
		var status = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null);
		await writeNodeValueAsync(new CodabixNodeValue(decodePayload(payload), status));
	}

	/// <summary>
	/// Reads rx from the socket into the pipe.
	/// </summary>
	private async Task<(bool isDone, Exception ex)> writePipeAsync(Pipe pipe, CancellationToken cancellationToken)
	{
		var writer = pipe.Writer;
		var isDone = false;
		Exception remoteException = null;

		try
		{
			using var connection = await SocketConnection.OpenAsync(channelContext.GetSettings(), cancellationToken);

			if (channelContext.GetSettings().RequiresAuthentication())
				await connection.AuthenticateAsync(cancellationToken);

			// This is set before streaming starts, so a later read failure still counts as
			// connected.
			isDone = true;

			channelContext.GetLifetime().Reset(connection);
			await channelContext.Logger.LogInformationAsync($"Connected to {connection.RemoteEndPoint}");

			await reportStatusAsync(CodabixNodeValueStatusCode.Good, null);

			// Bytes are read into a pooled 2048-byte array and then copied into pipe memory of at
			// least that size.
			var rented = ArrayPool<byte>.Shared.Rent(2048);

			try
			{
				do
				{
					cancellationToken.ThrowIfCancellationRequested();

					var memory = writer.GetMemory(rented.Length);

					var length = await connection.ReadOnceAsync(rented, cancellationToken);

					// A read of zero bytes means the remote side closed the stream.
					if (length == 0)
						break;

					rented.AsSpan().Slice(0, length).CopyTo(memory.Span);

					writer.Advance(length);

					FlushResult result = await writer.FlushAsync(cancellationToken);

					// IsCompleted means the reader has completed the pipe, so no more data is
					// wanted.
					if (result.IsCompleted)
						break;
				}
				while (true);
			}
			finally
			{
				ArrayPool<byte>.Shared.Return(rented);
			}
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			if (ex is OperationCanceledException)
				ex = new TimeoutException();

			remoteException = ex;
		}

		// Completing the writer lets readPipeAsync see IsCompleted and stop.
		writer.Complete();

		return (isDone, remoteException);
	}

	/// <summary>
	/// Read rx from the pipe.
	/// </summary>
	private async Task readPipeAsync(Pipe pipe, CancellationToken cancellationToken)
	{
		var reader = pipe.Reader;
		string lineEnding = channelContext.GetReceiveResolver().GetLineEnding();

		while (!cancellationToken.IsCancellationRequested)
		{
			// No token is passed, so this wait ends only when the writer flushes data or completes
			// the pipe.
			var readResult = await reader.ReadAsync(default(CancellationToken));
			var buffer = readResult.Buffer;

			// With an empty line ending, everything buffered is sent as one value and consumed.
			if (lineEnding.Length == 0)
			{
				await sendPipeAsync(buffer);
				buffer = buffer.Slice(buffer.End);
			}
			else
			{
				SequencePosition? position;
				do
				{
					SequencePosition? previous = null;
					var unread = buffer;
					SequencePosition start;
					do
					{
						if (previous is not null)
						{
							start = buffer.GetPosition(1, previous.Value);
							unread = buffer.Slice(start);
						}

						// When the first terminator byte matches, the following bytes are checked
						// one at a time. On a mismatch, the search restarts just after that byte.
						position = unread.PositionOf((byte)lineEnding[0]);

						if (position == null) break;

						var next = 1L;

						for (var i = 1; i < lineEnding.Length; i++)
						{
							next = i;

							var rem = unread.GetPosition(next, position.Value);
							var seq = unread.Slice(rem);

							if (seq.Length > 1)
								seq = seq.Slice(0, 1);

							// An empty seq, where the terminator is cut off at the buffer end,
							// counts as a mismatch, so that partial line waits for more data.
							if (seq.PositionOf((byte)lineEnding[i]) == null)
							{
								previous = position;
								position = null;
								break;
							}
						}
					}
					while (position == null);

					if (position != null)
					{
						// For example, with "\r\n" and "ab\r\ncd", '\r' is at offset 2 and '\n' at
						// offset 3. So "ab" is sent and the buffer becomes "cd".
						var databyte = buffer.Slice(0, position.Value);

						await sendPipeAsync(databyte);

						buffer = buffer.Slice(buffer.GetPosition(lineEnding.Length, position.Value));
					}
				}
				while (position != null);
			}

			// Everything before buffer.Start is consumed and the rest is marked examined, so the
			// next ReadAsync waits for new bytes.
			reader.AdvanceTo(buffer.Start, buffer.End);

			if (readResult.IsCompleted)
				break;

			readResult = default;
			buffer = default;
		}

		reader.Complete();

		// When reading stops through a disconnect or cancellation, the node is left with a Bad
		// status.
		await reportStatusAsync(CodabixNodeValueStatusCode.Bad, "Connection error.");
	}

}
