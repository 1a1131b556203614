/*
 * Exception for a failed project settings check; it carries the message and an optional separate
 * title, which MessageTitle returns unchanged or null when none was given.
 */
using System;
using System.Diagnostics;

namespace Codabix.Configuration
{
    public class CodabixProjectSettingsValidationException : Exception
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? messageTitle;

        public CodabixProjectSettingsValidationException(string message, string? messageTitle = null) : base(message)
        
        {
            this.messageTitle = messageTitle;
        }

        public string? MessageTitle => messageTitle;
    }
}
