using Codabix.Configuration;
using Codabix.Engine;
using Codabix.Plugin;

namespace Codabix.Tests.Engine;

[Collection(EngineCollection.Name)]
public class EngineProjectTests
{
    private static ICodabixNode CreateValueNode(ICodabixNodeLock lck, ICodabixNode parent, string name, CodabixTypeCode typeCode,
        CodabixNodeHistoryOptions historyOptions = CodabixNodeHistoryOptions.Inactive) =>
        lck.CreateNode(new CodabixNodeStructure
        {
            ParentIdentifier = parent.Identifier, Name = name, Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(typeCode), HistoryOptions = historyOptions,
        });

    [Fact]
    public void NewProject_GetsItsSettingsAndDatabases_StartsAndStops()
    {
        using var project = new ProjectHost();
        project.Start();

        foreach (var file in new[] { "project.cbxproj", "project.cbxkeys", "codabixdb.db", "codabixhistorydb.db", "~lock" })
            Assert.True(File.Exists(Path.Combine(project.Directory, file)), file);
        Assert.Contains(project.Log, l => l.Message == "Codabix engine runtime started.");
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock())
        {
            var nodes = lck.FindNode("/Nodes")!;
            Assert.Equal(CodabixSystemNodeIdentifiers.MainNode, nodes.Identifier.Global);
            Assert.Equal(new[] { "System", "Devices", "Exchange", "Interfaces", "Extensions", "Plugins" }, nodes.Children.Select(n => n.Name));
        }

        project.Stop();
        Assert.False(File.Exists(Path.Combine(project.Directory, "~lock")));
        Assert.Contains(project.Log, l => l.Message == "Codabix engine runtime stopped.");
    }

    [Fact]
    public void WithoutLicence_TheEngineLogsALicenceError_StartsAndTellsThePluginsTheyAreInTheGracePeriod()
    {
        using var project = new ProjectHost();
        project.Start();

        Assert.Contains(project.Log, l => l.Category == CodabixRuntimeLogCategory.Critical && l.Message.StartsWith("LICENSE ERROR: No valid licence code is installed."));
        var plugin = Assert.Single(CodabixPluginManager.GetProviders<ICodabixPlugin>(), p => p.GetType().Name == "DemoDataContinuousPlugin");
        Assert.True(plugin.Host.EngineLicenseIsInGracePeriod);
        Assert.Equal(CodabixPluginState.Started, plugin.State);

        // within the grace period the licence test passes, so node values are read
        CodabixEngine.TestLicense();
        using var lck = project.GetService<ICodabixNodeService>().EnterLock();
        Assert.Single(lck.ReadNodeValues(new[] { lck.FindNode("/device/demo/DemoDataContinuous/continuousDataInt")! }, null));
    }

    [Fact]
    public void Nodes_CreatedWrittenMovedAndDeleted_AreReadBack_AlsoAfterARestart()
    {
        using var project = new ProjectHost();
        project.Start();
        var timestamp = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            var plant = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Plant", Type = CodabixNodeType.Folder });
            var temperature = CreateValueNode(lck, plant, "Temperature", CodabixTypeCode.Double);
            var state = CreateValueNode(lck, plant, "State", CodabixTypeCode.String);
            var removed = CreateValueNode(lck, plant, "Removed", CodabixTypeCode.Int32);

            var statuses = lck.WriteNodeValues(
                new CodabixWriteNodeValueTuple(temperature, new CodabixNodeValue(21.5, timestamp)),
                new CodabixWriteNodeValueTuple(state, new CodabixNodeValue("off", new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, "sensor lost"))));
            Assert.All(statuses, s => Assert.False(s!.Value.IsBad()));
            Assert.Equal(21.5, lck.ReadNodeValues(new[] { temperature }, null)[0].Value);

            lck.MoveNodes(new[] { state }, temperature);
            Assert.Equal(CodabixDeleteNodeResult.OK, lck.DeleteNode(removed.Identifier));
            Assert.True(removed.IsDetached);
        }

        project.Restart();

        using (var lck = project.GetService<ICodabixNodeService>().EnterLock())
        {
            var plant = lck.FindNode("/Nodes/Plant")!;
            Assert.Equal(new[] { "State", "Temperature" }, plant.Children.Select(n => n.Name));
            var values = lck.ReadNodeValues(plant.Children, null);
            Assert.Equal(("off", CodabixNodeValueStatusCode.Bad, "sensor lost"), ((string)values[0].Value!, values[0].Status.StatusCode, values[0].Status.StatusText));
            Assert.Equal((21.5, timestamp), ((double)values[1].Value!, values[1].Timestamp));
            Assert.Equal(CodabixTypeCode.Double, plant.Children[1].ValueType.TypeCode);
        }
    }

    /// <summary>
    /// A timer started under a held lock carries the holder's execution flow but runs on another thread: it does not hold the
    /// lock (it would use the session beside its holder), neither while the holder holds it nor after it released it.
    /// </summary>
    [Fact]
    public void ATimerStartedUnderALock_DoesNotHoldIt()
    {
        using var project = new ProjectHost();
        project.Start();
        var nodeService = project.GetService<ICodabixNodeService>();
        var seen = new System.Collections.Concurrent.BlockingCollection<bool>();
        using (var lck = nodeService.EnterLock())
        using (new Timer(_ => seen.Add(nodeService.CurrentNodeLock != null), null, 0, 200))
        {
            Assert.False(seen.Take());
            Assert.Same(lck, nodeService.CurrentNodeLock);
            lck.Dispose();
            Assert.False(seen.Take());
        }
    }

    /// <summary>
    /// An awaited lock stays its holder's where the holder goes on on another thread (after an await, or as the lock was
    /// acquired): the holder's nested lock does not wait for it.
    /// </summary>
    [Fact(Timeout = 60_000)]
    public async Task AnAwaitedLock_IsHeldByItsHolderAfterAnAwait()
    {
        using var project = new ProjectHost();
        project.Start();
        var nodeService = project.GetService<ICodabixNodeService>();
        using var lck = await nodeService.EnterLockAsync(CodabixNodeLockMode.Write);
        await Task.Yield();
        using (nodeService.EnterLock())
        {
            Assert.Same(lck, nodeService.CurrentNodeLock);
        }
    }

    [Theory]
    [InlineData(CodabixHistoryValueMode.Default, CodabixHistoryValueMode.TablePerNode)]
    [InlineData(CodabixHistoryValueMode.TablePerNode, CodabixHistoryValueMode.Default)]
    public void HistoryValues_WrittenOnValueChanges_AreReadForATimeRange_AlsoAfterTheHistoryModeChanged(CodabixHistoryValueMode mode, CodabixHistoryValueMode nextMode)
    {
        using var project = new ProjectHost(settings => settings.HistoryValueMode = mode);
        project.Start();
        var now = DateTime.UtcNow;
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            var counter = CreateValueNode(lck, lck.FindNode("/Nodes")!, "Counter", CodabixTypeCode.Int32, CodabixNodeHistoryOptions.ValueChange);
            CreateValueNode(lck, lck.FindNode("/Nodes")!, "Untracked", CodabixTypeCode.Int32);
            foreach (var (value, secondsAgo) in new[] { (1, 40), (2, 30), (2, 20), (3, 10) })
                lck.WriteNodeValues(new CodabixWriteNodeValueTuple(counter, new CodabixNodeValue(value, now.AddSeconds(-secondsAgo))));
        }

        IEnumerable<(object?, DateTime)> ReadHistory(string path, DateTime? startTime = null)
        {
            var nodeService = project.GetService<ICodabixNodeService>();
            using var lck = nodeService.EnterLock();
            return nodeService.ReadNodeHistoryValues(lck.FindNode(path)!, startTime, now).Select(v => (v.Value, v.Timestamp)).ToList();
        }

        // the value 2 written again is no change; the range leaves out the first value
        var inRange = new (object?, DateTime)[] { (2, now.AddSeconds(-30)), (3, now.AddSeconds(-10)) };
        Assert.True(SpinWait.SpinUntil(() => ReadHistory("/Nodes/Counter", now.AddSeconds(-35)).SequenceEqual(inRange), TimeSpan.FromSeconds(10)));
        Assert.Equal(3, ReadHistory("/Nodes/Counter").Count());
        Assert.Empty(ReadHistory("/Nodes/Untracked"));

        project.Stop();
        var settings = CodabixProjectSettings.LoadFromDirectory(project.Directory);
        settings.HistoryValueMode = nextMode;
        CodabixProjectSettings.SaveToDirectory(project.Directory, settings);
        project.Start();

        Assert.Equal(inRange, ReadHistory("/Nodes/Counter", now.AddSeconds(-35)));
    }

    /// <summary>
    /// One write of more history values than the history buffer holds waits for the history writer, which takes them all.
    /// (Should the write hang, the project is left running: its stop would wait for the write's lock.)
    /// </summary>
    [Fact]
    public void HistoryValues_MoreThanTheBufferHolds_AreWritten()
    {
        var project = new ProjectHost(settings => settings.HistoryBufferCapacity = 2);
        project.Start();
        var nodeService = project.GetService<ICodabixNodeService>();
        var write = Task.Run(() =>
        {
            using var lck = nodeService.EnterLock(CodabixNodeLockMode.Write);
            var nodes = new[] { "A", "B", "C" }.Select(name => CreateValueNode(lck, lck.FindNode("/Nodes")!, name, CodabixTypeCode.Int32, CodabixNodeHistoryOptions.ValueChange)).ToList();
            lck.WriteNodeValues(nodes.Select(node => new CodabixWriteNodeValueTuple(node, new CodabixNodeValue(7, DateTime.UtcNow))).ToArray());
        });
        Assert.True(write.Wait(TimeSpan.FromSeconds(30)));

        Assert.True(SpinWait.SpinUntil(() =>
        {
            using var lck = nodeService.EnterLock();
            return nodeService.ReadNodeHistoryValues(lck.FindNode("/Nodes/C")!, null, DateTime.UtcNow.AddMinutes(1)).Count() == 1;
        }, TimeSpan.FromSeconds(10)));
        project.Dispose();
    }

    [Fact]
    public void Users_CreatedWithAPassword_AreVerified_AWrongPasswordIsRefused_AndTheAdminPasswordIsReset()
    {
        using var project = new ProjectHost();
        project.Start();
        var users = project.GetService<ICodabixUserService>();
        var id = users.CreateUser(new CodabixUserStructure { FirstName = "Ada", LastName = "Lovelace", LoginName = "ada", LoginPassword = "An4lytical!" });

        project.Restart();

        users = project.GetService<ICodabixUserService>();
        var ada = Assert.Single(users.GetUsers(queryUsername: "ada").Users);
        Assert.Equal((id, "Ada"), (ada.Id, ada.FirstName));
        Assert.True(ada.VerifyLoginPassword("An4lytical!"));
        Assert.False(ada.VerifyLoginPassword("an4lytical!"));

        Assert.True(users.VerifyAdminLoginName("admin"));
        Assert.True(users.GetAdminLoginPasswordVerification()("admin"));
        CodabixEngine.ResetAdminPassword("N3w-admin");
        var verifyAdmin = users.GetAdminLoginPasswordVerification();
        Assert.False(verifyAdmin("admin"));
        Assert.True(verifyAdmin("N3w-admin"));

        users.DeleteUser(id);
        Assert.Empty(users.GetUsers(queryUsername: "ada").Users);
    }

    [Fact]
    public void DemoDataPlugin_CreatesItsNodesInTheTree_AndWritesTheirValues()
    {
        using var project = new ProjectHost();
        project.Start();

        ICodabixNode Find(string path)
        {
            using var lck = project.GetService<ICodabixNodeService>().EnterLock();
            return lck.FindNode(path)!;
        }

        var intNode = Find("/device/demo/DemoDataContinuous/continuousDataInt");
        var inverseNode = Find("/device/demo/InverserCounutousDemoDevice/layer/continuousDataInverse");
        var blobNode = Find("/device/ioThroughputDemoDevice");
        Assert.True(SpinWait.SpinUntil(() => intNode.Value?.Value != null && inverseNode.Value?.Value != null && blobNode.Value?.Value != null, TimeSpan.FromSeconds(10)));
        Assert.InRange((int)intNode.Value!.Value!, -20, 90);
        Assert.InRange((int)inverseNode.Value!.Value!, 10, 110);
        Assert.Equal("application/x-sem", ((CodabixBlob)blobNode.Value!.Value!).MediaType);

        // started again, the plugin finds its nodes
        project.Restart();
        using var lck = project.GetService<ICodabixNodeService>().EnterLock();
        Assert.Single(lck.RootNode.Children, n => n.Name == "device");
        Assert.Equal(intNode.Identifier.Global, lck.FindNode("/device/demo/DemoDataContinuous/continuousDataInt")!.Identifier.Global);
    }
}
