using System;
using System.Threading.Tasks;

namespace Codabix.Threading
{
    public static class CodabixEntityTaskScheduler
    {
        private static CodabixScheduler? _sch;

        public static CodabixScheduler? Scheduler
        {
            get => _sch;
            set => _sch = value;
        }

        public static void Schedule(Action action)
        {
            var t = _sch ?? throw new InvalidOperationException();
            // each action runs in a flow of its own: the node lock of the flow (and of tasks it starts) is not the scheduler thread's
            t.Schedule(() => CodabixTaskFactory.WrapTaskExecution(() => { action(); return Task.CompletedTask; }).GetAwaiter().GetResult());
        }
    }
}
