using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.Rfc1006DevicePlugin;

#nullable enable
// Start and stop of the channel: its Transmit and Receive nodes, the client or server connection, the writer that sends
// what is written to the Transmit node.
internal sealed partial class ModuleChannelNodes
{
	private const string TransmitNodeName = "Transmit", ReceiveNodeName = "Receive";

	private ChannelSession? session;

	/// <summary>Starts the channel.</summary>
	public void Start()
	{
		var settings = (DeviceSettings)this.channel.Settings;
		using (var nodeLock = this.nodeService.EnterLock(CodabixNodeLockMode.Write))
		{
			// the settings as their nodes hold them now (as the user wrote them)
			settings.Load();
			var parent = this.channel.Binding.Service.GetNode((ICodabixEntity?)this.channel.Nodes ?? this.channel, CodabixNodeRetrievalOptions.CreateIfMissing);
			this.transmitNode = this.GetOrCreateNode(nodeLock, parent, TransmitNodeName);
			this.receiveNode = this.GetOrCreateNode(nodeLock, parent, ReceiveNodeName);
		}

		if (this.nodeId.HasValue)
		{
			_ = this.UpdateStatusAsync(-1, $"Channel count exceeded (license allows only {this.nodeId.Value} channels).");
			return;
		}

		this.session = new ChannelSession { Owner = this, Mode = settings.Mode, Node = this.receiveNode };
		var localTsap = ParseTsap(settings.LocalTSAP);
		var remoteTsap = ParseTsap(settings.RemoteTSAP);
		var address = settings.Address;
		this.messageWriter = settings.Mode == Rfc1006DeviceChannelMode.Server
			? new TcpServer(5000, localTsap, remoteTsap) { EndPoint = new IPEndPoint(string.IsNullOrEmpty(address) ? IPAddress.Any : IPAddress.Parse(address), settings.Port) }
			: TcpConnector.Create(IPAddress.TryParse(address, out var ip) ? new IPEndPoint(ip, settings.Port) : new DnsEndPoint(address, settings.Port), localTsap, remoteTsap);

		var session = this.session;
		this.messageWriter.Start(_ => session.OnConnectedAsync(), (data, _) => session.OnDataReceivedAsync(data), (exception, _) => session.OnClosedAsync(exception));
		this.nodeWriter = new DelegateNodeWriter(this.Transmit);
		using (this.nodeService.EnterLock(CodabixNodeLockMode.Write))
			this.transmitNode.RegisterWriter(this.nodeWriter, 100);
	}

	/// <summary>Stops the channel.</summary>
	public void Stop()
	{
		if (this.nodeWriter != null)
		{
			using (this.nodeService.EnterLock(CodabixNodeLockMode.Write))
				this.transmitNode?.UnregisterWriter(this.nodeWriter, 100);
		}

		this.messageWriter?.StopAsync().AsTask().GetAwaiter().GetResult();
		this.messageWriter?.Dispose();
		this.messageWriter = null;
	}

	/// <summary>A TSAP: hex bytes ("01.02", "0102", "01 02"), else the text's bytes; empty: none.</summary>
	private static ReadOnlyMemory<byte>? ParseTsap(string? tsap)
	{
		if (string.IsNullOrEmpty(tsap))
			return null;

		var hex = Regex.Replace(tsap, "[.: -]", string.Empty);
		if (hex.Length % 2 == 0 && Regex.IsMatch(hex, "^[0-9A-Fa-f]+$"))
			return Convert.FromHexString(hex);

		return textEncoding.GetBytes(tsap);
	}

	private ICodabixNode GetOrCreateNode(ICodabixNodeLock nodeLock, ICodabixNode parent, string name)
	{
		var node = parent.Children.FirstOrDefault(child => child.Name == name);
		if (node != null)
			return node;

		var structure = new CodabixNodeStructure { Name = name, Type = CodabixNodeType.Value, ParentIdentifier = parent.Identifier, ValueType = CodabixType.GetType(CodabixTypeCode.String) };
		this.nodeService.PrepareNode(structure, CodabixPrepareNodeOptions.None);
		return nodeLock.CreateNode(structure);
	}

	/// <summary>Sends each written value as one message (text as UTF-8, bytes as they are); the statuses follow when all are sent.</summary>
	private void Transmit(IReadOnlyList<CodabixWriteNodeValueTuple> values, Action<IReadOnlyList<CodabixNodeValueStatus?>> completed)
	{
		var state = new WriteState { lockTarget = new object(), statuses = new CodabixNodeValueStatus?[values.Count], expectedCount = values.Count, owner = this, completionCallback = completed };
		if (values.Count == 0)
		{
			completed(state.statuses);
			return;
		}

		for (var i = 0; i < values.Count; i++)
		{
			var payload = values[i].Value.Value switch
			{
				byte[] bytes => bytes,
				null => Array.Empty<byte>(),
				var value => utf8Encoding.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty),
			};

			var slot = new SlotWriter { slot = i, state = state };
			var writer = this.messageWriter;
			if (writer == null)
				_ = slot.OnCompletedAsync(new InvalidOperationException(StringTable.Get(1046594563)));
			else
				writer.Send(payload, slot.OnCompletedAsync);
		}
	}

	private sealed partial class DelegateNodeWriter
	{
		private Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> GetWriteHandler() => this.writeHandler;

		internal sealed partial class WriteCompletion
		{
			public void OnCompleted(IReadOnlyList<CodabixNodeValueStatus?> statuses) => this.Completion.TrySetResult(statuses);
		}
	}

	private sealed partial class ChannelSession
	{
		/// <summary>Writes a received message (as text) or, without one, only the status to the Receive node.</summary>
		public void WriteNodeValue(ICodabixNodeLock nodeLock, ReadOnlyMemory<byte>? payload, CodabixNodeValueStatus status)
		{
			if (this.Node == null)
				return;

			var value = payload.HasValue ? textEncoding.GetString(payload.Value.Span) : null;
			nodeLock.WriteNodeValues(new CodabixWriteNodeValueTuple(this.Node, new CodabixNodeValue(value, status)));
		}
	}

	private sealed partial class WriteState
	{
		public void InvokeCompletion() => this.completionCallback(this.statuses);
	}
}
#nullable restore
