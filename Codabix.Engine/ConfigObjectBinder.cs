/*
 * Binds a config object type T to the node observer contract: instances come from T's
 * parameterless constructor, and untyped serialize calls are cast to T and forwarded to an
 * overridable typed hook that returns null unless a subclass overrides it.
 */
using System;
using Codabix.Handlers.Configuration.DbConfig;
using Newtonsoft.Json.Linq;

internal class ConfigObjectBinder<T> : ConfigObject<T>, INodeObserver where T : IAttributedConfigObject, new()
{
    IAttributedConfigObject INodeObserver.CreateInstance()
    {
        return CreateInstance();
    }

    public T CreateInstance()
    {
        return new T();
    }

    public Type GetObjectType()
    {
        return typeof(T);
    }

    public JObject SerializeConfig(NodeService nodeService, string name, IAttributedConfigObject obj)
    {
        // A non-null obj that is not a T throws InvalidCastException here.
        return SerializeTypedConfig(nodeService, name, (T)obj);
    }

    public virtual JObject SerializeTypedConfig(NodeService nodeService, string name, T obj)
    {
        return null;
    }

    public virtual void Notify(MetadataAttribute attribute)
    {
    }
}
