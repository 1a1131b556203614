/*
 * Module whose Channels property, hiding the base one, yields CodabixExtensionChannel items.
 */
using System.Collections.Generic;

namespace Codabix.EntityModel.Modules.Extension
{
    public interface ICodabixExtension : ICodabixModule
    {
        new IEnumerable<CodabixExtensionChannel> Channels { get; }
    }
}
