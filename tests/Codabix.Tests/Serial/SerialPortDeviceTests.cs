using System.Diagnostics;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;
using Codabix.Tests.Modbus;

namespace Codabix.Tests.Serial;

/// <summary>
/// The Serial port device plugin in the running program over a socat pty pair: a channel is added to the plugin's device
/// and saved, its port name written to its setting node; the test is the device at the pair's other end.
/// </summary>
[Collection(EngineCollection.Name)]
public class SerialPortDeviceTests
{
    [SocatFact]
    public async Task Channel_WritesReceivedLinesIntoReceive_AndSendsTextWrittenToTransmit()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        using var pair = Process.Start(SocatFactAttribute.Socat!, $"pty,raw,echo=0,link={dir}/port pty,raw,echo=0,link={dir}/peer");
        try
        {
            for (var i = 0; i < 500 && !(File.Exists($"{dir}/port") && File.Exists($"{dir}/peer")); i++)
                await Task.Delay(20);

            using var peer = new FileStream($"{dir}/peer", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1, false);
            using var host = new ProjectHost();
            host.Start();
            var channel = AddChannel(host, $"{dir}/port");
            var runtime = StartLicensed(channel, "ChannelWriter", "Initialize");
            await WaitForAsync(() => channel.Status.Text?.StartsWith("Opened") == true);

            // the text is split at the line ending (LF): each line is a value of the Receive buffer, a partial line waits
            var receive = host.FindNode(channel, "Endpoints", "Receive", "Buffer");
            peer.Write("first\nsecond\nthi"u8);
            await WaitForAsync(() => host.ReadValue(receive) as string == "second");
            peer.Write("rd\n"u8);
            await WaitForAsync(() => host.ReadValue(receive) as string == "third");

            // text written to the Transmit buffer is sent with the line ending, and the node keeps it
            var transmit = host.FindNode(channel, "Endpoints", "Transmit", "Buffer");
            var status = await host.WriteValueAsync(transmit, "hello");
            Assert.False(status?.IsBad() ?? false, status?.ToString());

            var sent = new byte[6];
            await Task.Run(() => peer.ReadExactly(sent)).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("hello\n"u8.ToArray(), sent);
            Assert.Equal("hello", host.ReadValue(transmit));
            Invoke(runtime, "Uninitialize");
        }
        finally
        {
            pair.Kill();
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public async Task Channel_WithoutLicenceVolume_OrOnAPortThatDoesNotExist_ShowsWhyInItsStatus()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host, "/dev/codabix-no-such-port");

        // without a licence the channel's volume is 0: it does not open the port
        await host.SwitchOnWithoutLicenceAsync(channel, "The licence volume");
        channel.Stop();

        var runtime = StartLicensed(channel, "ChannelWriter", "Initialize");
        await WaitForAsync(() => channel.Status.Code < 0 && channel.Status.Text?.Contains("/dev/codabix-no-such-port") == true);

        // nothing can be sent while the port is not open
        var transmit = host.FindNode(channel, "Endpoints", "Transmit", "Buffer");
        Assert.True((await host.WriteValueAsync(transmit, "hello"))!.Value.IsBad());
        Invoke(runtime, "Uninitialize");
    }

    /// <summary>Adds a channel to the plugin's device and writes the port name into its setting node.</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host, string portName)
    {
        var device = host.GetDevice("SerialPortDevice");
        CodabixDeviceChannel channel;
        using (((CodabixEntity)device).Binding.Service!.LockWrite())
        {
            channel = (CodabixDeviceChannel)Invoke(Get(device, "Channels"), "Add")!;
            device.Save();
        }

        using (var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            var status = nodeLock.WriteNodeValues(new[] { new CodabixWriteNodeValueTuple(channel.Binding.Node!.FindNode(new[] { "Settings", "PortName" })!, new CodabixNodeValue(portName)) })[0];
            Assert.False(status?.IsBad() ?? false, status?.ToString());
        }

        return channel;
    }
}
