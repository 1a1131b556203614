using System.Data.SQLite;
using Codabix.Tests.Engine;
using Codabix.Tests.SqlExchange;
using static Codabix.Tests.SqlExchange.SqlExchangeTests;
using MySqlConnector;
using Npgsql;

namespace Codabix.Tests.Database;

/// <summary>
/// The Database plugin in the running program: its settings file (plugins/Codabix.DatabasePlugin/Codabix.DatabasePlugin.Settings.xml),
/// written while the program runs, restarts the plugin; its connections' events then run their commands on the database.
/// </summary>
[Collection(EngineCollection.Name)]
public class DatabasePluginTests
{
    private static Dictionary<string, ICodabixNode> CreateValueNodes(ProjectHost project, params (string Name, CodabixTypeCode Type)[] nodes)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        return nodes.ToDictionary(n => n.Name, n => lck.CreateNode(new CodabixNodeStructure
        {
            ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = n.Name, Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(n.Type),
        }));
    }

    private static void Write(ProjectHost project, ICodabixNode node, object value)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        var status = lck.WriteNodeValues(new CodabixWriteNodeValueTuple(node, new CodabixNodeValue(value))).Single();
        Assert.False(status?.IsBad() ?? false, status?.ToString());
    }

    private static bool Eventually(Func<bool> condition) => SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10));

    /// <summary>Puts the settings file in place (one change) and waits until the restarted plugin has started its connection.</summary>
    private static void WriteSettings(ProjectHost project, string connections)
    {
        var file = Path.Combine(project.Directory, "plugins", "Codabix.DatabasePlugin", "Codabix.DatabasePlugin.Settings.xml");
        // the plugin takes a change within 1 s of its start for its own save: the file is put in place again until it restarts
        var started = false;
        for (int i = 0; i < 10 && !started; i++)
        {
            File.WriteAllText(file + ".new", "<DatabasePlugin><Connections>" + connections + "</Connections></DatabasePlugin>");
            File.Move(file + ".new", file, true);
            started = SpinWait.SpinUntil(() => project.ReadServiceLog().Contains("[DatabasePlugin] Connection plant started."), TimeSpan.FromSeconds(2));
        }
        Assert.True(started, project.ReadServiceLog());
    }

    /// <summary>
    /// A connection whose event on /Nodes/Trigger inserts the trigger's value and copies the table's sum into /Nodes/Result
    /// while /Nodes/Enable holds the option; a failing command writes the abort's value to /Nodes/Error. A second event
    /// (on /Nodes/Probe) writes the row count to /Nodes/Count: the connection runs its events in order.
    /// </summary>
    private static void CopyQueryResultIntoNode(string target, string source, string password)
    {
        using var project = new ProjectHost();
        project.Start();
        var nodes = CreateValueNodes(project, ("Trigger", CodabixTypeCode.Int32), ("Enable", CodabixTypeCode.Int32), ("Result", CodabixTypeCode.Int32),
            ("Error", CodabixTypeCode.String), ("Probe", CodabixTypeCode.Int32), ("Count", CodabixTypeCode.Int32));
        Write(project, nodes["Enable"], 1);
        var encrypted = Codabix.Security.CodabixPasswordSecurity.Instance!.EncryptPassword(password, true);
        WriteSettings(project, $"""
            <Connection id="plant"><Commands>
              <Command id="insert" type="nonquery" target="{target}" source="{source}" password="{encrypted}" sql="INSERT INTO readings (value) VALUES (@value)"/>
              <Command id="sum" type="reader" target="{target}" source="{source}" password="{encrypted}" sql="SELECT SUM(value) AS total FROM readings"/>
              <Command id="broken" type="reader" target="{target}" source="{source}" password="{encrypted}" sql="SELECT value FROM missing_table"/>
              <Command id="count" type="scalar" target="{target}" source="{source}" password="{encrypted}" sql="SELECT COUNT(*) FROM readings"/>
            </Commands>
            <Queries><Query id="total" type="node" path="/Nodes/Result"/><Query id="count" type="node" path="/Nodes/Count"/></Queries>
            <Events><Event id="/Nodes/Trigger" timeout="10000"><Command id="insert"/><Command id="sum"/><Command id="broken"/><Query id="total"/>
                <Options path="/Nodes"><Option what="Enable" operator="&gt;=" when="1"/></Options>
                <Operations><Operation when="5" value="insert"/><Operation when="5" value="sum"/><Operation when="7" value="broken"/></Operations>
                <Aborts><Abort type="node" path="/Nodes/Error" value="failed"/></Aborts></Event>
              <Event id="/Nodes/Probe"><Command id="count"/><Query id="count"/></Event>
            </Events></Connection>
            """);

        Write(project, nodes["Trigger"], 5);
        Assert.True(Eventually(() => Equals(project.ReadValue(nodes["Result"]), 15)), $"{project.ReadValue(nodes["Result"])} {project.ReadServiceLog()}");

        // the option does not hold: the failing command does not run
        Write(project, nodes["Enable"], 0);
        Write(project, nodes["Trigger"], 7);
        Write(project, nodes["Probe"], 1);
        Assert.True(Eventually(() => Equals(project.ReadValue(nodes["Count"]), 2)), $"{project.ReadValue(nodes["Count"])} {project.ReadServiceLog()}");
        Assert.Null(project.ReadValue(nodes["Error"]));

        Write(project, nodes["Enable"], 1);
        Write(project, nodes["Trigger"], 5);
        Write(project, nodes["Trigger"], 7);
        Assert.True(Eventually(() => Equals(project.ReadValue(nodes["Error"]), "failed")), project.ReadServiceLog());
        Assert.Equal(20, project.ReadValue(nodes["Result"]));
    }

    [Fact]
    public void SQLite_AnEventCopiesAQueryResultIntoANode_WhenItsOptionHolds_AndAFailedCommandWritesTheAbort()
    {
        var file = Path.Combine(Path.GetTempPath(), "codabix-db-" + Guid.NewGuid().ToString("N") + ".db");
        try
        {
            using (var connection = new SQLiteConnection("Data Source=" + file))
                Execute(connection, "CREATE TABLE readings (id INTEGER PRIMARY KEY, value INTEGER); INSERT INTO readings (value) VALUES (10)");
            CopyQueryResultIntoNode("sqlite", "Data Source=" + file + ";Pooling=False", "");
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>An event without a node runs on its interval query; its setting query writes its node once (the first run's value).</summary>
    [Fact]
    public void AnIntervalQueryRunsItsEvent_AndASettingQueryWritesItsNodeOnce()
    {
        using var project = new ProjectHost();
        var file = Path.Combine(project.Directory, "plant.db");
        using (var connection = new SQLiteConnection("Data Source=" + file))
            Execute(connection, "CREATE TABLE ticks (id INTEGER PRIMARY KEY)");
        project.Start();
        var nodes = CreateValueNodes(project, ("Ticks", CodabixTypeCode.Int32), ("Limit", CodabixTypeCode.Int32));
        var source = "Data Source=" + file + ";Pooling=False";
        WriteSettings(project, $"""
            <Connection id="plant"><Commands>
              <Command id="tick" type="nonquery" target="sqlite" source="{source}" sql="INSERT INTO ticks DEFAULT VALUES"/>
              <Command id="read" target="sqlite" source="{source}" sql="SELECT COUNT(*) AS ticks, 42 AS lim FROM ticks"/>
            </Commands>
            <Queries><Query id="timer" type="interval" interval="100"/><Query id="ticks" type="node" path="/Nodes/Ticks"/>
              <Query id="limit" type="setting" section="read" key="lim" default="7" path="/Nodes/Limit"/></Queries>
            <Events><Event><Command id="tick"/><Command id="read"/><Query id="timer"/><Query id="ticks"/><Query id="limit"/></Event></Events></Connection>
            """);

        Assert.True(Eventually(() => Equals(project.ReadValue(nodes["Limit"]), 42)), project.ReadServiceLog());
        Write(project, nodes["Limit"], 0);
        var ticks = (int)project.ReadValue(nodes["Ticks"])!;
        Assert.True(Eventually(() => (int)project.ReadValue(nodes["Ticks"])! > ticks + 1), project.ReadServiceLog());
        Assert.Equal(0, project.ReadValue(nodes["Limit"]));
    }

    [MySqlFact]
    public void MariaDB_AnEventCopiesAQueryResultIntoANode_WhenItsOptionHolds_AndAFailedCommandWritesTheAbort()
    {
        var (host, port, user, password) = MySqlEngineTests.Server!.Value;
        var database = "codabix_db_" + Guid.NewGuid().ToString("N")[..12];
        var server = new MySqlConnectionStringBuilder { Server = host, Port = (uint)port, UserID = user, Password = password }.ConnectionString;
        using (var connection = new MySqlConnection(server))
            Execute(connection, $"CREATE DATABASE {database}; USE {database}; CREATE TABLE readings (id INT AUTO_INCREMENT PRIMARY KEY, value INT); INSERT INTO readings (value) VALUES (10)");
        try
        {
            CopyQueryResultIntoNode("mariadb", new MySqlConnectionStringBuilder { Server = host, Port = (uint)port, UserID = user, Database = database }.ConnectionString, password);
        }
        finally
        {
            using var connection = new MySqlConnection(server);
            Execute(connection, $"DROP DATABASE {database}");
        }
    }

    [PostgresFact]
    public void PostgreSQL_AnEventCopiesAQueryResultIntoANode_WhenItsOptionHolds_AndAFailedCommandWritesTheAbort()
    {
        var (host, port, user, password) = SqlExchangeTests.Postgres!.Value;
        var database = "codabix_db_" + Guid.NewGuid().ToString("N")[..12];
        var server = new NpgsqlConnectionStringBuilder { Host = host, Port = port, Username = user, Password = password, Database = "postgres", Pooling = false };
        using (var connection = new NpgsqlConnection(server.ConnectionString))
            Execute(connection, $"CREATE DATABASE {database}");
        try
        {
            using (var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(server.ConnectionString) { Database = database }.ConnectionString))
                Execute(connection, "CREATE TABLE readings (id SERIAL PRIMARY KEY, value INT); INSERT INTO readings (value) VALUES (10)");
            CopyQueryResultIntoNode("postgresql", new NpgsqlConnectionStringBuilder { Host = host, Port = port, Username = user, Database = database, Pooling = false }.ConnectionString, password);
        }
        finally
        {
            using var connection = new NpgsqlConnection(server.ConnectionString);
            Execute(connection, $"DROP DATABASE {database} WITH (FORCE)");
        }
    }
}
