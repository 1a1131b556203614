using System.Net;
using Codabix.Configuration;
using Codabix.Tests.Engine;
using Codabix.Tests.Http;
using Newtonsoft.Json.Linq;

namespace Codabix.Tests.Script;

/// <summary>
/// The script interface plugin in the running program: scripts saved in the project's script store (the engine's
/// ICodabixScriptService) run in their own JavaScript sessions.
/// </summary>
[Collection(EngineCollection.Name)]
public class ScriptInterfaceTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    /// <summary>Waits for a runtime log message that contains a text.</summary>
    internal sealed class LogWaiter : ICodabixRuntimeLogListener, IDisposable
    {
        private readonly List<(string Text, TaskCompletionSource<string> Seen)> waits = new();

        public LogWaiter() => CodabixRuntimeLog.AddLogListener(this);

        public Task<string> WaitFor(string text)
        {
            var seen = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (this.waits)
            {
                this.waits.Add((text, seen));
            }
            return seen.Task.WaitAsync(Timeout);
        }

        public void Log(string text, CodabixRuntimeLogCategory category, DateTime logDate)
        {
            lock (this.waits)
            {
                foreach (var wait in this.waits.Where(w => text.Contains(w.Text)))
                {
                    wait.Seen.TrySetResult(text);
                }
            }
        }

        public bool CanLog(CodabixRuntimeLogCategory category) => true;

        public void Dispose() => CodabixRuntimeLog.RemoveLogListener(this);
    }

    private static long SaveScript(ProjectHost project, string name, string source) =>
        project.GetService<ICodabixScriptService>().CreateScript(new CodabixScriptStructure { Name = name, Enabled = true, SourceScript = source, CompiledScript = source });

    [Fact]
    public async Task Script_Runs_ItsLoggingIsInTheRuntimeLog_ASyntaxErrorIsReportedAndTheOtherScriptsKeepRunning()
    {
        using var log = new LogWaiter();
        using var project = new ProjectHost();
        project.Start();

        var logged = log.WaitFor("Script 'Hello': hello from 3");
        var failed = log.WaitFor("Script 'Broken' failed:");
        var ticked = log.WaitFor("Script 'Ticker': tick 2");
        SaveScript(project, "Broken", "var x = ;");
        SaveScript(project, "Hello", "logger.log('hello from ' + (1 + 2));");
        SaveScript(project, "Ticker", "var n = 0; var t = timer.setInterval(function () { logger.log('tick ' + (++n)); if (n == 2) timer.clearInterval(t); }, 50);");

        Assert.Contains("hello from 3", await logged);
        Assert.Contains("Broken", await failed);
        Assert.Contains("tick 2", await ticked);
    }

    [Fact]
    public async Task ScriptSavedThroughTheConfigurator_Runs()
    {
        using var log = new LogWaiter();
        using var project = new RunningProject().Start();
        using var socket = await project.ConnectAsync("syncer");
        await socket.ReceiveJsonAsync();

        // as the configurator does: the new script's record, then its source from the script editor
        var ran = log.WaitFor("Script 'Saved': saved and run");
        var created = await EngineHttpTests.RequestAsync(socket, 1, new JObject { ["action"] = "save", ["datasource"] = new JObject { ["name"] = "Script", ["mode"] = "edit" },
            ["data"] = new JObject { ["name"] = "Saved", ["scriptstate"] = 1, ["scripttemplate"] = 0 } });
        var id = (long?)created["Data"]?["result"]?["id"] ?? throw new Exception(created.ToString());
        await EngineHttpTests.RequestAsync(socket, 2, new JObject { ["action"] = "save", ["datasource"] = new JObject { ["name"] = "Script", ["mode"] = "script", ["objectid"] = id },
            ["data"] = new JObject { ["id"] = id, ["scriptobject"] = new JObject { ["source"] = "logger.log('saved and run');" } } });
        await ran;
    }

    [Fact]
    public async Task Script_WritesReadsAndListsFilesThroughTheFileModule()
    {
        using var log = new LogWaiter();
        using var project = new ProjectHost();
        project.Start();

        var done = log.WaitFor("Script 'Files': done ");
        SaveScript(project, "Files", $$"""
            var dir = '{{Path.Combine(project.Directory, "files")}}', file = dir + '/a.txt', lines = [];
            function readAll(reader) {
                return reader.readLineAsync().then(function (line) {
                    if (line === null) return reader.closeAsync();
                    lines.push(line);
                    return readAll(reader);
                });
            }
            io.file.createDirectoryAsync(dir)
                .then(function () { return io.file.writeAllTextAsync(file, 'first\nsecond'); })
                .then(function () { return io.file.openWriterAsync(file, true); })
                .then(function (writer) { return writer.writeLineAsync('', 'third').then(function () { return writer.closeAsync(); }); })
                .then(function () { return io.file.openReaderAsync(file); })
                .then(readAll)
                .then(function () { return io.file.writeAllBytesAsync(dir + '/b.bin', [0, 200, 255]); })
                .then(function () { return io.file.readAllBytesAsync(dir + '/b.bin'); })
                .then(function (bytes) { lines.push(bytes.join(',')); return io.file.listFilesAsync(dir); })
                .then(function (files) { logger.log('done ' + lines.join('|') + ' in ' + files.length + ' files'); },
                      function (e) { logger.log('done with an error: ' + e.message); });
            """);
        Assert.EndsWith("done first|second|third|0,200,255 in 2 files", await done);
        Assert.Equal(new byte[] { 0, 200, 255 }, File.ReadAllBytes(Path.Combine(project.Directory, "files", "b.bin")));
    }

    [Fact]
    public async Task Script_SubscribesANode_ItsReaderIsToldOfTheSubscription_UntilTheScriptUnsubscribes()
    {
        using var log = new LogWaiter();
        using var project = new ProjectHost();
        project.Start();
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            CreateValueNode(lck, lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Plant", Type = CodabixNodeType.Folder }), "Level");

        var subscribed = log.WaitFor("Script 'Subscriber': subscribed");
        var created = log.WaitFor("Script 'Subscriber': created Level");
        var removed = log.WaitFor("Script 'Subscriber': removed Level");
        SaveScript(project, "Subscriber", """
            var level = codabix.findNode('/Nodes/Plant/Level', true), subscription;
            level.addReader({
                readValues: function (nodes) { return [0]; },
                subscriptionCreated: function (nodes) {
                    logger.log('created ' + nodes[0].name);
                    timer.setTimeout(function () { codabix.unsubscribeNodes(subscription); }, 0);
                },
                subscriptionRemoved: function (nodes) { logger.log('removed ' + nodes[0].name); }
            });
            subscription = codabix.subscribeNodes([level], 50);
            logger.log('subscribed ' + subscription.nodes[0].name + ' every ' + subscription.interval + ' ms');
            """);

        Assert.EndsWith("subscribed Level every 50 ms", await subscribed);
        await created;
        await removed;
    }

    [Fact]
    public async Task Script_ReadsABlobNode_AndWritesABlobItMakes()
    {
        using var project = new ProjectHost();
        project.Start();
        Task<CodabixNodeValue> written;
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            var plant = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Plant", Type = CodabixNodeType.Folder });
            var blobType = CodabixType.GetType(CodabixTypeCode.Blob);
            var input = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = plant.Identifier, Name = "In", Type = CodabixNodeType.Value, ValueType = blobType });
            lck.WriteNodeValues(new CodabixWriteNodeValueTuple(input, new CodabixNodeValue(new CodabixBlob("abc"u8.ToArray(), "text/plain", "in.txt"), DateTime.UtcNow)));
            written = NextValue(lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = plant.Identifier, Name = "Out", Type = CodabixNodeType.Value, ValueType = blobType }), v => v != null);
        }

        SaveScript(project, "Blobs", """
            var input = codabix.findNode('/Nodes/Plant/In', true).value.value;
            var text = input.getText().toUpperCase() + ' ' + input.length + ' ' + input.getBytes()[0];
            codabix.writeNodeValueAsync('/Nodes/Plant/Out', Blob.create(text, 'out-' + input.fileName, input.mimeType));
            """);

        var blob = Assert.IsType<CodabixBlob>((await written).Value);
        Assert.Equal("ABC 3 97", System.Text.Encoding.UTF8.GetString(blob.ToArray()));
        Assert.Equal(("out-in.txt", "text/plain"), (blob.FileName, blob.MediaType));
    }

    [Fact]
    public async Task Script_WritesANodeValueItConstructs_WithItsStatusAndTimestamp()
    {
        using var log = new LogWaiter();
        using var project = new ProjectHost();
        project.Start();
        Task<CodabixNodeValue> written;
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            written = NextValue(CreateValueNode(lck, lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Plant", Type = CodabixNodeType.Folder }), "Level"), v => true);

        var shown = log.WaitFor("Script 'Values': ");
        SaveScript(project, "Values", """
            var value = new NodeValue(5, { statusCode: 'Bad', statusText: 'sensor lost' }, new Date(Date.UTC(2026, 0, 2)));
            logger.log(value.value + ' ' + value.status + ' ' + value.statusText + ' ' + value.hasValue + ' ' + (value instanceof NodeValue));
            codabix.writeNodeValueAsync('/Nodes/Plant/Level', value);
            """);

        Assert.EndsWith("5 Bad sensor lost true true", await shown);
        var node = await written;
        Assert.Equal((5.0, CodabixNodeValueStatusCode.Bad, "sensor lost"), (node.Value, node.Status.StatusCode, node.Status.StatusText));
        Assert.Equal(new DateTime(2026, 1, 2), node.Timestamp);
    }

    [Fact]
    public async Task Script_WritesAnArrayToAnArrayNode_AndReadsItBackAsAnArray()
    {
        using var log = new LogWaiter();
        using var project = new ProjectHost();
        project.Start();
        ICodabixNode levels;
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            levels = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Levels", Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(CodabixTypeCode.Double, true) });

        var shown = log.WaitFor("Script 'Arrays': read ");
        SaveScript(project, "Arrays", """
            var levels = codabix.findNode('/Nodes/Levels', true);
            codabix.writeNodeValueAsync(levels, [1, 2.5, 3]).then(function () {
                var v = levels.value && levels.value.value;
                logger.log('read ' + Array.isArray(v) + ' ' + v);
            }, function (e) { logger.log('read nothing: ' + e.message); });
            """);

        Assert.EndsWith("read true 1,2.5,3", await shown);
        Assert.Equal(new[] { 1, 2.5, 3 }, ((ICodabixArray)levels.Value!.Value!).Cast<double>());
    }

    [Fact]
    public async Task Script_DefinesAnEnumAndAStructType_AndMakesAValueOfTheStruct()
    {
        using var log = new LogWaiter();
        using var project = new ProjectHost();
        project.Start();

        var shown = log.WaitFor("Script 'Types': ");
        SaveScript(project, "Types", """
            var mode = new Type('Mode', null, null, 'Plant.Mode', 'Int32', null, null, null, [new TypeValue('Off', null, null, '0'), new TypeValue('On', null, null, '1')], null, 'Off');
            var setpoint = Type.defineType({ name: 'Setpoint', fields: [new NodeStructure('mode', 'Mode', '', mode), new NodeStructure('level', 'Level', '', 'Double')] });
            var value = new CodabixObject(setpoint);
            value.set('mode', 1);
            value.set('level', 2.5);
            logger.log(mode.values.map(function (v) { return v.name + '=' + v.value; }).join() + ' ' + mode.defaultValue.name + ' ' + mode.isValueRestricted + ' '
                + setpoint.typeCode + ' ' + setpoint.fields[0].item.fullName + ' ' + JSON.stringify(value.properties) + ' ' + (value instanceof CodabixObject) + ' '
                + Type.describeType('Int32').isSystemType);
            """);

        Assert.EndsWith("Off=0,On=1 Off true Object Plant.Mode {\"mode\":1,\"level\":2.5} true true", await shown);
    }

    private static ICodabixNode CreateValueNode(ICodabixNodeLock lck, ICodabixNode parent, string name) =>
        lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = parent.Identifier, Name = name, Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(CodabixTypeCode.Double) });

    /// <summary>Completes with the first value written to the node that matches.</summary>
    private static Task<CodabixNodeValue> NextValue(ICodabixNode node, Func<object?, bool> match)
    {
        var seen = new TaskCompletionSource<CodabixNodeValue>(TaskCreationOptions.RunContinuationsAsynchronously);
        node.ValueChanged += (sender, e) =>
        {
            if (e.NewValue != null && match(e.NewValue.Value))
                seen.TrySetResult(e.NewValue);
        };
        return seen.Task.WaitAsync(Timeout);
    }

    [Fact]
    public async Task Script_ReadsANode_WritesAnotherOnATimer_AndCopiesADemoDataNodesValueChangesIntoAThird()
    {
        using var project = new ProjectHost();
        project.Start();
        Task<CodabixNodeValue> doubled, copied;
        var demoValues = new List<(double, DateTime)>();
        ICodabixNode demo;
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            var plant = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Plant", Type = CodabixNodeType.Folder });
            var source = CreateValueNode(lck, plant, "Source");
            lck.WriteNodeValues(new CodabixWriteNodeValueTuple(source, new CodabixNodeValue(21.5, DateTime.UtcNow)));
            doubled = NextValue(CreateValueNode(lck, plant, "Target"), v => Equals(v, 43.0));
            demo = lck.FindNode("/device/demo/DemoDataContinuous/continuousDataInt")!;
            demo.ValueChanged += (sender, e) =>
            {
                lock (demoValues)
                    demoValues.Add((Convert.ToDouble(e.NewValue!.Value), e.NewValue.Timestamp));
            };
            copied = NextValue(CreateValueNode(lck, plant, "Copy"), v => v != null);
        }

        SaveScript(project, "Nodes", """
            var source = codabix.findNode('/Nodes/Plant/Source', true);
            var target = codabix.findNode('/Nodes/Plant/Target', true);
            var copy = codabix.findNode('/Nodes/Plant/Copy', true);
            timer.setInterval(function () { codabix.writeNodeValueAsync(target, source.value.value * 2); }, 50);
            codabix.findNode('/device/demo/DemoDataContinuous/continuousDataInt', true).addValueChangedEventListener(function (e) {
                codabix.writeNodeValueAsync(copy, e.newValue);
            });
            """);

        Assert.Equal(43.0, (await doubled).Value);
        var copy = await copied;
        lock (demoValues)
            Assert.Contains(demoValues, v => v.Item1 == Convert.ToDouble(copy.Value) && Math.Abs((v.Item2 - copy.Timestamp).TotalMilliseconds) < 1); // a script's dates have milliseconds
    }

    [Fact]
    public async Task Script_RegistersHttpHandlers_AnsweredAtApiListenerAndApiManager()
    {
        using var log = new LogWaiter();
        using var project = new ProjectHost();
        project.Start();
        var binding = CodabixProjectSettings.Instance.HttpBindingSettings.HttpBindings.Single();
        using var client = new HttpClient { BaseAddress = new Uri($"http://{binding.Hostname}:{binding.Port}/") };

        var ready = log.WaitFor("Script 'Web': handlers ready");
        SaveScript(project, "Web", """
            io.net.registerHandler('hello', function (request) {
                request.statusCode = 201;
                request.setHeader('X-Script', 'Web');
                request.write('Hello ' + request.query.name + ' (' + request.method + ')');
            });
            io.net.registerHandler('upper', function (request) {
                return request.readBodyAsync().then(function (body) { request.write(body.toUpperCase()); });
            });
            logger.log('handlers ready');
            """);
        await ready;

        using var hello = await client.GetAsync("api/listener/hello?name=Ann");
        Assert.Equal(HttpStatusCode.Created, hello.StatusCode);
        Assert.Equal("Web", hello.Headers.GetValues("X-Script").Single());
        Assert.Equal("Hello Ann (GET)", await hello.Content.ReadAsStringAsync());
        using var upper = await client.PostAsync("api/manager/upper", new StringContent("shout"));
        Assert.Equal("SHOUT", await upper.Content.ReadAsStringAsync());
        using var unknown = await client.GetAsync("api/listener/nothing");
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Script_AddsANodeCommandAndAContextMenuAction_BothRunTheScriptsHandlers()
    {
        using var log = new LogWaiter();
        using var project = new ProjectHost();
        project.Start();
        var nodeService = project.GetService<ICodabixNodeService>();
        ICodabixNode plant, doubler;
        using (var lck = nodeService.EnterLock(CodabixNodeLockMode.Write))
        {
            plant = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Plant", Type = CodabixNodeType.Folder });
            doubler = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = plant.Identifier, Name = "Double", Type = CodabixNodeType.Method });
            foreach (var (folder, argument) in new[] { ("InputArguments", "x"), ("OutputArguments", "result") })
                CreateValueNode(lck, lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = doubler.Identifier, Name = folder, Type = CodabixNodeType.Folder }), argument);
        }

        var ready = log.WaitFor("Script 'Commands': ready");
        SaveScript(project, "Commands", """
            codabix.findNode('/Nodes/Plant/Double', true).addCommandHandler(function (command) {
                command.outputArguments.result = command.inputArguments.x * 2;
            });
            codabix.findNode('/Nodes/Plant', true).contextMenu.addAction('Say hello', function (node) {
                logger.log('hello from the context menu of ' + node.name);
            });
            logger.log('ready');
            """);
        await ready;

        var type = CodabixType.GetType(CodabixTypeCode.Double);
        var output = new CodabixNodeArgument("result", type);
        using (var lck = await nodeService.EnterLockAsync(CodabixNodeLockMode.Write))
            await lck.ExecuteNodeCommandsAsync(doubler.Identifier, new[] { new CodabixNodeArgument("x", type, null, 21.0) }, new[] { output });
        Assert.Equal(42.0, output.Value);

        Codabix.NodeConfiguration.ContextMenu.CodabixContextMenuAction action;
        using (var lck = nodeService.EnterLock(CodabixNodeLockMode.Write))
            action = Assert.Single(Codabix.NodeConfiguration.CodabixNodeConfigurationExtensions.GetContextMenuActions(nodeService, new[] { (plant, (Func<Codabix.NodeConfiguration.ContextMenu.CodabixContextMenuAction, bool>)(a => true)) }), a => a.DisplayName == "Say hello");
        var said = log.WaitFor("Script 'Commands': hello from the context menu of Plant");
        await action.HandleActionAsync(plant);
        await said;
    }

    [Fact]
    public async Task ChangedScript_IsRestartedWithItsNewSource_DisabledScript_StopsAndItsHandlerIsGone()
    {
        using var log = new LogWaiter();
        using var project = new ProjectHost();
        project.Start();
        var binding = CodabixProjectSettings.Instance.HttpBindingSettings.HttpBindings.Single();
        using var client = new HttpClient { BaseAddress = new Uri($"http://{binding.Hostname}:{binding.Port}/") };
        var scripts = project.GetService<ICodabixScriptService>();

        var first = log.WaitFor("Script 'Versioned': version 1");
        long id = SaveScript(project, "Versioned", "io.net.registerHandler('version', function (r) { r.write('1'); }); logger.log('version 1');");
        await first;
        var second = log.WaitFor("Script 'Versioned': version 2");
        scripts.UpdateScript(id, new CodabixScriptStructure { SourceScript = "io.net.registerHandler('version', function (r) { r.write('2'); }); logger.log('version 2');", CompiledScript = "compiled" });
        await second;
        Assert.Equal("2", await client.GetStringAsync("api/listener/version"));

        var stopped = log.WaitFor("Script 'Versioned' stopped.");
        scripts.UpdateScript(id, new CodabixScriptStructure { Enabled = false });
        await stopped;
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/listener/version")).StatusCode);
    }
}
