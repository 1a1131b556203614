using System;
using System.Threading.Tasks;

using Codabix;
using Codabix.BeckhoffDevicePlugin;

using TwinCAT.Ads;
using TwinCAT.TypeSystem;

sealed partial class AdsChannelWorker
{
	/// <summary>
	/// Loads the PLC's symbols in the worker thread and creates a node for each of them under the channel node.
	/// </summary>
	public Task Browse()
	{
		var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		var workerItem = new CallbackHolder
		{
			Notify = exception =>
			{
				if (exception is null)
				{
					completion.SetResult();
				}
				else
				{
					completion.SetException(exception);
				}
			},
		};

		if (!QueueCustomWorkerItem(workerItem))
		{
			throw new InvalidOperationException("The channel is not running.");
		}

		return completion.Task;
	}

	/// <summary>
	/// A new client of the channel's ADS device (its AMS address and timeout) and the channel's DateTime interpretation.
	/// </summary>
	private (AdsClient, AmsAddress, ChannelDateTimeInterpretation) GetAdsClient()
	{
		var amsAddress = new AmsAddress(settings.AmsNetId, settings.AmsPort);
		return (new AdsClient { Timeout = settings.OperationTimeout }, amsAddress, settings.DateTimeInterpretation);
	}

	/// <summary>
	/// A DateTime read from the PLC as Codabix keeps it (UTC): the PLC's value is UTC or local time as the channel says.
	/// </summary>
	private static DateTime ToCodabixDateTime(DateTime value, ChannelDateTimeInterpretation interpretation)
	{
		return interpretation == ChannelDateTimeInterpretation.Local
			? DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime()
			: DateTime.SpecifyKind(value, DateTimeKind.Utc);
	}

	/// <summary>
	/// A DateTime of Codabix as the PLC keeps it (UTC or local time as the channel says).
	/// </summary>
	private static DateTime ToPlcDateTime(DateTime value, ChannelDateTimeInterpretation interpretation)
	{
		var utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
		return interpretation == ChannelDateTimeInterpretation.Local
			? DateTime.SpecifyKind(utc.ToLocalTime(), DateTimeKind.Unspecified)
			: DateTime.SpecifyKind(utc, DateTimeKind.Unspecified);
	}

	/// <summary>
	/// Creates the nodes of the symbols under <paramref name="parentNode"/> (those that do not exist yet): a folder for a
	/// symbol with sub symbols, else a value node whose path is the symbol's name.
	/// </summary>
	private static void BrowseTwinCATDeviceSymbol(ICodabixNode parentNode, ISymbolCollection<ISymbol> symbols, ICodabixNodeLock nodeLock)
	{
		foreach (ISymbol symbol in symbols)
		{
			ICodabixNode? node = null;
			foreach (ICodabixNode child in parentNode.Children)
			{
				if (child.Name == symbol.InstanceName)
				{
					node = child;
					break;
				}
			}

			if (node == null)
			{
				var structure = new CodabixNodeStructure
				{
					ParentIdentifier = parentNode.Identifier,
					Name = symbol.InstanceName,
				};

				CodabixType? valueType = symbol.ManagedType == null ? null : CodabixType.GetType(symbol.ManagedType);
				if (symbol.SubSymbols.Count > 0 || valueType == null)
				{
					structure.Type = CodabixNodeType.Folder;
				}
				else
				{
					structure.Type = CodabixNodeType.Value;
					structure.ValueType = valueType;
					structure.Path = symbol.InstancePath;
					structure.PathType = CodabixType.GetType(CodabixTypeCode.String);
				}

				node = nodeLock.CreateNode(structure);
			}

			if (symbol.SubSymbols.Count > 0)
			{
				BrowseTwinCATDeviceSymbol(node, symbol.SubSymbols, nodeLock);
			}
		}
	}
}
