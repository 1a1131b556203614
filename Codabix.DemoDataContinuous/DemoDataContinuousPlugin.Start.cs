using System;
using System.Linq;
using System.Threading;
using Codabix.Plugin;
using Codabix.Threading;

namespace Codabix.DemoDataContinuous
{
    public partial class DemoDataContinuousPlugin
    {
        /// <summary>
        /// Looks up the demo nodes (the int node of a device, or its client lock node when that one is written), creates
        /// those that do not exist yet, and starts the thread that writes the demo values to them.
        /// </summary>
        protected override void StartCore()
        {
            _nodeService = GetService<ICodabixNodeService>() ?? throw new InvalidOperationException("The node service is not available.");

            using (var lck = _nodeService.EnterLock(CodabixNodeLockMode.Write))
            {
                foreach (var device in _devices)
                {
                    device.NextMessage = 0;
                    device.ClientLock = device.IsWriteClientLockNode
                        ? GetOrCreateDemoNode(lck, device.ClientLockPath, CodabixTypeCode.Blob)
                        : GetOrCreateDemoNode(lck, device.IntNodePath, CodabixTypeCode.Int32);
                }
            }

            var devices = _devices.Where(d => d.ClientLock != null).ToList();

            _threadStopHelper = new SemaphoreSlim(0);
            _newValuesThread = CodabixTaskFactory.CreateThread(() => UpdateCyclically(_threadStopHelper, devices));
            _newValuesThread.IsBackground = true;
            _newValuesThread.Start();
        }

        /// <summary>
        /// Finds the value node at the absolute path <paramref name="path"/>, or creates it with the folders above it that do not exist yet.
        /// </summary>
        private ICodabixNode GetOrCreateDemoNode(ICodabixNodeLock lck, string path, CodabixTypeCode valueType)
        {
            var elements = new CodabixNodePath(path).PathElements;
            ICodabixNode node = null;
            for (var i = 0; i < elements.Count; i++)
            {
                var existing = lck.FindNode("/" + string.Join("/", elements.Take(i + 1)));
                if (existing == null)
                {
                    var isValueNode = i == elements.Count - 1;
                    var structure = new CodabixNodeStructure { Name = elements[i], Type = isValueNode ? CodabixNodeType.Value : CodabixNodeType.Folder };
                    if (node != null)
                    {
                        structure.ParentIdentifier = node.Identifier;
                    }

                    if (isValueNode)
                    {
                        structure.ValueType = CodabixType.GetType(valueType);
                    }

                    _nodeService.PrepareNode(structure, CodabixPrepareNodeOptions.None);
                    existing = lck.CreateNode(structure);
                }

                node = existing;
            }

            return node;
        }
    }
}
