/*
 * Contract for a module with a settable name and description, read-only settings, status, control
 * and channels, plus Start and Stop. Subtypes hide Channels with narrower channel types.
 */
using System.Collections.Generic;

namespace Codabix.EntityModel.Modules
{
    public interface ICodabixModule : ICodabixEntityObject
    {
        IEnumerable<CodabixModuleChannel> Channels { get; }

        CodabixModuleControl Control { get; }

        string Description { get; set; }

        string Name { get; set; }

        CodabixModuleSettings Settings { get; }

        CodabixModuleStatus Status { get; }

        void Start();

        void Stop();
    }
}
