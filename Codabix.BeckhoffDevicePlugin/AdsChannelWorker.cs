/*
 * Runs the ADS connection for one channel: it opens and checks the TwinCAT client, reads and
 * writes PLC symbols by their address strings, and loads the device's symbol tree for browsing.
 * The connection state pairs the client with the channel's date-time interpretation. The
 * connection check sets it, and the read, write and browse steps take it back out. Failures are
 * kept in ConnectionErrorState or turned into Bad statuses for single items, so one bad symbol
 * does not stop the rest of a batch. A browse request arrives as a custom worker item and reports
 * its outcome through that item's callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Codabix;
using Codabix.BeckhoffDevicePlugin;
using Codabix.Configuration;
using Codabix.EntityModel;
using Codabix.EntityModel.Audit;
using Codabix.EntityModel.Data;
using Codabix.EntityModel.Memory;
using Codabix.EntityModel.Transactions;
using Codabix.Logging;
using Codabix.Plugin;
using Codabix.Plugin.NodeActions;

using TwinCAT;
using TwinCAT.Ads;
using TwinCAT.Ads.TypeSystem;
using TwinCAT.TypeSystem;

using Lorvirix;

sealed partial class AdsChannelWorker :
	CodabixBasicChannelWorker<CodabixBasicModuleVariableCollection<DeviceModuleVariable>, DeviceModuleVariable, (global::TwinCAT.Ads.AdsClient, ChannelDateTimeInterpretation)>
{
	private readonly AdsChannelSettings settings;
	private readonly long? pluginLicenseFreeUseLicenseDeviceCount;

	public AdsChannelWorker(AdsChannel adsChannel, long? pluginLicenseFreeUseLicenseDeviceCount = default)
		: base("TwinCATDeviceProviderDeviceChannelWorker", adsChannel)
	{
		// The settings are loaded once, when the worker is built.
		this.settings = (AdsChannelSettings)adsChannel.Settings;
		this.settings.Load();
		// Null means a license volume was granted; a value blocks every connection attempt in
		// CheckConnectionAndUpdateStatus.
		this.pluginLicenseFreeUseLicenseDeviceCount = pluginLicenseFreeUseLicenseDeviceCount;
	}

	protected override int ConnectionCheckInterval => 10000;

	protected override bool CanMergeWriteJobs => true;

	protected override void CloseConnectionCore(ConnectionState connectionState)
	{
		connectionState.Connection.Item1?.Dispose();
	}

	protected override void CheckConnectionAndUpdateStatus(ConnectionState connectionState, bool checkDevice)
	{
		if (connectionState.ConnectionErrorState != null)
		{
			// A connection left in an error state by the previous check is closed before anything
			// else is tried.
			CloseConnection(connectionState);
		}

		// This is checked before any connect attempt, so an unlicensed channel never opens an ADS
		// connection and reports the free-use message on every check.
		if (pluginLicenseFreeUseLicenseDeviceCount.HasValue)
		{
			string message = $"Free-use license exceeded, device is limited by one. (count = {pluginLicenseFreeUseLicenseDeviceCount.Value})";

			connectionState.ConnectionErrorState = new Exception(message);
			UpdateChannelStatus(-1, message);

			return;
		}

		try
		{
			if (connectionState.Connection.Item1 == null)
			{
				// With no client yet this is a fresh connect, and a fresh connection is always
				// probed with ReadState, even when the caller did not ask for a device check.
				checkDevice = true;
				CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();

				(AdsClient adsClient, AmsAddress amsAddress, ChannelDateTimeInterpretation dateTimeInterpretation) = GetAdsClient();
				// The client is stored before Connect, so CloseConnectionCore can still dispose it
				// if Connect throws.
				connectionState.Connection = (adsClient, dateTimeInterpretation);

				adsClient.Connect(amsAddress);
			}

			if (checkDevice)
			{
				connectionState.Connection.Item1.ReadStateAsync(CancellationToken.None).GetAwaiter().GetResult().ThrowOnError();
			}
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			connectionState.ConnectionErrorState = ex;
			UpdateChannelStatus(-1, ex.Message);

			return;
		}

		UpdateChannelStatus(1, "Device is connected.");
	}

	protected override IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixType type, CodabixNodeValue? value)> itemsToRead, object? state)
	{
		(AdsClient adsClient, ChannelDateTimeInterpretation channelDateTimeInterpretation) = connectionState.Connection;

		// Only changed values are returned, so a poll that finds nothing new yields an empty list.
		List<CodabixWriteNodeValueTuple> writeNodeValuesToSet = new List<CodabixWriteNodeValueTuple>();

		foreach ((ICodabixNode node, object? itemHandle, object? boundObject, CodabixType? typeHint, CodabixNodeValue? oldValue) in itemsToRead)
		{
			CodabixNodeValue nodeValue;

			try
			{
				// Each item needs its symbol path string as handle and a type hint; if either is
				// missing, only that item turns Bad.
				string address = (itemHandle as string) ?? throw new ArgumentException("There is a wrong item handle registered");
				Type type = (typeHint ?? throw new ArgumentException("There is no type hint registered to obtain its underlying type")).UnderlyingType;

				if (type.IsAssignableTo(typeof(CodabixBlob)))
				{
					type = typeof(byte[]);
				}

				object? value = adsClient.ReadValue(address, type);

				// PLC times are converted under the channel's interpretation; arrays are converted
				// element by element, in place.
				if (value is DateTime dt)
				{
					value = ToCodabixDateTime(dt, channelDateTimeInterpretation);
				}
				else if (value is DateTime[] dts)
				{
					for (int i = 0; i < dts.Length; i++)
					{
						dts[i] = ToCodabixDateTime(dts[i], channelDateTimeInterpretation);
					}
				}

				nodeValue = new CodabixNodeValue(value);
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				// A failed read becomes a Bad value carrying the exception message, and it is
				// compared against the old value like any other.
				nodeValue = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
			}

			// A node with no previous value is always written, which seeds the first poll.
			if (oldValue == null || !SubscriptionNodeValueEquals(nodeValue, oldValue))
			{
				writeNodeValuesToSet.Add(new CodabixWriteNodeValueTuple(node, nodeValue));
			}
		}

		return writeNodeValuesToSet;
	}

	protected override IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixNodeValue value, object? tag)> itemsToWrite, object? state)
	{
		(AdsClient adsClient, ChannelDateTimeInterpretation channelDateTimeInterpretation) = connectionState.Connection;

		CodabixNodeValueStatus?[] statuses = new CodabixNodeValueStatus?[itemsToWrite.Count];

		for (int index = 0; index < itemsToWrite.Count; index++)
		{
			(_, object? itemHandle, _, CodabixNodeValue nodeValueToSet, _) = itemsToWrite[index];

			try
			{
				string address = (itemHandle as string) ?? throw new ArgumentException("There is a wrong item handle registered");
				// A null value cannot be written to a PLC symbol, so that item alone gets a Bad
				// status.
				object? value = nodeValueToSet.Value ?? throw new ArgumentException("There is no value registered to set");

				// Codabix array and blob wrappers are unwrapped to plain arrays before they are
				// passed to the ADS client.
				if (value is ICodabixArray codabixArray)
				{
					value = codabixArray.ToArray();
				}
				else if (value is CodabixBlob codabixBlob)
				{
					value = codabixBlob.ToArray();
				}

				if (value is DateTime dt)
				{
					value = ToPlcDateTime(dt, channelDateTimeInterpretation);
				}
				else if (value is DateTime[] dts)
				{
					for (int i = 0; i < dts.Length; i++)
					{
						dts[i] = ToPlcDateTime(dts[i], channelDateTimeInterpretation);
					}
				}

				adsClient.WriteValue(address, value);
				statuses[index] = new CodabixNodeValueStatus();
			}
			catch (Exception ex)
			{
				statuses[index] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
			}
		}

		return statuses;
	}

	protected override void HandleCustomWorkerItem(ConnectionState connectionState, object workerItem)
	{
		// The browse callback holder is the only custom item this worker handles; any other item
		// type fails this cast.
		CallbackHolder browseWorkerItem = (CallbackHolder)workerItem;
		Exception? exception = null;

		// When the connection is broken, browsing is skipped and the stored connection error is
		// passed to the callback instead.
		if (connectionState.ConnectionErrorState != null)
		{
			exception = connectionState.ConnectionErrorState;
		}
		else
		{
			try
			{
				ISymbolServer symbolServer = (ISymbolServer)SymbolLoaderFactory.Create(connectionState.Connection.Item1, SymbolLoaderSettings.Default);
				ResultSymbols resultSymbols = symbolServer.GetSymbolsAsync(CancellationToken.None).GetAwaiter().GetResult();

				if (resultSymbols.Succeeded)
				{
					// Nodes are created under one write lock and one transaction, so the generated
					// nodes are committed together.
					using (ICodabixNodeLock nodeLock = EntityService.LockWrite())
					using (ICodabixNodeLockTransaction nodeLockTransaction = nodeLock.BeginTransaction())
					{
						ICodabixNode channelNode = Channel.Variables.Binding.Node;

						BrowseTwinCATDeviceSymbol(channelNode, resultSymbols.Symbols, nodeLock);

						nodeLockTransaction.Commit();
					}
				}
				else
				{
					// ThrowOnError raises the ADS error if there is one; the throw after it covers
					// a failed result that has no error to raise.
					resultSymbols.ThrowOnError();
					throw new InvalidOperationException("The symbols could not be loaded.");
				}
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				exception = ex;
			}
		}

		browseWorkerItem.Notify?.Invoke(exception);
	}

	private sealed class CallbackHolder
	{
		public Action<Exception?>? Notify { get; set; }
	}
}
