/*
 * Holds one process-wide CodabixScheduler in a static field and forwards Schedule calls to it,
 * throwing InvalidOperationException when none has been assigned.
 */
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
            t.Schedule(action);
        }
    }
}
