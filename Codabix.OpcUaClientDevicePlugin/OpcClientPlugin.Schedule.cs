using System;
using System.Threading.Tasks;
using Codabix.Threading;

namespace Codabix.OpcUa.ClientDevicePlugin;

public partial class OpcClientPlugin
{
    // The SDK's callbacks (the notifications of monitored items) run as Codabix tasks, off the thread that raised them.
    private static void ScheduleCallback(Action callback)
    {
        CodabixTaskFactory.Start(() =>
        {
            callback();
            return Task.CompletedTask;
        });
    }
}
