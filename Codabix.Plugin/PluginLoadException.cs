namespace Codabix.Plugin;

using System;

/// <summary>
/// The exception thrown when a plugin fails to initialize.
/// </summary>
public class PluginLoadException : Exception {
    public PluginLoadException(string message, Exception innerException)
        : base(message, innerException) {
    }
}
