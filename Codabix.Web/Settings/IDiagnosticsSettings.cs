namespace Codabix.Web.Settings;

/// <summary>
/// Diagnostics switch read and written through this interface.
/// </summary>
public interface IDiagnosticsSettings
{
    /// <summary>
    /// When to track diagnostic informations.
    /// </summary>
    bool LoggingEnabled { get; set; }
}
