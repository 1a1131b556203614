/*
 * Object schema that also carries reflection data and exposes the Type of the described object.
 */
using System;

namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityObjectTypeSchema : ICodabixEntityObjectSchema, ICodabixEntityReflectionSchema
    {
        Type ObjectType { get; }
    }
}
