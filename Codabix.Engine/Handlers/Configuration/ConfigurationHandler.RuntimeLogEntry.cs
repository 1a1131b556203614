/*
 * Holds a runtime log entry's private state: a Guid identifier, message text, log category and
 * timestamp.
 */
using System;

namespace Codabix.Handlers.Configuration
{
    public partial class ConfigurationHandler
    {
        internal sealed partial class RuntimeLogEntry
        {
            private Guid id;
            private string message;
            private CodabixRuntimeLogCategory category;
            private DateTime timestamp;
        }
    }
}
