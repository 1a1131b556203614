namespace Codabix.Web;

/// <summary>
/// Base of the commands a request carries (create, read, update, delete, link, write, execute).
/// </summary>
public abstract class WebCommand
{
}
