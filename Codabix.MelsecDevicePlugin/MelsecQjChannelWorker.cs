/*
 * Reads Melsec device values for Codabix nodes and returns only the node values that are new or
 * changed. ReadValuesFromDevice works in four steps. It parses each node's address text into a
 * block value and hands every parsed block to the connection in a single call. It then turns each
 * block's read outcome into a Good or Bad node value and compares the results with the nodes'
 * current values. Errors stay per item: a parse error marks only its own node Bad, and a failed
 * read marks every item that has no result yet. The channel settings are loaded once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Codabix;
using Codabix.Plugin;
using Lorvirix;

sealed partial class MelsecQjChannelWorker : CodabixBasicChannelWorker<DeviceRequest, MelsecVariable, BlockReader>
{
    #region Fields

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly MelsecChannelSettings? settings;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly long? id;

    #endregion

    #region Constructors

    /// <summary>
    /// If channel.Settings is not a MelsecChannelSettings, settings stays null and Load is skipped.
    /// </summary>
    public MelsecQjChannelWorker(MelsecDeviceChannel channel, long? id = null)
        : base("Melsec QJ Channel Worker", channel)
    {
        this.settings = channel.Settings as MelsecChannelSettings;
        this.settings?.Load();
        this.id = id;
    }

    #endregion

    #region Properties

    /// <inheritdoc/>
    protected override int ConnectionCheckInterval => 10000;

    protected override bool CanMergeWriteJobs => false;

    #endregion

    #region Methods

    /// <summary>
    /// Disposes the connection held in the state and ignores a null connection.
    /// </summary>
    protected override void CloseConnectionCore(ConnectionState state)
    {
        state.Connection?.Dispose();
    }

    protected override IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState state, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixType type, CodabixNodeValue? value)> items, object backgroundJobState)
    {
        var connection = state.Connection;

        //<Section id="PrepareReadValues" name="PrepareReadValues">
        var dataToRead = new (IBlockValue? BlockValue, CodabixNodeValue? Result)[items.Count];
        for (var i = 0; i < items.Count; i++)
        {
            // The second tuple element holds the address text, such as D200 or M100. The third
            // element is not used here.
            var (node, channelNodeSettings, variableNodeSettings, type, value) = items[i];

            try
            {
                // A null address text is replaced by an empty string. Any exception from parsing
                // or from creating the block marks only this item Bad.
                var (deviceAddress, count) = ParseAddress((string?)channelNodeSettings ?? string.Empty);

                // Only array types use the parsed element count. Scalar types pass null instead.
                if (type.IsArray)
                {
                    dataToRead[i].BlockValue = CreateBlockValue(deviceAddress, count, type);
                }
                else
                {
                    dataToRead[i].BlockValue = CreateBlockValue(deviceAddress, null, type);
                }
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                dataToRead[i].Result = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
            }
        }

        //<Section id="ReadValues" name="ReadValues">
        try
        {
            // Items that failed parsing have a null BlockValue and are filtered out. Their results
            // are already set, and read results come back through the block values themselves, so
            // the index mapping in dataToRead stays intact.
            connection.ReadValuesFromDevice(dataToRead.Select(a => a.BlockValue).Where(a => a is not null)!);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            for (var i = 0; i < dataToRead.Length; i++)
            {
                // The ??= keeps the more specific parse error for items that already failed and
                // marks every other item Bad with the read error.
                dataToRead[i].Result ??= new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
            }
        }

        //<Section id="EvaluateResults" name="EvaluateResults">
        for (var i = 0; i < dataToRead.Length; i++)
        {
            // Skips items that were already resolved by a parse or read error.
            if (dataToRead[i].Result != null || dataToRead[i].BlockValue is null)
            {
                continue;
            }

            ReadOutcome readOutcome = dataToRead[i].BlockValue!.GetOutcome();
            // An outcome without an exception means Good. Otherwise the status is Bad and carries
            // the exception's message.
            var valueStatus = new CodabixNodeValueStatus(readOutcome.GetException() == null ? CodabixNodeValueStatusCode.Good : CodabixNodeValueStatusCode.Bad, readOutcome.GetException()?.Message);
            try
            {
                // The value is fetched only when the status is good. GetValue may still throw, and
                // that exception is caught below and turned into a Bad value.
                dataToRead[i].Result = new CodabixNodeValue(!valueStatus.IsBad() ? dataToRead[i].BlockValue!.GetValue() : null, valueStatus);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                dataToRead[i].Result = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
            }
        }

        //<Section id="GenerateWriteOperations" name="GenerateWriteOperations">
        var valuesForWrite = new List<CodabixWriteNodeValueTuple>();
        for (var i = 0; i < items.Count; i++)
        {
            var (node, _, _, _, currentValue) = items[i];
            var value = dataToRead[i].Result;

            // A node with no current value is always written. Otherwise the node is written only
            // when the new value differs, so unchanged reads cause no write.
            if (currentValue is null || !SubscriptionNodeValueEquals(value!, currentValue))
            {
                valuesForWrite.Add(new CodabixWriteNodeValueTuple(node!, value!));
            }
        }
        // Holds only new or changed values, in the same order as items.
        return valuesForWrite;
    }

    #endregion
}
