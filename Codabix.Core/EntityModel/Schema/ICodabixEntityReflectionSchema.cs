/*
 * Schema tied to reflection, giving the reflected Type and an ICustomAttributeProvider as Target.
 */
using System;
using System.Reflection;

namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityReflectionSchema : ICodabixEntitySchema
    {
        Type ReflectedType { get; }

        ICustomAttributeProvider Target { get; }
    }
}
