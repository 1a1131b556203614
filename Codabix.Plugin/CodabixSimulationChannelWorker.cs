/*
 * Simulates a device channel without any real connection. Writes store each node's value in a
 * weakly keyed table, and reads return that stored value or, for a node never written, its type's
 * default. A read only reports values that differ from what the caller already holds. The
 * connection check reports either a license error or a fixed simulation status, and closing has
 * nothing to release.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using Codabix.Collections.Specialized;
using Codabix.EntityModel;
using Lorvirix;

namespace Codabix.Plugin
{
    /// <summary>
    /// Represents a simulation channel worker that provides methods that can be overridden in order to define a basic device communication protocol simulation.
    /// </summary>
    /// <typeparam name="TVariableCollection">Represents the variable collection type of the current module.</typeparam>
    /// <typeparam name="TVariable">Represents the variable type of the current module.</typeparam>
    /// <typeparam name="TConnection">Represents the connection type of the current protocol.</typeparam>
    public class CodabixSimulationChannelWorker<TVariableCollection, TVariable, TConnection> : CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection>
    where TVariableCollection : CodabixBasicModuleVariableCollection<TVariable> where TVariable : CodabixBasicModuleVariable<TVariable>
    {
        /// <summary>
        /// When non-null, the connection check reports a channel-count error that quotes this
        /// number instead of the simulation status.
        /// </summary>
        private readonly long? licenseChannelCountExceededNumber;
        /// <summary>
        /// Holds the last value written to each node; weak keys mean an entry lasts only as long as
        /// its node does.
        /// </summary>
        private readonly ConditionalWeakTable<ICodabixNode, CodabixNodeValue> simulatedValues;

        public CodabixSimulationChannelWorker(ICodabixBasicChannel<TVariableCollection, TVariable> channel, long? licenseChannelCountExceededNumber)
            : base(CodabixEntityStatus.Arguments.ChannelStatusSimulation, channel)
        {
            this.licenseChannelCountExceededNumber = licenseChannelCountExceededNumber;
            this.simulatedValues = new ConditionalWeakTable<ICodabixNode, CodabixNodeValue>();
        }
        protected override void CheckConnectionAndUpdateStatus(ConnectionState state, bool force)
        {
            if (licenseChannelCountExceededNumber != null)
            {
                var errorMsg = $"Channel count exceeded (license allows only {licenseChannelCountExceededNumber.Value} channels).";
                // Setting the error state together with the -1 status marks the connection as
                // failed.
                state.ConnectionErrorState = new Exception(errorMsg);
                UpdateChannelStatus(-1, errorMsg);
            }
            else
            {
                UpdateChannelStatus(1, "The simulation mode currently ignores any interaction with channel values.");
            }
        }
        protected override void CloseConnectionCore(ConnectionState state)
        {
        }
        protected override IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixType type, CodabixNodeValue? value)> nodesToRead, object? readWriteNodeActionTag)
        {
            // Pauses about one millisecond per batch, however many nodes it contains.
            Thread.Sleep(1);
            var result = new List<CodabixWriteNodeValueTuple>();
            
            foreach (var (node, variable, target, type, value) in nodesToRead)
            {
                // A node that was never written gets its type's default value, which is not
                // stored, so it is rebuilt on each read.
                if(!this.simulatedValues.TryGetValue(node, out var o))
                {
                    try
                    {
                        o = new CodabixNodeValue(type.DefaultValueRaw);
                    }
                    catch (Exception ex) when (ex.CanCatch())
                    {
                        // If building the default value throws a catchable exception, the node is
                        // reported with a Bad status carrying the exception message.
                        o = new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message));
                    }
                }

                // Unchanged values are left out: a node written as 5 while the caller already
                // holds 5 adds no entry, but a caller holding no value always gets one.
                if (value is null || !SubscriptionNodeValueEquals(o, value))
                {
                    result.Add(new CodabixWriteNodeValueTuple(node, o));
                }
            }

            return result;
        }
        protected override IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixNodeValue value, object? tag)> writeValueEntries, object? readWriteNodeActionTag)
        {
            Thread.Sleep(1);
            foreach (var (node, variable, target, value, tag) in writeValueEntries)
            {
                // Replaces any earlier value, so the next read returns this one.
                this.simulatedValues.AddOrUpdate(node, value);
            }
            CodabixNodeValueStatus s = default;
            // Each entry gets the same default status, one per entry in input order.
            return writeValueEntries.SelectList(_ => (CodabixNodeValueStatus?)s);
        }
    }
}
