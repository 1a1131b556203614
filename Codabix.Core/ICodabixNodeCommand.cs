namespace Codabix;

/// <summary>
/// Provides support for node commands.
/// </summary>
public interface ICodabixNodeCommand
{
    /// <summary>
    /// Optional hook; the default implementation does nothing.
    /// </summary>
    void Prepare(CodabixNodeCommandContext context)
    {
    }

    /// <summary>
    /// By default a command is always executable.
    /// </summary>
    bool CanExecute(CodabixNodeCommandContext context) => true;

    void Execute(CodabixNodeCommandContext context);
}
