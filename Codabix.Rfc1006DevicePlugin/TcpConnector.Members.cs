using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

internal sealed partial class TcpConnector
{
	/// <summary>A client that connects to the end point, with the local (calling) and remote (called) TSAP.</summary>
	public static TcpConnector Create(EndPoint endPoint, ReadOnlyMemory<byte>? localTsap, ReadOnlyMemory<byte>? remoteTsap) => new(endPoint, localTsap, remoteTsap);

	private ConnectionSettings? GetSettings() => settings;

	private StreamTransformAsync? GetStreamTransform() => streamTransform;

	/// <summary>Closes the previous connection's socket (its stream leaves it open).</summary>
	private void CloseClient()
	{
		tcpClient?.Dispose();
		tcpClient = null;
	}

	protected override ValueTask OnStoppedAsync()
	{
		CloseClient();
		return default;
	}
}

internal sealed partial class TcpServer
{
	private TcpListener? listener;

	/// <summary>The end point the server listens on.</summary>
	public IPEndPoint EndPoint { get; init; } = new(IPAddress.Any, 102);

	private StreamTransformAsync GetStreamTransform() => streamTransform;

	/// <summary>Accepts partners until one completes the handshake with matching TSAPs; that one is the connection.</summary>
	protected override async ValueTask<FramedStream?> ConnectAsync(CancellationToken cancellation)
	{
		acceptedClient?.Dispose();
		acceptedClient = null;
		if (listener == null)
		{
			listener = new TcpListener(EndPoint);
			listener.Start();
		}

		using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
		var state = new SharedState { Owner = this, SyncRoot = new object(), Cancellation = stop };
		while (true)
		{
			TcpClient client;
			try
			{
				client = await listener.AcceptTcpClientAsync(stop.Token).ConfigureAwait(false);
			}
			catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
			{
				break;
			}

			lock (state.SyncRoot)
				state.ActiveCount++;

			_ = ProcessAccepted(client, state);
		}

		lock (state.SyncRoot)
		{
			acceptedClient = state.ActiveClient;
			isLinked = true;
			return state.ActiveTransport;
		}
	}

	protected override ValueTask OnStoppedAsync()
	{
		listener?.Stop();
		listener = null;
		acceptedClient?.Dispose();
		acceptedClient = null;
		return default;
	}
}
