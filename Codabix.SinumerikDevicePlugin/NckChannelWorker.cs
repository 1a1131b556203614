using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Codabix;
using Codabix.Configuration;
using Codabix.Plugin;
using Lorvirix;
using Sinumerik.Advanced;

/// <summary>The connection of a channel to its NCK.</summary>
internal sealed class NckDeviceConnection : IDisposable
{
	private readonly NckDevice device;

	public NckDeviceConnection(SinumerikChannelSettings settings)
	{
		device = new NckDevice(settings.Address, settings.NckMpiAddress);
	}

	public void Connect() => device.Connect();

	/// <summary>Reads a variable, converted to the given type (null: the NCK's own type).</summary>
	public object Read(NckIdentity identity, Type? type = null)
	{
		var value = device.ReadVariable(identity);
		return type is null ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	public void Write(NckIdentity identity, object value) => device.WriteVariable(identity, value);

	public void Dispose() => device.Dispose();
}

sealed class NckChannelWorker : CodabixBasicChannelWorker<ChannelConfiguration, NckVariable, NckDeviceConnection>
{
	private readonly SinumerikChannelSettings settings;
	private readonly long? licenseExceededCount;

	public NckChannelWorker(SinumerikChannel channel, long? licenseExceededCount = null)
		: base("Sinumerik NCK Channel Worker", channel)
	{
		settings = channel.SinumerikSettings;
		this.licenseExceededCount = licenseExceededCount;
	}

	protected override int ConnectionCheckInterval => 10000;

	/// <summary>Runs an action on the worker's connection in the worker thread (the ReadCommand and TransferCommand).</summary>
	public Task<T> RunAsync<T>(Func<NckDeviceConnection, T> action)
	{
		var item = new WorkItem<T>(action);
		if (!QueueCustomWorkerItem(item))
		{
			item.Completion.SetException(new InvalidOperationException("The channel is stopping."));
		}

		return item.Completion.Task;
	}

	protected override void HandleCustomWorkerItem(ConnectionState state, object item)
	{
		((IWorkItem)item).Run(state.ConnectionErrorState, state.Connection);
	}

	protected override void CloseConnectionCore(ConnectionState state)
	{
		state.Connection?.Dispose();
	}

	protected override void CheckConnectionAndUpdateStatus(ConnectionState state, bool force)
	{
		if (state.ConnectionErrorState != null)
		{
			CloseConnection(state);
		}

		if (licenseExceededCount.HasValue)
		{
			var message = $"Free-use license exceeded, device is limited by one. (count = {licenseExceededCount.Value})";
			state.ConnectionErrorState = new Exception(message);
			UpdateChannelStatus(-1, message);
			return;
		}

		if (state.Connection != null)
		{
			return;
		}

		try
		{
			CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();
			state.Connection = new NckDeviceConnection(settings);
			state.Connection.Connect();
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			state.ConnectionErrorState = ex;
			UpdateChannelStatus(-1, ex.Message);
			return;
		}

		UpdateChannelStatus(1, "Connected to NCK " + settings.Address + ".");
	}

	protected override IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState state, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixType type, CodabixNodeValue? value)> items, object? tag)
	{
		var values = new List<CodabixWriteNodeValueTuple>();
		foreach (var (node, path, _, type, oldValue) in items)
		{
			CodabixNodeValue value;
			try
			{
				var (identity, variableType) = NckVariable.Parse(path as string, type);
				value = new CodabixNodeValue(state.Connection.Read(identity, type.UnderlyingType));
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				value = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
			}

			if (oldValue == null || !SubscriptionNodeValueEquals(value, oldValue))
			{
				values.Add(new CodabixWriteNodeValueTuple(node, value));
			}
		}

		return values;
	}

	protected override IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(ConnectionState state, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixNodeValue value, object? tag)> items, object? tag)
	{
		var statuses = new CodabixNodeValueStatus?[items.Count];
		for (var i = 0; i < items.Count; i++)
		{
			var (node, path, _, value, _) = items[i];
			try
			{
				var (identity, _) = NckVariable.Parse(path as string, node.ValueType);
				state.Connection.Write(identity, value.Value ?? throw new ArgumentException("There is no value to write."));
				statuses[i] = new CodabixNodeValueStatus();
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				statuses[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
			}
		}

		return statuses;
	}

	private interface IWorkItem
	{
		void Run(Exception? connectionError, NckDeviceConnection connection);
	}

	private sealed class WorkItem<T> : IWorkItem
	{
		private readonly Func<NckDeviceConnection, T> action;

		public WorkItem(Func<NckDeviceConnection, T> action)
		{
			this.action = action;
		}

		public TaskCompletionSource<T> Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

		public void Run(Exception? connectionError, NckDeviceConnection connection)
		{
			try
			{
				if (connectionError != null || connection == null)
				{
					throw connectionError ?? new InvalidOperationException("Not connected.");
				}

				Completion.SetResult(action(connection));
			}
			catch (Exception ex)
			{
				Completion.SetException(ex);
			}
		}
	}
}
