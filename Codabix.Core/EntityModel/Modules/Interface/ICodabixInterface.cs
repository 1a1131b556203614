/*
 * Module whose Channels property, hiding the base one, yields CodabixInterfaceChannel items.
 */
using System.Collections.Generic;

namespace Codabix.EntityModel.Modules.Interface
{
    public interface ICodabixInterface : ICodabixModule
    {
        new IEnumerable<CodabixInterfaceChannel> Channels { get; }
    }
}
