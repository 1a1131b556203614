/*
 * Takes a read-only snapshot of a channel's topic variables while holding the service's read lock,
 * then creates the MQTT driver for it. Variables are indexed twice: grouped by topic string, so
 * several variables can share one topic, and keyed by node. Folder nodes are walked recursively,
 * so only leaf variables end up in the indexes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Codabix;
using Codabix.ComponentModel.Dataflow;
using Codabix.EntityModel;

partial class MqttDeviceChannel
{
    public sealed partial class MqttDataContext: CodabixDataContext
    {
        private readonly MqttDeviceChannel _channel;

        private readonly ICodabixDataflowDriver _driver;

        private readonly MqttChannelSettings _settings;

        private readonly ReadOnlyDictionary<ICodabixNode, ModuleVariable.VariableSummary> _nodes;

        private readonly ReadOnlyDictionary<String, ModuleVariable.VariableSummary[]> _topics;

        private MqttDataContext(MqttDeviceChannel channel)
        {
            this._channel = channel;

            // Holding the read lock keeps the loaded settings and topic tree consistent with each
            // other.
            using (channel.Binding.Service.LockRead())
            {
                channel.Load();

                this._settings = channel.GetSettings();
                this.GetSettings().Load();

                var topics = this.EnumerateVariables(channel.Topics)
                                 .GroupBy(summary => summary.Topic)
                                 .ToDictionary(group => group.Key, group => group.ToArray());

                this._topics = new ReadOnlyDictionary<String, ModuleVariable.VariableSummary[]>(topics);

                // ToDictionary throws ArgumentException if the same node appears twice in the
                // tree.
                var nodes = this.EnumerateVariables(channel.Topics)
                                .ToDictionary(summary => summary.Node);

                this._nodes = new ReadOnlyDictionary<ICodabixNode, ModuleVariable.VariableSummary>(nodes);
            }

            // Created after settings are loaded, since the driver's constructor reads the
            // subscription QoS from this context's settings.
            this._driver = new MqttDataflowDriver(this);
        }

        public override ICodabixDataflowDriver Driver => this._driver;

        public override ICodabixEntityStatusLogger Logger => this._channel;

        private IEnumerable<ModuleVariable.VariableSummary> EnumerateVariables(IEnumerable<ModuleVariable> topics)
        {
            foreach (var variable in topics)
            {
                // A folder variable is passed back in as the list of its own children, so nesting
                // of any depth is flattened.
                if (variable.Node.Type.IsFolderNode())
                {
                    foreach (var summary in this.EnumerateVariables(variable))
                        yield return summary;
                }
                else
                {
                    yield return new ModuleVariable.VariableSummary(variable);
                }
            }
        }
    }
}
