using System.Net.WebSockets;
using System.Reflection;
using System.Xml.Linq;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;
using Codabix.Tests.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Codabix.Tests.WebService;

/// <summary>
/// The "WebService Client Device" of the running program, configured through the configurator protocol (/syncer).
/// </summary>
[Collection(EngineCollection.Name)]
public class WebServiceClientTests
{
    private const string Channels = "/Nodes/Devices/WebService Client Device/Channels";
    private long requestId;

    private Task<JObject> RequestAsync(WebSocket socket, JObject request) => EngineHttpTests.RequestAsync(socket, ++this.requestId, request);

    private static void Ok(JObject answer) => Assert.True(answer["Error"] == null, (string?)answer["Error"]);

    private static ICodabixNode Find(string path)
    {
        using var lck = Codabix.Plugin.CodabixPluginManager.ServiceProvider!.GetServices<ICodabixNodeService>().First().EnterLock();
        return lck.FindNode(path) ?? throw new KeyNotFoundException(path);
    }

    /// <summary>
    /// A node added under the device's Channels becomes a channel with its settings, methods and status, and the channel
    /// (with its Methods collection) is found again after a restart without the plugin failing to start.
    /// </summary>
    [Fact]
    public async Task ChannelAddedInTheTree_IsAWholeChannel_AfterARestartToo()
    {
        using var project = new RunningProject().Start();
        using (var socket = await project.ConnectAsync("syncer"))
        {
            await socket.ReceiveJsonAsync();
            var parent = Find(Channels).Identifier.Local;
            Ok(await this.RequestAsync(socket, new JObject { ["action"] = "save", ["datasource"] = new JObject { ["name"] = "Node", ["mode"] = "treeadd", ["parentid"] = parent },
                ["data"] = new JObject { ["name"] = "Calc", ["nodeType"] = "folder", ["parentid"] = parent } }));

            var channel = Assert.Single(Find(Channels).Children);
            // its Name and Description are the node's own properties, no child nodes
            Assert.Equal(new[] { "Browse", "Control", "Methods", "Settings", "Status" }, channel.Children.Select(n => n.Name).Order());
        }

        project.Stop();
        project.Start();
        var restarted = Assert.Single(Find(Channels).Children);
        Assert.Single(restarted.Children, n => n.Name == "Methods");
        using var log = new StreamReader(new FileStream(Path.Combine(project.Directory, "logs", "service"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        Assert.DoesNotContain("Failed to post initialize plugin \"Codabix.WebServiceClientDevicePlugin", await log.ReadToEndAsync());
    }

    /// <summary>
    /// A channel pointed at the calculator service of <see cref="StartServiceAsync"/>: Browse Methods makes a method node per
    /// WSDL operation with its argument nodes, and the method node posts its input arguments (SOAP 1.1, then SOAP 1.2 as the
    /// setting chooses, each with the WSDL's SOAP action) and writes the answer into its output argument; in REST mode a method
    /// node sends its HTTP request. "Create Method Node" makes a SOAP or, in REST mode, a REST method node.
    /// The channel runs behind the licence check: its worker is the one a channel with a licence volume makes.
    /// </summary>
    [Fact]
    public async Task BrowseMethods_MakesTheServicesOperations_WhoseNodesCallTheService()
    {
        await using var service = await StartServiceAsync();
        using var project = new ProjectHost();
        project.Start();
        var channel = StartLicensedChannel(project, service.Urls.Single() + "/calc");
        var path = Channels + "/Channel/Methods/Add";

        await RunAsync(project, Channels + "/Channel/Browse");
        var add = Find(path);
        Assert.Equal(new[] { "a", "b" }, add.FindNode("InputArguments")!.Children.Select(n => n.Name));
        Assert.Equal("sum", Assert.Single(add.FindNode("OutputArguments")!.Children).Name);
        Assert.NotNull(Find(Channels + "/Channel/Methods/Negate"));

        // the context menu of the methods creates a method node to be filled in
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            var methods = lck.FindNode(Channels + "/Channel/Methods")!;
            var action = Assert.Single(Codabix.NodeConfiguration.CodabixNodeConfigurationExtensions.GetContextMenuActions(project.GetService<ICodabixNodeService>(),
                new[] { (methods, (Func<Codabix.NodeConfiguration.ContextMenu.CodabixContextMenuAction, bool>)(a => true)) }));
            await action.HandleActionAsync(methods);
            Assert.Equal("{\"name\":\"\",\"SoapAction\":\"\"}", methods.Children[^1].Path?.ToString());
        }

        Assert.Equal(5, Convert.ToInt32(await CallAsync(project, path, ("a", 2), ("b", 3))));
        WriteSettings(project, channel, ("SoapVersion", 1));
        Assert.Equal(-6, Convert.ToInt32(await CallAsync(project, path, ("a", -2), ("b", -4))));
        Assert.Equal(new[] { "text/xml", "application/soap+xml" }, service.Services.GetRequiredService<List<string>>());

        // REST: a method node names its resource and HTTP method; the answer goes into StatusCode, Body and ContentType
        WriteSettings(project, channel, ("Mode", 1));
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            var methods = lck.FindNode(Channels + "/Channel/Methods")!;
            await Assert.Single(Codabix.NodeConfiguration.CodabixNodeConfigurationExtensions.GetContextMenuActions(project.GetService<ICodabixNodeService>(),
                new[] { (methods, (Func<Codabix.NodeConfiguration.ContextMenu.CodabixContextMenuAction, bool>)(a => true)) })).HandleActionAsync(methods);
            Assert.Equal("{\"Method\":\"\",\"HttpMethod\":\"GET\"}", methods.Children[^1].Path?.ToString());
            Assert.Equal(new[] { "Identifier", "ResultPattern", "Value" }, methods.Children[^1].FindNode("AvailableIdentifierSettings")!.Children.Select(n => n.Name).Order());
            var node = lck.CreateNode(new CodabixNodeStructure { Name = "Sum", ParentIdentifier = Find(Channels + "/Channel/Methods").Identifier, Type = CodabixNodeType.Method,
                Path = "{\"Method\":\"/sum\",\"HttpMethod\":\"GET\"}" });
            var input = lck.CreateNode(new CodabixNodeStructure { Name = "InputArguments", ParentIdentifier = node.Identifier, Type = CodabixNodeType.Folder });
            lck.CreateNode(new CodabixNodeStructure { Name = "Query", ParentIdentifier = input.Identifier, Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(CodabixTypeCode.String, false) });
            var output = lck.CreateNode(new CodabixNodeStructure { Name = "OutputArguments", ParentIdentifier = node.Identifier, Type = CodabixNodeType.Folder });
            foreach (var (name, type) in new[] { ("StatusCode", CodabixType.GetType(CodabixTypeCode.Int32, false)), ("Body", CodabixType.GetType(CodabixTypeCode.String, false)), ("ContentType", CodabixType.GetType(CodabixTypeCode.String, false)) })
                lck.CreateNode(new CodabixNodeStructure { Name = name, ParentIdentifier = output.Identifier, Type = CodabixNodeType.Value, ValueType = type });
        }
        Assert.Equal(200, Convert.ToInt32(await CallAsync(project, Channels + "/Channel/Methods/Sum", ("Query", "a=3&b=4"))));
        Assert.Equal("7", Read(project, Channels + "/Channel/Methods/Sum/OutputArguments/Body"));

        // a WSDL address that answers 404: Browse fails and keeps the method nodes
        WriteSettings(project, channel, ("WsdlAddress", service.Urls.Single() + "/missing"));
        var error = await Assert.ThrowsAnyAsync<Exception>(() => RunAsync(project, Channels + "/Channel/Browse"));
        Assert.Contains("404", error.ToString());
        Assert.NotNull(Find(path));
        Invoke(Get(channel, "Worker"), "Stop");
    }

    /// <summary>Adds a channel with this address and the namespace "urn:calc" and starts its worker as a licensed channel does.</summary>
    private static CodabixDeviceChannel StartLicensedChannel(ProjectHost project, string address)
    {
        var channel = project.AddChannel("WebServiceClientDevice", "Codabix.WebServiceClientDevicePlugin.WebServiceChannel");
        WriteSettings(project, channel, ("Address", address), ("Namespace", "urn:calc"));

        var worker = Activator.CreateInstance(channel.GetType().Assembly.GetType("WebServiceChannelWorker")!, channel, null)!;
        channel.GetType().GetField("worker", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(channel, worker);
        Invoke(worker, "Start");
        return channel;
    }

    private static void WriteSettings(ProjectHost project, CodabixDeviceChannel channel, params (string Name, object Value)[] values)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        var settings = ((ICodabixEntity)channel.Settings).Binding.Node.Children.ToDictionary(n => n.Name!);
        Assert.All(lck.WriteNodeValues(values.Select(v => new CodabixWriteNodeValueTuple(settings[v.Name], new CodabixNodeValue(v.Value))).ToArray()),
            status => Assert.Equal("Good", status?.ToString() ?? "Good"));
    }

    private static async Task RunAsync(ProjectHost project, string path)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock();
        await lck.ExecuteNodeCommandsAsync(path, Array.Empty<CodabixNodeArgument>(), Array.Empty<CodabixNodeArgument>()).WaitAsync(TimeSpan.FromSeconds(30));
    }

    private static object? Read(ProjectHost project, string path)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock();
        return lck.ReadNodeValues(new[] { lck.FindNode(path)! }, null).Single().Value;
    }

    /// <summary>Writes the method's input arguments and runs it: the value of its first output argument.</summary>
    private static async Task<object?> CallAsync(ProjectHost project, string path, params (string Name, object Value)[] arguments)
    {
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            lck.WriteNodeValues(arguments.Select(a => new CodabixWriteNodeValueTuple(lck.FindNode(path + "/InputArguments/" + a.Name)!, new CodabixNodeValue(a.Value))).ToArray());
        await RunAsync(project, path);
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock())
            return lck.ReadNodeValues(new[] { lck.FindNode(path + "/OutputArguments")!.Children[0] }, null).Single().Value;
    }

    private const string Wsdl = """
        <definitions xmlns="http://schemas.xmlsoap.org/wsdl/" xmlns:soap="http://schemas.xmlsoap.org/wsdl/soap/" xmlns:soap12="http://schemas.xmlsoap.org/wsdl/soap12/"
            xmlns:xs="http://www.w3.org/2001/XMLSchema" xmlns:tns="urn:calc" targetNamespace="urn:calc">
          <types>
            <xs:schema targetNamespace="urn:calc" elementFormDefault="qualified">
              <xs:element name="Add"><xs:complexType><xs:sequence><xs:element name="a" type="xs:int"/><xs:element name="b" type="xs:int"/></xs:sequence></xs:complexType></xs:element>
              <xs:element name="AddResponse"><xs:complexType><xs:sequence><xs:element name="sum" type="xs:int"/></xs:sequence></xs:complexType></xs:element>
              <xs:element name="Negate"><xs:complexType><xs:sequence><xs:element name="a" type="xs:int"/></xs:sequence></xs:complexType></xs:element>
              <xs:element name="NegateResponse"><xs:complexType><xs:sequence><xs:element name="result" type="xs:int"/></xs:sequence></xs:complexType></xs:element>
            </xs:schema>
          </types>
          <message name="AddIn"><part name="parameters" element="tns:Add"/></message>
          <message name="AddOut"><part name="parameters" element="tns:AddResponse"/></message>
          <message name="NegateIn"><part name="parameters" element="tns:Negate"/></message>
          <message name="NegateOut"><part name="parameters" element="tns:NegateResponse"/></message>
          <portType name="Calc">
            <operation name="Add"><input message="tns:AddIn"/><output message="tns:AddOut"/></operation>
            <operation name="Negate"><input message="tns:NegateIn"/><output message="tns:NegateOut"/></operation>
          </portType>
          <binding name="CalcSoap" type="tns:Calc">
            <soap:binding transport="http://schemas.xmlsoap.org/soap/http"/>
            <operation name="Add"><soap:operation soapAction="urn:calc/Add"/></operation>
            <operation name="Negate"><soap:operation soapAction="urn:calc/Negate"/></operation>
          </binding>
          <service name="CalcService"><port name="CalcSoap" binding="tns:CalcSoap"><soap:address location="http://127.0.0.1/calc"/></port></service>
        </definitions>
        """;

    /// <summary>
    /// The calculator service on 127.0.0.1: its WSDL at /calc?wsdl, the SOAP operation Add at /calc (answered in the envelope
    /// version it was posted in, refused without the SOAP action urn:calc/Add; the content types posted are kept in the
    /// service's List&lt;string&gt;) and the REST resource /calc/sum.
    /// </summary>
    private static async Task<WebApplication> StartServiceAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Services.AddSingleton(new List<string>());
        var app = builder.Build();
        app.MapMethods("/calc", new[] { "GET", "HEAD" }, (HttpContext context) => Results.Text(context.Request.Query.ContainsKey("wsdl") ? Wsdl : "", "text/xml"));
        app.MapPost("/calc", async (HttpContext context, List<string> contentTypes) =>
        {
            var soap12 = context.Request.ContentType!.StartsWith("application/soap+xml");
            if (!(soap12 ? context.Request.ContentType : context.Request.Headers["SOAPAction"].ToString()).Contains("urn:calc/Add"))
                return Results.BadRequest("no SOAP action urn:calc/Add");
            contentTypes.Add(soap12 ? "application/soap+xml" : "text/xml");
            XNamespace envelope = soap12 ? "http://www.w3.org/2003/05/soap-envelope" : "http://schemas.xmlsoap.org/soap/envelope/", calc = "urn:calc";
            var add = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, default)).Descendants(calc + "Add").Single();
            var sum = (int)add.Element(calc + "a")! + (int)add.Element(calc + "b")!;
            var answer = new XElement(envelope + "Envelope", new XElement(envelope + "Body", new XElement(calc + "AddResponse", new XElement(calc + "sum", sum))));
            return Results.Text(answer.ToString(), soap12 ? "application/soap+xml" : "text/xml");
        });
        app.MapGet("/calc/sum", (int a, int b) => Results.Text((a + b).ToString(), "text/plain"));
        await app.StartAsync();
        return app;
    }
}
