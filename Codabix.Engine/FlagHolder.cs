using System.Runtime.InteropServices;

namespace Codabix.Engine
{
    /// <summary>
    /// Platform checks of the codabix engine.
    /// </summary>
    internal static class FlagHolder
    {
        /// <summary>
        /// Returns whether the engine runs in a supported process architecture (x64 or arm64).
        /// </summary>
        internal static bool IsSupportedArchitecture()
        {
            var architecture = RuntimeInformation.ProcessArchitecture;

            return architecture == Architecture.X64 || architecture == Architecture.Arm64;
        }
    }
}
