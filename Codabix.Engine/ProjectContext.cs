using System.Collections.Generic;
using Codabix.Handlers.Configuration.DbConfig.Customer;

/// <summary>
/// One datasource of the configuration protocol (nodes, users, user groups, scripts, notifications, history values)
/// with the loader that reads and writes its records.
/// </summary>
internal sealed class ProjectContext
{
    private static readonly ProjectContext[] Datasources =
    {
        new ProjectContext(new ConfigObjectBinder<Node>()),
        new ProjectContext(new ConfigObjectBinder<User>()),
        new ProjectContext(new ConfigObjectBinder<UserGroup>()),
        new ProjectContext(new ConfigObjectBinder<Script>()),
        new ProjectContext(new ConfigObjectBinder<Notification>()),
        new ProjectContext(new ConfigObjectBinder<HistoryValue>()),
    };

    private readonly ConfigRecordLoader loader;

    private ProjectContext(INodeObserver observer)
    {
        this.loader = new ConfigRecordLoader(observer);
    }

    /// <summary>Gets all datasources.</summary>
    public static IEnumerable<ProjectContext> GetAll() => Datasources;

    /// <summary>Gets the name of the datasource (the "name" of a request's "id" object).</summary>
    public string GetName() => this.loader.GetName();

    /// <summary>Gets the loader of the datasource.</summary>
    public ConfigRecordLoader GetObjectToReadValuesFromDatabase() => this.loader;
}
