/*
 * Named element in a resource container chain, with parent, path and the resource managers it
 * supplies.
 */
using System;
using System.Collections.Generic;
using System.Resources;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityResourceContainer
    {
        String Name { get; }
        ICodabixEntityResourceContainer Parent { get; }
        String Path { get; }
        IEnumerable<ResourceManager> GetManagers();
    }
}
