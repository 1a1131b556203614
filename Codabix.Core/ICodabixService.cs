namespace Codabix
{
    /// <summary>
    /// Marker of the services that the engine exports through <see cref="ICodabixServiceProvider"/>.
    /// </summary>
    public interface ICodabixService
    {
    }
}
