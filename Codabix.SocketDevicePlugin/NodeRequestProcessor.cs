/*
 * Handles node requests for a device channel, acting only on write-values requests. Each value is
 * sent in turn as bytes over the channel's lifetime connection, and each send's outcome is
 * recorded as a per-value status. The responses are then delivered while a write node lock is
 * held. RunCoreAsync must run first, because it sets the channel context that the sends use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.ComponentModel.Dataflow;
using Codabix.ComponentModel.Dataflow.Specialized;
using Codabix.Threading;
using Lorvirix;

internal sealed partial class NodeRequestProcessor : CodabixDataProcessor<CodabixNodeRequest>.Async
{
	private readonly ICodabixNodeService nodeService;

	private LicensedDeviceChannel.ChannelDataContext channelContext;

	public NodeRequestProcessor(ICodabixNodeService nodeService)
	{
		this.nodeService = nodeService;
	}

	protected override Task ExecuteAsync(CodabixNodeRequest request)
	{
		return CodabixTaskFactory.WrapTaskExecution(new Func<Task>(async () =>
		{
			WriteValuesState state = new WriteValuesState();
			state.writeValues = request as CodabixNodeRequest.WriteValues;
			// Any other request type completes without a response.
			if (state.writeValues == null)
			{
				return;
			}

			IReadOnlyList<CodabixWriteNodeValueTuple> nodeValues = state.writeValues.NodeValues;
			state.statuses = new CodabixNodeValueStatus?[nodeValues.Count];
			for (int i = 0; i < nodeValues.Count; i++)
			{
				// Sends are awaited one after another, so the bytes go out in request order and
				// statuses[i] matches NodeValues[i].
				state.statuses[i] = await this.WriteValueAsync(nodeValues[i].Value, request.Token);
			}

			// Respond runs only while the write lock is held.
			using (ICodabixNodeLock nodeLock = await this.nodeService.EnterLockAsync(CodabixNodeLockMode.Write))
			{
				CodabixTaskFactory.WrapCallContextChange(new Action(state.Respond));
			}
		}), true);
	}

	protected override async Task RunCoreAsync(CodabixDataContext context, CancellationToken token)
	{
		// This is the only place channelContext is assigned, and WriteDataAsync depends on it.
		this.channelContext = context as LicensedDeviceChannel.ChannelDataContext;
		if (this.channelContext == null)
		{
			throw new ArgumentException("node context is null", nameof(context));
		}

		await this.RunBaseCoreAsync(context, token);
	}

	private async Task<CodabixNodeValueStatus?> WriteValueAsync(CodabixNodeValue nodeValue, CancellationToken token)
	{
		// Non-string values are never sent and get a Bad status.
		if (nodeValue.ValueType == CodabixTypes.String)
		{
			string text = nodeValue.As<string>(null);
			byte[] data;
			// A null string sends an empty payload instead of failing.
			if (text == null)
			{
				data = Array.Empty<byte>();
			}
			else
			{
				data = this.Encode(text);
			}

			return await this.WriteDataAsync(data, token);
		}

		return new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ".");
	}

	private async Task<CodabixNodeValueStatus?> WriteDataAsync(Memory<byte> data, CancellationToken token)
	{
		try
		{
			await this.channelContext.GetLifetime().SendAsync(data, token);
			return new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null);
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			// Only exceptions that pass CanCatch become a Bad status carrying the message; any
			// other exception propagates.
			return new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, "." + ex.Message);
		}
	}

	private sealed partial class WriteValuesState
	{
		public CodabixNodeRequest.WriteValues writeValues;

		/// <summary>
		/// Holds one entry per node value, in request order.
		/// </summary>
		public CodabixNodeValueStatus?[] statuses;
	}
}
