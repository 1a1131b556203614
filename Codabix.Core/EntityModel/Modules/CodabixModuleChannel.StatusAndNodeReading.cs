using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvirix;

namespace Codabix.EntityModel.Modules
{
    public partial class CodabixModuleChannel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixModuleChannel"/> class.
        /// </summary>
        protected CodabixModuleChannel()
            : base()
        {
            this.WireUpEvents();
        }

        /// <summary>
        /// Gets the name of the channel's node: its <see cref="Name"/> (the one it was given, or its node's name, which it
        /// loads), else the schema's name.
        /// </summary>
        protected override string EntityName => string.IsNullOrEmpty(this.Name) ? base.EntityName : this.Name;

        private void ApplyStatus(int code, CodabixEntityStatusCategory category, string message, string details)
        {
            this.PrepareStatus(ref code, ref category, out var severity);

            try
            {
                this.Status.Update(code, message, category, severity, details);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                CodabixRuntimeLog.LogWarning(
                    "Cannot log status of '" + this.GetType().Name + "' instance. Maybe it is about to be removed. Exception is " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the values of the child nodes of the specified node (or of the selected children of it) into the members of this channel.
        /// </summary>
        private void ReadFromNode(ICodabixNode node, CodabixNodeReader nodeReader, CodabixEntityNodeReader reader, string[] childSelectors, bool readMode)
        {
            if (childSelectors == null)
            {
                reader.Read(this, node, readMode);
                return;
            }

            foreach (var childSelector in childSelectors)
            {
                var childNode = node.FindNode((CodabixNodeQueryIdentifier)childSelector, CodabixFindNodeOptions.FollowVirtualLinks);

                if (childNode != null)
                {
                    reader.Read(this, childNode, readMode);
                }
            }
        }

        /// <summary>
        /// Reads the current values of nodes through the node service (their node readers refresh them).
        /// </summary>
        private sealed class CodabixNodeReader : Codabix.CodabixNodeReader
        {
            private readonly ICodabixNodeService service;

            public CodabixNodeReader(ICodabixNodeService service)
            {
                this.service = service;
            }

            public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes)
            {
                this.service.CurrentNodeLock?.ReadNodeValues(nodes, null);

                return Task.CompletedTask;
            }
        }
    }
}
