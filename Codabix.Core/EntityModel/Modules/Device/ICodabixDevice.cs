/*
 * Module whose Channels property, hiding the base one, yields CodabixDeviceChannel items.
 */
using System.Collections.Generic;

namespace Codabix.EntityModel.Modules.Device
{
    public interface ICodabixDevice : ICodabixModule
    {
        new IEnumerable<CodabixDeviceChannel> Channels { get; }
    }
}
