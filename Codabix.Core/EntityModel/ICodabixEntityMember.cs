/*
 * Named member of an entity object that narrows Schema to a member schema and may map to a node
 * property.
 */
using Codabix.EntityModel.Schema;
using System;

namespace Codabix.EntityModel
{
    public interface ICodabixEntityMember : ICodabixEntity
    {
        Boolean IsNodeProperty { get; }
        String Name { get; }
        CodabixNodeProperty? NodeProperty { get; }
        ICodabixEntityObject Owner { get; set; }
        new ICodabixEntityMemberSchema Schema { get; }
    }
}
