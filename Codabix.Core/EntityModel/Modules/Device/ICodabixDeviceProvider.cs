namespace Codabix.EntityModel.Modules.Device
{
    /// <summary>
    /// Implemented by a plugin that provides device types (<see cref="ICodabixEntityTypeProvider.GetTypes"/>).
    /// </summary>
    public interface ICodabixDeviceProvider : ICodabixModuleProvider
    {
    }
}
