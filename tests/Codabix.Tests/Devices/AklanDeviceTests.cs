using AkLanSzComV2Lib;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;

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
        using (channel.Binding.Service.LockWrite())
        {
            channel.Control.IsActive = true;
            channel.Save();
        }
        try
        {
            await WaitForAsync(() => channel.Status.Code == -1);
            Assert.StartsWith("Free-use license exceeded", channel.Status.Text);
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

            Assert.False((await WriteValueAsync(host, FindNode(host, channel, "Endpoints", "Transmit", "Buffer"), "order 42"))?.IsBad());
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
            var status = await WriteValueAsync(host, FindNode(host, channel, "Endpoints", "Transmit", "Buffer"), "order 42");
            Assert.True(status?.IsBad());
        });
    }

    /// <summary>Starts the channel's node writer as a licensed channel starts it.</summary>
    private static async Task RunWriterAsync(ProjectHost host, CodabixDeviceChannel channel, Func<Task> action)
    {
        var writer = Activator.CreateInstance(channel.GetType().Assembly.GetType("AklanNodeWriter")!, host.GetService<ICodabixNodeService>(), channel, null)!;
        writer.GetType().GetMethod("Start")!.Invoke(writer, null);
        try
        {
            await action();
        }
        finally
        {
            writer.GetType().GetMethod("Stop")!.Invoke(writer, null);
        }
    }

    /// <summary>Adds a channel to the plugin's device whose INI file setting is <paramref name="iniFile"/> (set on the settings entity:
    /// a write of the setting's node does not reach the entity's value).</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host, string iniFile)
    {
        var device = (ICodabixDevice)((ICodabixEntityService)host.GetService<ICodabixDeviceService>()).GetEntities().Single(d => d.GetType().Name == "AklanDevice");
        var channel = (CodabixDeviceChannel)Activator.CreateInstance(device.GetType().Assembly.GetType("AklanDeviceChannel")!, true)!;
        channel.Name = "Line";
        using (var nodeLock = ((CodabixEntity)device).Binding.Service.LockWrite())
        {
            device.Channels.GetType().GetMethod("Add", new[] { channel.GetType() })!.Invoke(device.Channels, new object[] { channel });
            device.Save();
            ((ICodabixEntityValueMember)channel.Settings.GetMember("IniFile")).Value = iniFile;
            channel.Save();
        }
        return channel;
    }

    private static ICodabixNode FindNode(ProjectHost host, CodabixDeviceChannel channel, params string[] path)
    {
        using var nodeLock = host.GetService<ICodabixNodeService>().EnterLock();
        return channel.Binding.Node.FindNode(path) ?? throw new KeyNotFoundException(string.Join("/", path));
    }

    private static object? ReadValue(ProjectHost host, CodabixDeviceChannel channel, params string[] path)
    {
        var node = FindNode(host, channel, path);
        using var nodeLock = host.GetService<ICodabixNodeService>().EnterLock();
        return nodeLock.ReadNodeValues(new[] { node }, null).Single()?.Value;
    }

    private static async Task<CodabixNodeValueStatus?> WriteValueAsync(ProjectHost host, ICodabixNode node, object value)
    {
        using var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write);
        return (await nodeLock.WriteNodeValuesAsync(new CodabixWriteNodeValueTuple(node, new CodabixNodeValue(value))).WaitAsync(TimeSpan.FromSeconds(20)))[0];
    }

    private static async Task WaitForAsync(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(100);

        Assert.True(condition());
    }
}
