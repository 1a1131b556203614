using Codabix.EntityModel.Modules.Interface;

namespace Codabix.RestInterfacePlugin
{
    /// <summary>
    /// Channel of the REST interface (<see cref="RestHandler"/> derives from <c>CodabixInterface&lt;Channel&gt;</c>). The interface serves
    /// all requests itself and has no channels of its own (<see cref="RestHandler.Channels"/> is excluded from the entity model).
    /// </summary>
    internal class Channel : CodabixInterfaceChannel
    {
    }
}
