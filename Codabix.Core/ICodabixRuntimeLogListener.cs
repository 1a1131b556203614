/*
 * Log sink that filters by category via CanLog and takes dated text.
 */
using System;

namespace Codabix
{
    public interface ICodabixRuntimeLogListener
    {
        void Log(string text, CodabixRuntimeLogCategory category, DateTime logDate);
        bool CanLog(CodabixRuntimeLogCategory category);
    }
}
