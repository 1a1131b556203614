/*
 * Placeholder interface marked as an entity stub, with stub channels. Create builds one for a
 * given identifier, and ToString shows that identifier in braced GUID form.
 */
using Codabix.EntityModel.Schema;
using System;

namespace Codabix.EntityModel.Modules.Interface
{
    public partial class CodabixInterfaceStub : CodabixInterface<CodabixInterfaceChannelStub>, ICodabixEntityStub
    {
        public static CodabixInterfaceStub Create(Guid identifier)
        {
            return new CodabixInterfaceStub(identifier);
        }

        public override string ToString()
        {
            return $"Interface: {Identifier.ToString("B")}";
        }
    }
}
