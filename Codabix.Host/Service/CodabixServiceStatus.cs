namespace Codabix.Host.Service;

/// <summary>
/// The state of the Codabix service.
/// </summary>
public enum CodabixServiceStatus
{
    Stopped,
    Starting,
    Started,
    Stopping,

    /// <summary>Same as <see cref="Started"/>.</summary>
    Running = Started,
}
