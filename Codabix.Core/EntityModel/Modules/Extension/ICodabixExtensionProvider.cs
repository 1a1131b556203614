namespace Codabix.EntityModel.Modules.Extension
{
    /// <summary>
    /// Implemented by a plugin that provides extension types (<see cref="ICodabixEntityTypeProvider.GetTypes"/>).
    /// </summary>
    public interface ICodabixExtensionProvider : ICodabixModuleProvider
    {
    }
}
