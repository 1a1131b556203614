namespace Lorvirix.Licensing;

/// <summary>
/// An action raised on behalf of a <see cref="License"/> (its status has been re-evaluated): <see cref="Raise"/>
/// calls the handlers added to <see cref="Raised"/> with the license.
/// </summary>
[Preserve]
internal sealed class EventAction
{
    private readonly Func<License> source;

    /// <summary>
    /// Initializes a new instance of the <see cref="EventAction"/> class.
    /// </summary>
    /// <param name="source">Returns the license the action is raised for.</param>
    internal EventAction(Func<License> source)
    {
        Guard.DenyNull(source, nameof(source));
        this.source = source;
    }

    /// <summary>
    /// Occurs when the action is raised.
    /// </summary>
    internal event Action<License>? Raised;

    /// <summary>
    /// Raises the action.
    /// </summary>
    internal void Raise()
    {
        var handler = Raised;
        handler?.Invoke(source());
    }
}
