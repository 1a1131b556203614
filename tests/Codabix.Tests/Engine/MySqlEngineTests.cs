using Codabix.Configuration;
using MySqlConnector;

namespace Codabix.Tests.Engine;

/// <summary>
/// A test against the MariaDB/MySQL server named by CODABIX_TEST_MYSQL_HOST, _PORT, _USER and _PASSWORD (.ci/run starts one);
/// skipped when they are not set.
/// </summary>
public sealed class MySqlFactAttribute : FactAttribute
{
    public MySqlFactAttribute()
    {
        if (MySqlEngineTests.Server == null)
        {
            this.Skip = "No MySQL server: CODABIX_TEST_MYSQL_HOST, _PORT, _USER and _PASSWORD are not set.";
        }
    }
}

[Collection(EngineCollection.Name)]
public class MySqlEngineTests
{
    internal static readonly (string Host, int Port, string User, string Password)? Server = GetServer("MYSQL");

    /// <summary>The server named by CODABIX_TEST_&lt;name&gt;_HOST, _PORT, _USER and _PASSWORD, or null when they are not set.</summary>
    internal static (string, int, string, string)? GetServer(string name)
    {
        var values = new[] { "HOST", "PORT", "USER", "PASSWORD" }.Select(part => System.Environment.GetEnvironmentVariable($"CODABIX_TEST_{name}_{part}")).ToArray();
        return values.Any(string.IsNullOrEmpty) ? null : (values[0]!, int.Parse(values[1]!), values[2]!, values[3]!);
    }

    [MySqlFact]
    public void MySqlProject_CreatesItsDatabases_AndKeepsNodesHistoryAndUsers()
    {
        var (host, port, user, password) = Server!.Value;
        var database = "codabix_test_" + Guid.NewGuid().ToString("N")[..12];
        try
        {
            using var project = new ProjectHost(settings =>
            {
                settings.DatabaseMode = CodabixDatabaseMode.MySQL;
                (settings.SqlHostname, settings.SqlPort, settings.SqlUsername, settings.SqlPassword) = (host, port, user, password);
                (settings.SqlDatabaseName, settings.SqlHistoryDatabaseName) = (database, database + "_history");
            });
            project.Start();
            Assert.Contains(project.Log, l => l.Message == "Codabix engine runtime started.");
            Assert.False(File.Exists(Path.Combine(project.Directory, "codabixdb.db")));

            var now = DateTime.UtcNow;
            using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            {
                var level = lck.CreateNode(new CodabixNodeStructure
                {
                    ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Level", Type = CodabixNodeType.Value,
                    ValueType = CodabixType.GetType(CodabixTypeCode.Double), HistoryOptions = CodabixNodeHistoryOptions.ValueChange,
                });
                lck.WriteNodeValues(new CodabixWriteNodeValueTuple(level, new CodabixNodeValue(0.25, now.AddSeconds(-20))));
                lck.WriteNodeValues(new CodabixWriteNodeValueTuple(level, new CodabixNodeValue(0.75, now.AddSeconds(-10))));
            }

            var id = project.GetService<ICodabixUserService>().CreateUser(new CodabixUserStructure { FirstName = "Grace", LastName = "Hopper", LoginName = "grace", LoginPassword = "C0b0l!" });

            project.Restart();

            var nodeService = project.GetService<ICodabixNodeService>();
            using (var lck = nodeService.EnterLock())
            {
                var level = lck.FindNode("/Nodes/Level")!;
                Assert.Equal(0.75, level.Value!.Value);
                Assert.Equal(new object?[] { 0.25, 0.75 }, nodeService.ReadNodeHistoryValues(level, now.AddMinutes(-1), now).Select(v => v.Value));
            }

            var grace = Assert.Single(project.GetService<ICodabixUserService>().GetUsers(queryUsername: "grace").Users);
            Assert.Equal(id, grace.Id);
            Assert.True(grace.VerifyLoginPassword("C0b0l!"));
            Assert.False(grace.VerifyLoginPassword("cobol"));
        }
        finally
        {
            using var connection = new MySqlConnection(new MySqlConnectionStringBuilder { Server = host, Port = (uint)port, UserID = user, Password = password }.ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = $"DROP DATABASE IF EXISTS `{database}`; DROP DATABASE IF EXISTS `{database}_history`;";
            command.ExecuteNonQuery();
        }
    }
}
