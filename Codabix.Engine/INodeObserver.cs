internal interface INodeObserver
{
    void Notify(MetadataAttribute attribute);

    /// <summary>Creates a new, empty configuration object of the observed datasource.</summary>
    Codabix.Handlers.Configuration.DbConfig.IAttributedConfigObject CreateInstance();

    /// <summary>Gets the type of the configuration objects of the observed datasource.</summary>
    System.Type GetObservedType() => CreateInstance().GetType();
}
