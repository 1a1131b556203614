using System.Text;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;
using Sinumerik.Advanced;

namespace Codabix.Tests.Devices;

/// <summary>
/// The Sinumerik device plugin in the running program against the Sinumerik.Advanced stand-in's NCK variables: a channel
/// added to the plugin's device as the configuration does, its .ldf import ("Generate Configuration"), its variables and its
/// ReadCommand and TransferCommand nodes. The worker runs as a licensed channel starts it (no licence here).
/// </summary>
[Collection(EngineCollection.Name)]
public class SinumerikDeviceTests
{
    private const string Address = "127.0.0.1";

    [Fact]
    public async Task AChannelWithoutLicenceVolume_DoesNotConnect()
    {
        using var host = new ProjectHost();
        host.Start();
        await host.SwitchOnWithoutLicenceAsync(AddChannel(host));
    }

    [Fact]
    public async Task TheLdfImport_CreatesNodes_WhichReadAndWriteTheNck_AndTheCommandsReadAndTransfer()
    {
        var nck = NckMemory.Get(Address);
        nck.Define(new NckIdentity("/Channel/Parameter/R", 1), 2.5);
        nck.Define(new NckIdentity("/Nck/State/name"), "MACHINE1");

        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host);
        var variables = ((ICodabixEntity)Get(channel, "Variables")).Binding.Node;
        var ldf = "; machine\n[Parameters]\nR1=/Channel/Parameter/R[1];Double\nProgram=/Nck/State/name;String\n[]\nMissing=/Nck/missing;Int16\n";
        await ImportAsync(host, channel, "machine.ldf", ldf);

        var worker = Activator.CreateInstance(channel.GetType().Assembly.GetType("NckChannelWorker")!, channel, null)!;
        channel.GetType().BaseType!.GetField("channelWorker", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.SetValue(channel, worker);
        Invoke(worker, "Start");
        try
        {
            await WaitForAsync(() => channel.Status.Code == 1);
            ICodabixNode r1, name, missing;
            using (host.GetService<ICodabixNodeService>().EnterLock())
            {
                r1 = variables.FindNode(new[] { "Parameters", "R1" })!;
                name = variables.FindNode(new[] { "Parameters", "Program" })!;
                missing = variables.FindNode(new[] { "Missing" })!;
            }

            var values = await host.ReadValuesAsync(r1, name, missing);
            Assert.Equal(new object?[] { 2.5, "MACHINE1", null }, values.Select(v => v.Value));
            Assert.Contains("does not exist", values[2].Status.StatusText);

            Assert.False((await host.WriteValueAsync(r1, 7.25))?.IsBad());
            Assert.Equal(7.25, nck.GetValue(new NckIdentity("/Channel/Parameter/R", 1)));

            var (result, id, error) = await ReadCommandAsync(host, channel, "/Channel/Parameter/R[1]");
            Assert.Equal(("7.25", "/Channel/Parameter/R[1]", 0), (result, id, error.ToArray().Length));
            await TransferCommandAsync(host, channel, "9.5", id, error);
            Assert.Equal(9.5, nck.GetValue(new NckIdentity("/Channel/Parameter/R", 1)));

            (_, _, error) = await ReadCommandAsync(host, channel, "/Nck/missing");
            Assert.Contains("does not exist", Encoding.UTF8.GetString(error.ToArray()));
            await Assert.ThrowsAnyAsync<Exception>(() => TransferCommandAsync(host, channel, "1", "/Nck/missing", error));
        }
        finally
        {
            StopWorker(worker);
        }
    }

    [Fact]
    public async Task TheLdfImport_RefusesALineThatIsNoVariable()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host);
        var error = await Assert.ThrowsAsync<ArgumentException>(() => ImportAsync(host, channel, "bad.ldf", "R1=/Channel/Parameter/R[1];Decimal\n"));
        Assert.Contains("Line 1 of 'bad.ldf' is not 'Name=NckAddress;Type'", error.Message);
    }

    /// <summary>Runs the channel's "Generate Configuration" wizard with an uploaded .ldf file.</summary>
    private static async Task ImportAsync(ProjectHost host, CodabixDeviceChannel channel, string fileName, string content)
    {
        var wizard = (CodabixContextMenuWizardResult)Activator.CreateInstance(channel.GetType().Assembly.GetType("ImportWizard")!, host.GetService<ICodabixNodeService>(), channel)!;
        await wizard.ContinueWizardAsync(new object[] { null!, new object[] { fileName, Convert.ToBase64String(Encoding.UTF8.GetBytes(content)) }, false });
    }

    private static async Task<(string Result, string Id, CodabixBlob Error)> ReadCommandAsync(ProjectHost host, CodabixDeviceChannel channel, string name)
    {
        var outputs = new[] { new CodabixNodeArgument("Result", CodabixType.GetType(CodabixTypeCode.String)), new CodabixNodeArgument("variableid", CodabixType.GetType(CodabixTypeCode.String)), new CodabixNodeArgument("Error", CodabixType.GetType(CodabixTypeCode.Blob)) };
        await ExecuteAsync(host, channel, "ReadCommand", new[] { new CodabixNodeArgument("Name", CodabixType.GetType(CodabixTypeCode.String), null, name) }, outputs);
        return ((string)outputs[0].Value!, (string)outputs[1].Value!, (CodabixBlob)outputs[2].Value!);
    }

    private static Task TransferCommandAsync(ProjectHost host, CodabixDeviceChannel channel, string value, string id, CodabixBlob error) =>
        ExecuteAsync(host, channel, "TransferCommand", new[]
        {
            new CodabixNodeArgument("Value", CodabixType.GetType(CodabixTypeCode.String), null, value),
            new CodabixNodeArgument("variableid", CodabixType.GetType(CodabixTypeCode.String), null, id),
            new CodabixNodeArgument("Error", CodabixType.GetType(CodabixTypeCode.Blob), null, error),
        }, Array.Empty<CodabixNodeArgument>());

    private static async Task ExecuteAsync(ProjectHost host, CodabixDeviceChannel channel, string command, CodabixNodeArgument[] inputs, CodabixNodeArgument[] outputs)
    {
        using var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write);
        var node = channel.Binding.Node!.FindNode(new[] { command })!;
        await nodeLock.ExecuteNodeCommandsAsync(node.Identifier, inputs, outputs).WaitAsync(TimeSpan.FromSeconds(20));
    }

    /// <summary>Adds a channel for the NCK at 127.0.0.1 to the plugin's device.</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host)
    {
        var channel = host.AddChannel("SinumerikDevice", "SinumerikChannel", "NCK", Guid.NewGuid());
        using (((ICodabixEntityService)host.GetService<ICodabixDeviceService>()).LockWrite())
        {
            var settings = Get(channel, "SinumerikSettings");
            settings.GetType().GetProperty("Address")!.SetValue(settings, Address);
        }

        return channel;
    }
}
