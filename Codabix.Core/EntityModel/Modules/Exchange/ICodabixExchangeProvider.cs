namespace Codabix.EntityModel.Modules.Exchange
{
    /// <summary>
    /// Implemented by a plugin that provides exchange types (<see cref="ICodabixEntityTypeProvider.GetTypes"/>).
    /// </summary>
    public interface ICodabixExchangeProvider : ICodabixModuleProvider
    {
    }
}
