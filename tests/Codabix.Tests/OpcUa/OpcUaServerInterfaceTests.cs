using Codabix.Tests.Engine;
using Opc.UaFx;
using Opc.UaFx.Client;

namespace Codabix.Tests.OpcUa;

/// <summary>
/// The OPC UA server interface of the running program: its default channel "OPC UA Server 1" serves the node tree on
/// port 4840 (the stand-in's server, which a client of the stand-in in this process reaches), with the user groups' access.
/// </summary>
[Collection(EngineCollection.Name)]
public class OpcUaServerInterfaceTests
{
    private const string Address = "opc.tcp://localhost:4840";

    /// <summary>Polls until the probe gives a value (at most 15 s).</summary>
    internal static T WaitFor<T>(Func<T?> probe, string what)
    {
        for (var i = 0; i < 300; i++)
        {
            try
            {
                if (probe() is { } result && !Equals(result, false))
                    return result;
            }
            catch (OpcException)
            {
            }

            Thread.Sleep(50);
        }

        throw new TimeoutException(what);
    }

    /// <summary>Creates /Nodes/Plant/Setpoint (Int32, with history) and the group "Operators" (access to Plant and read access to the DemoData value) holding the given users.</summary>
    private static ICodabixNode CreatePlant(ProjectHost project, CodabixUserGroupAccessType access, params long[] userIds)
    {
        ICodabixNode plant, setpoint, demo;
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            plant = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Plant", Type = CodabixNodeType.Folder });
            setpoint = lck.CreateNode(new CodabixNodeStructure
            {
                ParentIdentifier = plant.Identifier, Name = "Setpoint", Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(CodabixTypeCode.Int32),
                HistoryOptions = CodabixNodeHistoryOptions.ValueChange,
            });
            demo = lck.FindNode("/device/demo/DemoDataContinuous/continuousDataInt")!;
        }

        var users = project.GetService<ICodabixUserService>();
        var operators = users.CreateUserGroup(new CodabixUserGroupStructure { Name = "Operators", AccessType = access });
        var viewers = users.CreateUserGroup(new CodabixUserGroupStructure { Name = "Viewers", AccessType = CodabixUserGroupAccessType.Read });
        users.AddNodeUserGroup(new[] { (operators, plant.Identifier.Local), (viewers, demo.Identifier.Local) });
        users.AddUserUserGroup(userIds.SelectMany(id => new[] { (operators, id), (viewers, id) }));
        return setpoint;
    }

    private static long AnonymousUserId(ProjectHost project) =>
        project.GetService<ICodabixUserService>().GetUsers(queryOnlyAnonymousUser: true).Users.Single(u => u.IsAnonymousUser).Id;

    [Fact]
    public void Server_MirrorsTheNodeTree_ServesReadsWritesMonitoredItemsAndHistory()
    {
        using var project = new ProjectHost();
        project.Start();
        project.Restart();
        Assert.DoesNotContain("Failed to post initialize plugin \"Codabix.OpcUaServerInterfacePlugin", project.ReadServiceLog());
        var setpoint = CreatePlant(project, CodabixUserGroupAccessType.ReadWrite, AnonymousUserId(project));

        using var client = new OpcClient(Address);
        WaitFor(() => { client.Connect(); return client.BrowseNode(OpcObjectTypes.ObjectsFolder).Count == 1; }, "the server");
        var root = Assert.Single(client.BrowseNode(OpcObjectTypes.ObjectsFolder));
        Assert.Equal("ns=2;s=Codabix", root.Id.ToString());

        // the tree shows the nodes the groups give access to (and the folders above them), created after the start too
        WaitFor(() => client.BrowseNode(root.Id).Select(n => n.DisplayName).SequenceEqual(new[] { "Nodes", "device" }), "the groups' folders");
        var plant = WaitFor(() => client.BrowseNode("ns=2;s=Codabix/Nodes").SingleOrDefault(n => n.Name.Value == "Plant"), "Plant");
        Assert.Equal(new[] { "Setpoint" }, client.BrowseNode(plant.Id).Select(n => n.DisplayName));
        Assert.DoesNotContain(client.BrowseNode("ns=2;s=Codabix/Nodes"), n => n.Name.Value == "System");

        // a DemoData value is read from the device
        var demo = client.ReadNode("ns=2;s=Codabix/device/demo/DemoDataContinuous/continuousDataInt");
        Assert.Equal(OpcStatusCode.Good, demo.Status);
        Assert.IsType<int>(demo.Value);

        // a monitored item gets the values written, through OPC UA and in the node tree
        var changes = new System.Collections.Concurrent.BlockingCollection<object?>();
        Assert.Equal(OpcStatusCode.Good, client.SubscribeNodes().AddMonitoredItem("ns=2;s=Codabix/Nodes/Plant/Setpoint", 100, (id, value) => changes.Add(value.Value)));
        Assert.Equal(OpcStatusCode.Good, client.WriteNode("ns=2;s=Codabix/Nodes/Plant/Setpoint", 42));
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock())
            Assert.Equal(42, lck.ReadNodeValues(new[] { setpoint }, null)[0].Value);
        Assert.True(changes.TryTake(out var change, 10000));
        Assert.Equal(42, change);
        Assert.Equal(42, client.ReadNode("ns=2;s=Codabix/Nodes/Plant/Setpoint").Value);

        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            lck.WriteNodeValues(new CodabixWriteNodeValueTuple(setpoint, new CodabixNodeValue(43)));
        Assert.True(changes.TryTake(out change, 10000));
        Assert.Equal(43, change);

        // history: read from the node's history, not written
        var history = WaitFor(() => client.ReadNodeHistory("ns=2;s=Codabix/Nodes/Plant/Setpoint", DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1)).Select(v => v.Value).ToList() is { Count: 2 } values ? values : null, "the history");
        Assert.Equal(new object[] { 42, 43 }, history);
        Assert.Equal(OpcStatusCode.BadNotSupported, Assert.Single(client.UpdateNodeHistory("ns=2;s=Codabix/Nodes/Plant/Setpoint", new OpcValueCollection { new OpcValue(1) })));

        // a deleted node leaves the address space
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            lck.DeleteNode(setpoint.Identifier);
        WaitFor(() => client.BrowseNode(plant.Id).Count == 0, "the deletion");
        Assert.Equal(OpcStatusCode.BadNodeIdUnknown, client.ReadNode("ns=2;s=Codabix/Nodes/Plant/Setpoint").Status);
    }

    [Fact]
    public void Server_GivesEachUserTheAccessOfItsGroups()
    {
        using var project = new ProjectHost();
        project.Start();
        var users = project.GetService<ICodabixUserService>();
        var reader = users.CreateUser(new CodabixUserStructure { FirstName = "Rea", LastName = "Der", LoginName = "reader", LoginPassword = "read-1" });
        users.CreateUser(new CodabixUserStructure { FirstName = "Out", LastName = "Sider", LoginName = "outsider", LoginPassword = "out-1" });
        CreatePlant(project, CodabixUserGroupAccessType.Read, reader);

        // the group's reader reads but may not write
        using var client = new OpcClient(Address) { UserIdentity = new OpcClientIdentity("reader", "read-1") };
        WaitFor(() => { client.Connect(); return client.ReadNode("ns=2;s=Codabix/Nodes/Plant/Setpoint").Status == OpcStatusCode.Good; }, "the reader's access");
        Assert.Equal(OpcStatusCode.BadUserAccessDenied, client.WriteNode("ns=2;s=Codabix/Nodes/Plant/Setpoint", 5));

        // a user outside the groups and the anonymous user see nothing of it
        foreach (var identity in new[] { new OpcClientIdentity("outsider", "out-1"), null })
        {
            using var other = new OpcClient(Address) { UserIdentity = identity };
            other.Connect();
            Assert.Empty(other.BrowseNode("ns=2;s=Codabix"));
            Assert.Equal(OpcStatusCode.BadNodeIdUnknown, other.ReadNode("ns=2;s=Codabix/Nodes/Plant/Setpoint").Status);
        }

        // a wrong password is refused at login
        using var wrong = new OpcClient(Address) { UserIdentity = new OpcClientIdentity("reader", "wrong") };
        Assert.Equal(OpcStatusCode.BadIdentityTokenRejected, Assert.Throws<OpcException>(wrong.Connect).Code);
    }

    [Fact]
    public async Task Channel_SwitchedOffAndOn_ServesAtItsEditedPort()
    {
        using var project = new ProjectHost();
        project.Start();
        ICodabixNode Node(string path)
        {
            using var lck = project.GetService<ICodabixNodeService>().EnterLock();
            return lck.FindNode("/Nodes/Interfaces/OPC UA Server Interface/Channels/" + path)!;
        }

        using var client = new OpcClient(Address);
        WaitFor(() => { client.Connect(); return client.BrowseNode(OpcObjectTypes.ObjectsFolder).Count == 1; }, "the server");

        // a second channel on the port in use is refused, as a bound port refuses it
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = Node("").Identifier, Name = "OPC UA Server 2", Type = CodabixNodeType.Folder });
        await project.WriteValueAsync(Node("OPC UA Server 2/Control/IsActive"), true);
        await ProjectHost.WaitForAsync(() => project.ReadValue(Node("OPC UA Server 2/Status/Code")) is -1);
        Assert.Equal("The port 4840 is already in use.", project.ReadValue(Node("OPC UA Server 2/Status/Text")));

        // the port written to the settings node is the one the channel serves at when switched off and on
        var port = ProjectHost.GetFreePort();
        await project.WriteValueAsync(Node("OPC UA Server 1/Settings/Application/Port"), port);
        await project.WriteValueAsync(Node("OPC UA Server 1/Control/IsActive"), false);
        await ProjectHost.WaitForAsync(() => project.ReadValue(Node("OPC UA Server 1/Status/Text")) is "");
        await project.WriteValueAsync(Node("OPC UA Server 1/Control/IsActive"), true);
        await ProjectHost.WaitForAsync(() => project.ReadValue(Node("OPC UA Server 1/Status/Text")) is string text && text.EndsWith($":{port}/"));
        using var edited = new OpcClient($"opc.tcp://localhost:{port}");
        edited.Connect();
        Assert.Single(edited.BrowseNode(OpcObjectTypes.ObjectsFolder));
    }
}
