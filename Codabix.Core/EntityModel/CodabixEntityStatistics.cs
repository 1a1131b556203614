/*
 * Gathers call counts and durations for load, save, delete and binding suspend/resume of one
 * entity. The constructor makes one Operation for each OperationType, and callers bracket work
 * with Begin and End. Both methods carry a Conditional attribute, so their call sites are removed
 * unless ENABLE_ENTITY_STATISTICS is defined. A per-thread depth counter goes up in Begin and down
 * in End, so nested operations on one thread get deeper indentation. A call's time is added to the
 * running total only when the next Begin on that Operation happens.
 */
namespace Codabix.EntityModel
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Statistics about an ICodabixEntity instance object - just used for performance tests, etc.
    /// </summary>
    public class CodabixEntityStatistics
    {
        private Operation bindingResumeOperation;

        private Operation bindingSuspendOperation;

        private DateTime creationTime;

        private Operation deleteOperation;

        private ICodabixEntity entity;

        private Operation loadOperation;

        private Operation saveOperation;

        public CodabixEntityStatistics(ICodabixEntity entity)
        {
            Lorvirix.Guard.DenyNull(entity, nameof(entity));
            this.entity = entity;
            this.creationTime = DateTime.Now;
            this.deleteOperation = new Operation(this, OperationType.Delete);
            this.bindingResumeOperation = new Operation(this, OperationType.BindingResume);
            this.bindingSuspendOperation = new Operation(this, OperationType.BindingSuspend);
            this.loadOperation = new Operation(this, OperationType.Load);
            this.saveOperation = new Operation(this, OperationType.Save);
        }

        public Operation BindingResumeOperation => this.bindingResumeOperation;

        public Operation BindingSuspendOperation => this.bindingSuspendOperation;

        public DateTime CreationTime => this.creationTime;

        public Operation DeleteOperation => this.deleteOperation;

        public ICodabixEntity Entity => this.entity;

        public Operation LoadOperation => this.loadOperation;

        public Operation SaveOperation => this.saveOperation;

        /// <summary>
        /// Builds an ID by recursing through owners and joining them with backslashes. A node
        /// "Temp" of type X owned by a node "Root" of type Y that has no owner gives
        /// "Root(Y)\Temp(X)". An entity that is not a node returns only its type name and drops any
        /// owner prefix.
        /// </summary>
        internal static string GetId(ICodabixEntity entity)
        {
            ICodabixEntityMember ownedEntityMember = null;
            string parentId = null;

            if ((ownedEntityMember = entity as ICodabixEntityMember) != null &&
                ownedEntityMember.Owner != null)
            {
                parentId = GetId(ownedEntityMember.Owner) + @"\";
            }

            var node = entity as ICodabixEntityNode;

            if (node == null)
            {
                return entity.GetType().Name;
            }

            return $"{parentId}{node.Name}({entity.GetType().Name})";
        }

        /// <summary>
        /// Operation for an ICodabixEntity instance object. Measures call durations.
        /// </summary>
        public class Operation
        {
            /// <summary>
            /// ThreadLocal gives each thread its own depth, starting at zero. Nesting on one thread
            /// therefore never affects another thread's indentation.
            /// </summary>
            private static ThreadLocal<int> operationDepth = new ThreadLocal<int>();

            private static object operationDepthSyncRoot = new();

            private int callCount;

            private string? indentText;

            private bool isEnabled;

            private CodabixEntityStatistics parent;

            private TimeSpan? totalElapsed;

            private OperationType type;

            private Stopwatch? watch;

            internal Operation(CodabixEntityStatistics parent, OperationType type)
            {
                this.parent = parent;
                this.type = type;
                this.isEnabled = true;
            }

            internal static int OperationDepth
            {
                get
                {
                    lock (operationDepthSyncRoot)
                    {
                        return operationDepth.Value;
                    }
                }

                set
                {
                    lock (operationDepthSyncRoot)
                    {
                        operationDepth.Value = value;
                    }
                }
            }

            public TimeSpan? AverageElapsed
            {
                get
                {
                    if (!this.totalElapsed.HasValue)
                    {
                        return null;
                    }

                    // totalElapsed is set only by a second or later Begin. So callCount is at
                    // least 2 whenever this division runs, and it cannot divide by zero.
                    return TimeSpan.FromTicks(
                        this.totalElapsed.Value.Ticks / this.callCount);
                }
            }

            public int CallCount => this.callCount;

            /// <summary>
            /// This is the time of the current call or the last stopped one. It is null before the
            /// first Begin.
            /// </summary>
            public TimeSpan? Elapsed => this.watch?.Elapsed ?? null;

            public bool IsEnabled
            {
                get => this.isEnabled;
                set => this.isEnabled = value;
            }

            public TimeSpan? TotalElapsed => this.totalElapsed;

            public OperationType Type => this.type;

            [Conditional("ENABLE_ENTITY_STATISTICS")]
            public void Begin()
            {
                // A disabled operation skips everything, including the change to the depth
                // counter.
                if (!this.isEnabled)
                {
                    return;
                }

                OperationDepth += 1;
                var entity = this.parent.entity;
                // The indent is four spaces per level. The first top-level Begin raises the depth
                // to 1, which gives four spaces.
                this.indentText = string.Empty.PadRight(OperationDepth * 4, ' ');
                var id = GetId(this.parent.entity);

                this.callCount++;

                // This stops the previous call's stopwatch; it may already have been stopped by
                // End. Its time is then folded into the total before a fresh stopwatch replaces
                // it.
                if (this.watch != null)
                {
                    this.watch.Stop();

                    if (!this.totalElapsed.HasValue)
                    {
                        this.totalElapsed = this.watch.Elapsed;
                    }
                    else
                    {
                        this.totalElapsed = this.totalElapsed + this.watch.Elapsed;
                    }
                }

                this.watch = Stopwatch.StartNew();
            }

            [Conditional("ENABLE_ENTITY_STATISTICS")]
            public void End()
            {
                if (!this.isEnabled)
                {
                    return;
                }

                // End only stops the watch. The elapsed time stays in the watch until the next
                // Begin adds it to the total.
                if (this.watch != null)
                {
                    this.watch.Stop();
                }

                this.indentText = null;
                OperationDepth -= 1;
            }
        }

        /// <summary>
        /// Each value has exactly one matching Operation, created in the statistics constructor.
        /// </summary>
        public enum OperationType
        {
            Load,
            Delete,
            Save,
            BindingSuspend,
            BindingResume
        }
    }
}
