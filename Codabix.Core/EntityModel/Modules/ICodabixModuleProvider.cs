namespace Codabix.EntityModel.Modules
{
    /// <summary>
    /// Implemented by a plugin that provides module types (<see cref="ICodabixEntityTypeProvider.GetTypes"/>).
    /// </summary>
    public interface ICodabixModuleProvider : ICodabixEntityTypeProvider
    {
    }
}
