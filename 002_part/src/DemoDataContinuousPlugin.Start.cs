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
        /// Looks up the demo nodes (the int node of a device, or its client lock node when that one is written)
        /// and starts the thread that writes the demo values to them.
        /// </summary>
        protected override void StartCore()
        {
            _nodeService = GetService<ICodabixNodeService>() ?? throw new InvalidOperationException("The node service is not available.");

            using (var lck = _nodeService.EnterLock(CodabixNodeLockMode.Read))
            {
                foreach (var device in _devices)
                {
                    device.NextMessage = 0;
                    device.ClientLock = lck.FindNode(device.IsWriteClientLockNode ? device.ClientLockPath : device.IntNodePath);

                    if (device.ClientLock == null)
                    {
                        CodabixRuntimeLog.LogWarning($"{Title}: the demo node of \"{device.DevicePath}\" does not exist; it gets no values.");
                    }
                }
            }

            var devices = _devices.Where(d => d.ClientLock != null).ToList();

            _threadStopHelper = new SemaphoreSlim(0);
            _newValuesThread = CodabixTaskFactory.CreateThread(() => UpdateCyclically(_threadStopHelper, devices));
            _newValuesThread.IsBackground = true;
            _newValuesThread.Start();
        }
    }
}
