using System;
using System.Collections.Generic;
using Codabix.NodeConfiguration;
using IPS7Lnk.Advanced;

namespace Codabix.S7DevicePlugin
{
    internal sealed partial class S7DeviceChannel
    {
        /// <summary>
        /// The channel's node is bound: its context menu gets the "Configure" wizard (.s7l import), the settings download and
        /// the S7 project import (.s7ctl activation file or .s7zip project archive).
        /// </summary>
        private void OnBound(object? sender, EventArgs e)
        {
            this.nodeService = this.Binding.Service!.NodeService;
            this.node = this.Binding.Node!;
            this.openWizardMenuAction = new OpenWizardMenuAction(this.nodeService, this);
            this.settingsDownloadAction = new SettingsDownloadAction(this.nodeService, this);
            this.deviceContextMenuAction = new DeviceContextMenuAction(this.nodeService, this);
            this.node.RegisterContextMenuAction(this.nodeService, this.openWizardMenuAction);
            this.node.RegisterContextMenuAction(this.nodeService, this.settingsDownloadAction);
            this.node.RegisterContextMenuAction(this.nodeService, this.deviceContextMenuAction);
            this.isFirstBinding = false;
        }

        private void OnUnbound(object? sender, EventArgs e)
        {
            if (this.node != null)
            {
                this.node.UnregisterContextMenuAction(this.nodeService, this.openWizardMenuAction);
                this.node.UnregisterContextMenuAction(this.nodeService, this.settingsDownloadAction);
                this.node.UnregisterContextMenuAction(this.nodeService, this.deviceContextMenuAction);
                this.node = null;
            }
        }

        /// <summary>
        /// Takes the channel settings and variables of an S7 settings file (.s7l, as the S7 configurator writes it):
        /// the connection settings go to the channel, each variable becomes a node under the channel's variables
        /// (a variable of type Object a folder), after the old ones are deleted if <paramref name="deleteOldItems"/>.
        /// The caller holds the node lock.
        /// </summary>
        internal void OnBound(S7PluginDeviceChannelSettings settings, bool deleteOldItems)
        {
            S7PluginDeviceChannelSettingsSettings channelSettings = settings.Settings;
            S7DeviceChannelSettings s7Settings = this.S7Settings;
            s7Settings.Address = channelSettings.Address;
            s7Settings.Rack = channelSettings.Rack;
            s7Settings.Slot = channelSettings.Slot;
            s7Settings.DeviceType = channelSettings.DeviceType;
            s7Settings.ChannelType = channelSettings.ChannelType;
            s7Settings.DateTimeInterpretation = channelSettings.DateTimeInterpretation;
            s7Settings.SolveSiemensPduBug = channelSettings.SolveSiemensPduBug;
            s7Settings.IsSimulation = channelSettings.IsSimulation;
            // into the channel's Settings nodes: the worker loads its settings from them at its start
            s7Settings.Save();

            ICodabixNodeLock nodeLock = this.Binding.Service!.NodeService.CurrentNodeLock;
            ICodabixNode variablesNode = this.Variables.Binding.Node!;
            if (deleteOldItems)
            {
                foreach (ICodabixNode child in new List<ICodabixNode>(variablesNode.Children))
                {
                    nodeLock.DeleteNode(child.Identifier);
                }
            }
            CreateVariableNodes(nodeLock, variablesNode, settings.Variables);
        }

        /// <summary>
        /// Takes the settings made from a device of an S7 project (the project import wizard); with <paramref name="uploadAll"/>
        /// the old variables are replaced.
        /// </summary>
        internal void UploadProjectChannel(S7PluginDeviceChannelSettings settings, bool uploadAll)
        {
            OnBound(settings, uploadAll);
        }

        private static void CreateVariableNodes(ICodabixNodeLock nodeLock, ICodabixNode parentNode, IEnumerable<S7PluginDeviceVariableSettings> variables)
        {
            foreach (S7PluginDeviceVariableSettings variable in variables)
            {
                ICodabixNode? node = null;
                foreach (ICodabixNode child in parentNode.Children)
                {
                    if (child.Name == variable.Name)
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
                        Name = variable.Name,
                    };
                    if (!string.IsNullOrEmpty(variable.Description))
                    {
                        structure.Description = variable.Description;
                    }

                    if (variable.Type == S7DeviceVariableType.Object)
                    {
                        structure.Type = CodabixNodeType.Folder;
                    }
                    else
                    {
                        structure.Type = CodabixNodeType.Value;
                        structure.ValueType = CodabixType.GetType(S7Variable.TypeCodes[variable.Type]);
                        structure.Path = variable.Address.ToString();
                        structure.PathType = CodabixType.GetType(CodabixTypeCode.String);
                    }
                    node = nodeLock.CreateNode(structure);
                }

                CreateVariableNodes(nodeLock, node, variable.Variables);
            }
        }
    }
}

namespace Codabix.S7DevicePlugin
{
    internal sealed partial class S7DeviceChannel
    {
        /// <summary>
        /// Writes the channel's settings and its variable nodes into <paramref name="settings"/> (the reverse of <see cref="OnBound(S7PluginDeviceChannelSettings, bool)"/>).
        /// </summary>
        internal void WriteSettings(S7PluginDeviceChannelSettings settings)
        {
            S7DeviceChannelSettings s7Settings = this.S7Settings;
            settings.Settings.Address = s7Settings.Address;
            settings.Settings.Rack = s7Settings.Rack;
            settings.Settings.Slot = s7Settings.Slot;
            settings.Settings.DeviceType = s7Settings.DeviceType;
            settings.Settings.ChannelType = s7Settings.ChannelType;
            settings.Settings.DateTimeInterpretation = s7Settings.DateTimeInterpretation;
            settings.Settings.SolveSiemensPduBug = s7Settings.SolveSiemensPduBug;
            settings.Settings.IsSimulation = s7Settings.IsSimulation;
            WriteVariables(this.Variables.Binding.Node!, settings.Variables);
        }

        private static void WriteVariables(ICodabixNode parentNode, S7PluginDeviceVariableSettingsCollection variables)
        {
            foreach (ICodabixNode child in parentNode.Children)
            {
                S7PluginDeviceVariableSettings variable;
                if (child.Type.IsFolderNode())
                {
                    variable = new S7PluginDeviceVariableSettings(child.Name, S7DeviceVariableType.Object, null);
                    WriteVariables(child, variable.Variables);
                }
                else
                {
                    variable = new S7PluginDeviceVariableSettings(child.Name, S7Variable.GetS7Type(child.ValueType), child.Path?.ToString());
                }
                variable.Description = child.Description;
                variables.Add(variable);
            }
        }
    }
}
