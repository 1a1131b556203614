using Codabix.EntityModel.Modules.Interface;

namespace Codabix.SignalRInterfacePlugin
{
    internal partial class SignalRHandler
    {
        /// <summary>
        /// Channel of the SignalR interface. The interface serves all connections itself and has no channels of its own
        /// (<see cref="Channels"/> is excluded from the entity model).
        /// </summary>
        internal class Channel : CodabixInterfaceChannel
        {
        }
    }
}
