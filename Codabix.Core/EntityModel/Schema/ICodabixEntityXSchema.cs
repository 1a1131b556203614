/*
 * Schema backed by an XML node from System.Xml.Linq, exposed as Node.
 */
using System.Xml.Linq;

namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityXSchema : ICodabixEntitySchema
    {
        XNode Node { get; }
    }
}
