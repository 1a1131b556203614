using System;
using Codabix.Handlers.Configuration.DbConfig;

/// <summary>
/// The description of one configuration object class (DbConfig): the type whose [Datasource] and [Metadata]
/// attributes the <see cref="ConfigRecordLoader"/> reads.
/// </summary>
internal abstract class ConfigObject<T> where T : IAttributedConfigObject, new()
{
    public Type GetObservedType()
    {
        return typeof(T);
    }
}
