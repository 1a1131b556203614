/*
 * Simulates a device channel without hardware by keeping values written to nodes in memory and
 * returning them on later reads. ReadValuesFromDevice looks up each requested node in a weak table
 * shared with WriteValuesToDevice. A node that has not been written yet gets its type's default
 * raw value, or a Bad status if creating that value throws. Connection checks open nothing and
 * only report status, or report a connection error when a license-exceeded count is supplied.
 */
using Beltanix.Collections.Specialized;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Beltanix.EntityModel;
using Beltanix.Collections.Generic;
using System.Threading;
using Lorvirix;


#pragma warning disable CA1822 

namespace Beltanix.Plugin
{
    public class BeltanixSimulationChannelWorker<TVariableCollection, TVariable, TConnection> : BeltanixBasicChannelWorker<TVariableCollection, TVariable, TConnection>
        where TVariableCollection : BeltanixBasicModuleVariableCollection<TVariable>
        where TVariable : BeltanixBasicModuleVariable<TVariable>
    {
        /// <summary>
        /// When non-null, this count appears in the error message and the simulated device is
        /// reported as not operational.
        /// </summary>
        private readonly long? licenseCountExceeded;

        /// <summary>
        /// Nodes are held weakly, so an entry disappears once its node is collected. Reads and
        /// writes use this same table.
        /// </summary>
        private readonly ConditionalWeakTable<IBeltanixNode, BeltanixNodeValue> nodeValues;


        public BeltanixSimulationChannelWorker(IBeltanixBasicChannel<TVariableCollection, TVariable> channel, long? licenseChannelCountExceededNumber)
            : base("Simulation", channel)
        {
            this.licenseCountExceeded = licenseChannelCountExceededNumber;
            this.nodeValues = new ConditionalWeakTable<IBeltanixNode, BeltanixNodeValue>();
        }


        /// <summary>
        /// The force flag is not used. Only the channel status is set, plus the connection error
        /// state when the license count is exceeded.
        /// </summary>
        protected override void CheckConnectionAndUpdateStatus(ConnectionState state, bool force)
        {
            if (licenseCountExceeded != null)
            {
                string description;
                description = $"License count exceed ({licenseCountExceeded.Value.ToString()}), device is not operational.";
                state.ConnectionErrorState = new Exception(description);
                UpdateChannelStatus(-1, description);
            }
            else UpdateChannelStatus(1, "Device is simulated.");

        }

        protected override void CloseConnectionCore(ConnectionState state)
        {
        }


        protected override IReadOnlyList<BeltanixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState connectionState,
            IReadOnlyList<(IBeltanixNode Node, object Left, object Right, BeltanixType Type, BeltanixNodeValue CurrentValue)> nodesToRead,
            object readWriteNodeActionTag)
        {
            // The one-millisecond pause happens once per call, not once per node.
            System.Threading.Thread.Sleep(1);

            var result0 = new List<BeltanixWriteNodeValueTuple>();
            foreach (var entry in nodesToRead)
            {
                var (node, _, _, type, value) = entry;

                BeltanixNodeValue value0;
                if (nodeValues.TryGetValue(key: node, out value0) == false)
                {
                    try
                    {
                        value0 = new BeltanixNodeValue(value: type.DefaultValueRaw);
                    }
                    catch (Exception ex) when (ex.CanCatch())
                    {

                        value0 =
                            new BeltanixNodeValue(
                                value: null, status: new BeltanixNodeValueStatus(statusCode: BeltanixNodeValueStatusCode.Bad, description: ex.Message));

                    }
                }


                // A value is reported only when the caller has no current value or the stored or
                // default value differs from it. For example, after 5 is written and the current
                // value is already 5, the node is left out of the result.
                if (value == null || SubscriptionNodeValueEquals(nodeValue1: value0, nodeValue2: value) == false)
                {
                    result0.Add(new BeltanixWriteNodeValueTuple(node, value0, readWriteNodeKey: null, readWriteNodeOptions: default, valueWriteNodeOptions: default));
                }
            }

            return result0;
        }

        protected override IReadOnlyList<BeltanixNodeValueStatus?> WriteValuesToDevice(ConnectionState connectionState,
            IReadOnlyList<(IBeltanixNode Node, object Left, object Right, BeltanixNodeValue CurrentValue, object Keys)> writeValueEntries,
            object readWriteNodeActionTag)
        {
            var status = default(BeltanixNodeValueStatus);


            System.Threading.Thread.Sleep(1);

            foreach (var entry in writeValueEntries)
            {
                var (node, _, _, currentValue, _) = entry;

                // AddOrUpdate replaces any earlier entry for the same node, so the last write in
                // the list wins.
                nodeValues.AddOrUpdate(key: node, value: currentValue);                    
            }

            status = default;

            // Returns one status per entry, in input order, and each status is the default one, so
            // no write is reported as failed.
            return writeValueEntries.SelectList(new Func<(IBeltanixNode Node, object Left, object Right, BeltanixNodeValue CurrentValue, object Keys), Nullable<BeltanixNodeValueStatus>>(Store0));

            Nullable<BeltanixNodeValueStatus> Store0((IBeltanixNode Node, object Left, object Right, BeltanixNodeValue CurrentValue, object Keys) entry)
            {
                return new BeltanixNodeValueStatus?(status);
            }
        }
    }
}
