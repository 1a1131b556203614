using System.Data.Common;
using System.Data.SQLite;
using System.Reflection;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;
using MySqlConnector;
using Npgsql;

namespace Codabix.Tests.SqlExchange;

/// <summary>A test against the PostgreSQL server named by CODABIX_TEST_POSTGRES_HOST, _PORT, _USER and _PASSWORD (.ci/run starts one).</summary>
public sealed class PostgresFactAttribute : FactAttribute
{
    public PostgresFactAttribute()
    {
        if (SqlExchangeTests.Postgres == null)
            this.Skip = "No PostgreSQL server: CODABIX_TEST_POSTGRES_HOST, _PORT, _USER and _PASSWORD are not set.";
    }
}

/// <summary>
/// The SQL Exchange plugin in the running program: a database channel is added to the "SQL Exchange" module (as the
/// configurator adds it), its settings are written as node values, and it is started; its entity methods run as node commands.
/// </summary>
[Collection(EngineCollection.Name)]
public class SqlExchangeTests
{
    private const string ChannelPath = "/Nodes/Exchange/SQL Exchange/Channels/Channel";

    internal static readonly (string Host, int Port, string User, string Password)? Postgres = MySqlEngineTests.GetServer("POSTGRES");

    internal static void Execute(DbConnection connection, string sql)
    {
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Adds a channel with these settings (server type: MySQL 0, PostgreSQL 5, SQLite 4), the password encrypted as the configurator
    /// does, and starts its worker as a channel with a licence volume does, unless <paramref name="licensed"/> is false.
    /// </summary>
    private static CodabixExchangeChannel StartChannel(ProjectHost project, int serverType, string server, int port, string database, string user, string password, bool licensed = true)
    {
        var module = (CodabixEntity)((ICodabixEntityService)project.GetService<ICodabixExchangeService>()).GetEntities().Single(e => e.GetType().Name == "SqlExchange");
        CodabixExchangeChannel channel;
        using (var lck = module.Binding.Service.LockWrite())
        {
            var channels = module.GetType().GetProperty("Channels")!.GetValue(module)!;
            channel = (CodabixExchangeChannel)channels.GetType().GetMethod("Add", Type.EmptyTypes)!.Invoke(channels, null)!;
            module.Save();
            var settings = lck.FindNode(ChannelPath + "/Settings")!;
            var values = new Dictionary<string, object> { ["ServerType"] = serverType, ["Server"] = server, ["Port"] = port, ["DatabaseName"] = database, ["Username"] = user,
                ["Password"] = Codabix.Security.CodabixPasswordSecurity.Instance!.EncryptPassword(password, false)! };
            Assert.All(lck.WriteNodeValues(values.Select(v => new CodabixWriteNodeValueTuple(settings.Children.Single(n => n.Name == v.Key), new CodabixNodeValue(v.Value))).ToArray()),
                status => Assert.False(status!.Value.IsBad()));
        }
        if (licensed)
            StartLicensedWorker(channel);
        return channel;
    }

    /// <summary>Starts the channel's worker as a channel with a licence volume does; the channel's methods run on it.</summary>
    private static void StartLicensedWorker(CodabixExchangeChannel channel) =>
        channel.GetType().GetField("_channel", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(channel, StartLicensed(channel, "NodeCommandHost"));

    private static async Task RunMethodAsync(ProjectHost project, string path, params CodabixNodeArgument[] arguments)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock();
        await lck.ExecuteNodeCommandsAsync(path, arguments, Array.Empty<CodabixNodeArgument>()).WaitAsync(TimeSpan.FromSeconds(30));
    }

    private static object?[] ReadColumn(ProjectHost project, string table, string column)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock();
        var value = lck.ReadNodeValues(new[] { lck.FindNode($"{ChannelPath}/Tables/{table}/ColumnsSet/{column}")! }, 0).Single();
        Assert.False(value.Status.IsBad(), value.ToString());
        // the rows in any order (the default read expression orders by "ID", which MySQL reads as a string)
        return ((System.Collections.IEnumerable)value.Value!).Cast<object?>().Select(v => v?.ToString()).Order().ToArray();
    }

    private static void WriteColumn(ProjectHost project, string table, string column, object value)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock();
        Assert.False(lck.WriteNodeValues(new CodabixWriteNodeValueTuple(lck.FindNode($"{ChannelPath}/Tables/{table}/ColumnsSet/{column}")!, new CodabixNodeValue(value))).Single()!.Value.IsBad());
    }

    /// <summary>Browse Tables and Browse Columns make the nodes of a table; its rows are their values; a value written to them is a new row.</summary>
    private static async Task BrowseReadAndWriteAsync(ProjectHost project)
    {
        await RunMethodAsync(project, ChannelPath + "/Browse");
        await RunMethodAsync(project, ChannelPath + "/Tables/people/Browse");
        Assert.Equal(new[] { "anna", "ben", "carl" }, ReadColumn(project, "people", "name"));
        Assert.Equal(new[] { "31", "42", "53" }, ReadColumn(project, "people", "age"));

        WriteColumn(project, "people", "name", new[] { "dora" });
        Assert.Equal(new[] { "anna", "ben", "carl", "dora" }, ReadColumn(project, "people", "name"));
    }

    private const string PeopleRows = "INSERT INTO people (name, age) VALUES ('anna', 31), ('ben', 42), ('carl', 53)";

    /// <summary>
    /// Switched on without a licence volume the channel does not connect: its status and its methods say why. A browsed table
    /// loads again after a restart.
    /// </summary>
    [Fact]
    public async Task SQLiteFile_TableRowsAreNodeValues_AndAWrittenValueIsANewRow_NotWithoutLicenceVolume()
    {
        using var project = new ProjectHost();
        var file = Path.Combine(project.Directory, "plant.db");
        using (var connection = new SQLiteConnection("Data Source=" + file))
            Execute(connection, "CREATE TABLE people (ID INTEGER PRIMARY KEY, name TEXT, age INTEGER); " + PeopleRows);
        project.Start();
        var channel = StartChannel(project, 4, "", 0, file, "", "", licensed: false);
        await project.SwitchOnWithoutLicenceAsync(channel);
        var refusal = await Assert.ThrowsAnyAsync<Exception>(() => RunMethodAsync(project, ChannelPath + "/Browse"));
        Assert.Contains("Free-use license exceeded", refusal.ToString());
        channel.Stop();

        StartLicensedWorker(channel);
        await BrowseReadAndWriteAsync(project);

        // the browsed table (its fixed members Settings, Columns, ColumnsSet) loads again with the program
        project.Restart();
        Assert.DoesNotContain("Failed to post initialize plugin \"Codabix.SqlExchangePlugin", project.ReadServiceLog());
    }

    [MySqlFact]
    public async Task MariaDB_TableRowsAreNodeValues_AProcedureRunsByNodeCommand_AndAWrongPasswordFails()
    {
        var (host, port, user, password) = MySqlEngineTests.Server!.Value;
        var database = "codabix_sqlx_" + Guid.NewGuid().ToString("N")[..12];
        var server = new MySqlConnectionStringBuilder { Server = host, Port = (uint)port, UserID = user, Password = password }.ConnectionString;
        using (var connection = new MySqlConnection(server))
            Execute(connection, $"CREATE DATABASE {database}; USE {database}; CREATE TABLE people (ID INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(40), age INT); {PeopleRows};"
                + " CREATE PROCEDURE older(IN years INT, OUT total INT) SELECT SUM(age) + years * COUNT(*) INTO total FROM people;");
        try
        {
            using var project = new ProjectHost();
            project.Start();
            StartChannel(project, 0, host, port, database, user, password);

            await BrowseReadAndWriteAsync(project);

            await RunMethodAsync(project, ChannelPath + "/BrowseProcedures");
            using (var lck = project.GetService<ICodabixNodeService>().EnterLock())
                lck.WriteNodeValues(new CodabixWriteNodeValueTuple(lck.FindNode(ChannelPath + "/Procedures/older/In/years")!, new CodabixNodeValue(1L)));
            await RunMethodAsync(project, ChannelPath + "/Procedures/older");
            using (var lck = project.GetService<ICodabixNodeService>().EnterLock())
                Assert.Equal(31L + 42 + 53 + 4 /* 4 rows with dora */, Convert.ToInt64(lck.ReadNodeValues(new[] { lck.FindNode(ChannelPath + "/Procedures/older/Out/total")! }, null).Single().Value));
        }
        finally
        {
            using var connection = new MySqlConnection(server);
            Execute(connection, $"DROP DATABASE {database}");
        }

        using (var project = new ProjectHost())
        {
            project.Start();
            StartChannel(project, 0, host, port, database, user, password + "x");
            var error = await Assert.ThrowsAnyAsync<Exception>(() => RunMethodAsync(project, ChannelPath + "/Browse"));
            Assert.Contains("Access denied", error.ToString());
        }
    }

    /// <summary>A function with an INT parameter is browsed with its In node (an Int32) and its Out node; called, its result lands in the Out node.</summary>
    [PostgresFact]
    public async Task PostgreSQL_TableRowsAreNodeValues_AWrittenValueIsANewRow_AndAFunctionsResultLandsInItsOutNode()
    {
        var (host, port, user, password) = Postgres!.Value;
        var database = "codabix_sqlx_" + Guid.NewGuid().ToString("N")[..12];
        var server = new NpgsqlConnectionStringBuilder { Host = host, Port = port, Username = user, Password = password, Database = "postgres", Pooling = false };
        using (var connection = new NpgsqlConnection(server.ConnectionString))
            Execute(connection, $"CREATE DATABASE {database}");
        try
        {
            using (var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(server.ConnectionString) { Database = database }.ConnectionString))
                Execute(connection, "CREATE TABLE people (\"ID\" SERIAL PRIMARY KEY, name VARCHAR(40), age INT); " + PeopleRows
                    + "; CREATE FUNCTION double_it(x INT) RETURNS INT AS 'SELECT x * 2' LANGUAGE SQL");
            using var project = new ProjectHost();
            project.Start();
            StartChannel(project, 5, host, port, database, user, password);

            await BrowseReadAndWriteAsync(project);

            await RunMethodAsync(project, ChannelPath + "/BrowseProcedures");
            using (var lck = project.GetService<ICodabixNodeService>().EnterLock())
                Assert.False(lck.WriteNodeValues(new CodabixWriteNodeValueTuple(lck.FindNode(ChannelPath + "/Functions/double_it/In/x")!, new CodabixNodeValue(21))).Single()!.Value.IsBad());
            await RunMethodAsync(project, ChannelPath + "/Functions/double_it");
            using (var lck = project.GetService<ICodabixNodeService>().EnterLock())
                Assert.Equal(42, lck.ReadNodeValues(new[] { lck.FindNode(ChannelPath + "/Functions/double_it/Out/ReturnValue")! }, null).Single().Value);
        }
        finally
        {
            using var connection = new NpgsqlConnection(server.ConnectionString);
            Execute(connection, $"DROP DATABASE {database} WITH (FORCE)");
        }
    }
}
