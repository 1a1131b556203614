namespace Codabix.EntityModel.Modules.Interface
{
    /// <summary>
    /// Implemented by a plugin that provides interface types (<see cref="ICodabixEntityTypeProvider.GetTypes"/>).
    /// </summary>
    public interface ICodabixInterfaceProvider : ICodabixModuleProvider
    {
    }
}
