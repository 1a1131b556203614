using AkLanSzComV2Lib;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;

namespace Codabix.Tests.Devices;

/// <summary>
/// The AKLAN device plugin in the running program against the stand-in of the AKLAN COM server: a channel added to the plugin's
/// device as the configuration does, its INI file a file of this machine; messages the server receives go into the channel's
/// receive endpoint, a write of its transmit buffer is sent through the server.
/// </summary>
[Collection(EngineCollection.Name)]
public class AklanDeviceTests
{
    [Fact]
    public async Task AChannelWithoutLicenceVolume_DoesNotOpenTheServer()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host, Path.Combine(host.Directory, "aklan.ini"));
        try
        {
            await host.SwitchOnWithoutLicenceAsync(channel);
        }
        finally
        {
            channel.Stop();
        }
    }

    /// <summary>Behind the licence check: a message the server raises lands in the receive endpoint's nodes, a write of the
    /// transmit buffer is sent with the transmit endpoint's channel and processing code.</summary>
    [Fact]
    public async Task ReceivedMessages_LandInNodes_AndTransmitWritesAreSent()
    {
        using var host = new ProjectHost();
        host.Start();
        var iniFile = Path.Combine(host.Directory, "aklan.ini");
        File.WriteAllText(iniFile, "[AKLAN]\n");
        var channel = AddChannel(host, iniFile);
        await RunWriterAsync(host, channel, async () =>
        {
            await WaitForAsync(() => channel.Status.Code == 1);
            var server = AklanSComClass.Find(iniFile)!;
            server.RaiseMessage("hello", "BBBB", "XY");
            await WaitForAsync(() => ReadValue(host, channel, "Endpoints", "Receive", "Buffer") as string == "hello");
            Assert.Equal("BBBB", ReadValue(host, channel, "Endpoints", "Receive", "Channel"));
            Assert.Equal("XY", ReadValue(host, channel, "Endpoints", "Receive", "VCode"));

            Assert.False((await host.WriteValueAsync(host.FindNode(channel, "Endpoints", "Transmit", "Buffer"), "order 42"))?.IsBad());
            Assert.Equal(("SendMessage", "AAAA", "VC", "order 42"), Assert.Single(server.Sent));
        });
    }

    /// <summary>An INI file that does not exist: the server is not opened, the channel says so and a transmit write is bad.</summary>
    [Fact]
    public async Task AMissingIniFile_LeavesTheServerClosed()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host, Path.Combine(host.Directory, "missing.ini"));
        await RunWriterAsync(host, channel, async () =>
        {
            await WaitForAsync(() => channel.Status.Code == -1);
            Assert.Contains("missing.ini", channel.Status.Text);
            var status = await host.WriteValueAsync(host.FindNode(channel, "Endpoints", "Transmit", "Buffer"), "order 42");
            Assert.True(status?.IsBad());
        });
    }

    /// <summary>Starts the channel's node writer as a licensed channel starts it.</summary>
    private static async Task RunWriterAsync(ProjectHost host, CodabixDeviceChannel channel, Func<Task> action)
    {
        var writer = Activator.CreateInstance(channel.GetType().Assembly.GetType("AklanNodeWriter")!, host.GetService<ICodabixNodeService>(), channel, null)!;
        Invoke(writer, "Start");
        try
        {
            await action();
        }
        finally
        {
            Invoke(writer, "Stop");
        }
    }

    /// <summary>Adds a channel to the plugin's device and writes <paramref name="iniFile"/> to its INI file setting's node, as a user does.</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host, string iniFile)
    {
        var channel = host.AddChannel("AklanDevice", "AklanDeviceChannel", "Line");
        using var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        Assert.False(nodeLock.WriteNodeValues(new[] { new CodabixWriteNodeValueTuple(channel.Settings.Binding.Node!.FindNode("IniFile")!, new CodabixNodeValue(iniFile)) })[0]?.IsBad());
        return channel;
    }

    private static object? ReadValue(ProjectHost host, CodabixDeviceChannel channel, params string[] path) => host.ReadValue(host.FindNode(channel, path));
}
