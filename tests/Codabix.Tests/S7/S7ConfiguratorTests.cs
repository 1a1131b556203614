extern alias S7;
using System.Reflection;
using System.Windows.Input;
using Codabix.Tests.Plugin;
using S7::Codabix.S7DevicePlugin;

namespace Codabix.Tests.S7;

/// <summary>
/// The S7 configurator (017, WPF) edits a channel in its view models and saves their settings file; the S7 plugin's "Configure"
/// wizard reads that file into channel variables. The configurator's assembly is loaded beside the tests (its view models need no WPF).
/// </summary>
[Collection(EngineCollection.Name)]
public class S7ConfiguratorTests
{
    private static readonly Assembly Configurator = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Codabix.S7DevicePlugin.Configurator.dll"));

    private static object Get(object o, string name) => o.GetType().GetProperty(name)!.GetValue(o)!;

    private static void Set(object o, string name, object value)
    {
        var property = o.GetType().GetProperty(name)!;
        property.SetValue(o, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, (string)value) : value);
    }

    // a user's click on a command button: the new variable becomes the current one
    private static object Add(object owner)
    {
        var command = (ICommand)Get(owner, "AddVariableCommand");
        Assert.True(command.CanExecute(null));
        command.Execute(null);
        return Get(owner, "CurrentVariable");
    }

    private static object NewChannel(params object[] args) => Activator.CreateInstance(Configurator.GetType("ChannelSettingsViewModel")!, args)!;

    // the configurator's save path (MainViewModel.SaveChannel) writes the channel's settings; the wizard takes the file as an upload
    private static (S7DeviceChannel Channel, NodeTreeStandIn Tree) SaveAndConfigure(object channel)
    {
        using var stream = new MemoryStream();
        ((S7PluginXSettings)Get(channel, "Settings")).Save(stream);

        var tree = new NodeTreeStandIn();
        var s7Channel = new S7DeviceChannel(Guid.NewGuid());
        s7Channel.Binding.Bind(tree.EntityService, tree.Add("/Nodes/Channel", CodabixTypeCode.String).Proxy);
        s7Channel.Variables.Binding.Bind(tree.EntityService, tree.Add("/Nodes/Channel/Variables", CodabixTypeCode.String).Proxy);
        var wizard = new S7ImportWizard(tree.NodeService, s7Channel);
        wizard.ContinueWizardAsync(new object[] { new object[] { "plc.s7l", Convert.ToBase64String(stream.ToArray()) }, false }).AsTask().GetAwaiter().GetResult();
        return (s7Channel, tree);
    }

    [Fact]
    public void AChannelEditedInTheConfigurator_IsSaved_AndTheConfigureWizardMakesItsVariables()
    {
        var channel = NewChannel();
        Set(channel, "Address", "127.0.0.1");
        Set(channel, "Rack", 1);
        Set(channel, "Slot", 3);
        Set(channel, "DeviceType", "S71500");
        Set(channel, "ChannelType", "ProgrammerDevice");
        Set(channel, "SolveSiemensPduBug", true);

        var speed = Add(channel);
        Set(speed, "Name", "Speed");
        Set(speed, "Type", "Word");
        Set(speed, "Address", "DB1.DBW 2");
        var motor = Add(channel);
        Set(motor, "Name", "Motor");
        Set(motor, "Type", "Object");
        var running = Add(motor);
        Set(running, "Name", "Running");
        Set(running, "Type", "Bool");
        Set(running, "Address", "M 0.1");

        var (s7Channel, tree) = SaveAndConfigure(channel);

        var settings = s7Channel.S7Settings;
        Assert.Equal(("127.0.0.1", 1, 3, S7DeviceChannelDeviceType.S71500, S7DeviceChannelChannelType.ProgrammerDevice, true),
            (settings.Address, settings.Rack, settings.Slot, settings.DeviceType, settings.ChannelType, settings.SolveSiemensPduBug));
        Assert.Collection(tree.Created,
            s => Assert.Equal(("Speed", "DB1.DBW 2", CodabixTypeCode.UInt16), (s.Name, (string)s.Path, s.ValueType.TypeCode)),
            s => Assert.Equal(("Motor", CodabixNodeType.Folder), (s.Name, s.Type)),
            s => Assert.Equal(("Running", "M 0.1", CodabixTypeCode.Boolean), (s.Name, (string)s.Path, s.ValueType.TypeCode)));
    }

    [Fact]
    public void AnOpenedFile_ShowsItsVariables_AndARemovedOrCopiedVariableIsSavedSo()
    {
        var file = new S7PluginXSettings();
        file.Channel.Settings.Address = "127.0.0.1";
        file.Channel.Variables.Add(new S7PluginDeviceVariableSettings("Speed", S7DeviceVariableType.Word, "DB1.DBW 2"));
        file.Channel.Variables.Add(new S7PluginDeviceVariableSettings("Level", S7DeviceVariableType.Real, "DB1.DBD 4"));
        using var stream = new MemoryStream();
        file.Save(stream);
        stream.Position = 0;

        // Open: the loaded settings become the current channel
        var channel = NewChannel(S7PluginXSettings.Load(stream));
        var variables = ((System.Collections.IEnumerable)Get(channel, "Variables")).Cast<object>().ToList();
        Assert.Equal(new[] { "Speed", "Level" }, variables.Select(v => Get(v, "Name")));
        Assert.Equal("DB1.DBD 4", Get(variables[1], "Address"));

        ((ICommand)Get(channel, "RemoveVariableCommand")).Execute(variables[0]);
        ((ICommand)Get(channel, "CopyVariableCommand")).Execute(variables[1]);
        var (_, tree) = SaveAndConfigure(channel);

        Assert.Equal(new[] { ("Level", "DB1.DBD 4"), ("Level_Copy", "DB1.DBD 4") }, tree.Created.Select(s => (s.Name, (string)s.Path)));
    }

    [Fact]
    public void AnImportedProject_MakesAChannelOfEachDevice()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("codabix-s7conf-").FullName, "plant.xml");
        File.WriteAllText(file, """
            <Project Name="Plant"><Devices>
              <Device Name="Press" Kind="Simatic" Type="S71200" Communication="ProgrammerDevice"><EndPoint Type="IP" Address="localhost" Rack="0" Slot="1" /></Device>
              <Device Name="Oven" Kind="Simatic" Type="S7400" Communication="OperationPanel"><EndPoint Type="IP" Address="127.0.0.1" Rack="0" Slot="3" /></Device>
            </Devices></Project>
            """);

        // MainViewModel.ExecuteImportProject: parse the project, reread its channels; the chosen device's settings become the channel
        var project = IPS7Lnk.Advanced.IPS7LnkComm.ParseProjectFileAsync(file).GetAwaiter().GetResult();
        var channels = ((System.Collections.IEnumerable)Configurator.GetType("Ui.Global")!.GetMethod("RereadChannels")!.Invoke(null, new object[] { project })!)
            .Cast<(IPS7Lnk.Advanced.IPlcDevice Device, S7PluginSettings Settings)>().ToList();
        Assert.Equal(new[] { "Press", "Oven" }, channels.Select(c => c.Device.Name));

        var (s7Channel, _) = SaveAndConfigure(NewChannel((S7PluginXSettings)channels[1].Settings));

        // an S7-400 is reached as an S7-300 (as MainViewModel.CreateChannelFromDevice makes it)
        var settings = s7Channel.S7Settings;
        Assert.Equal(("127.0.0.1", 3, S7DeviceChannelDeviceType.S7300, S7DeviceChannelChannelType.OperationPanel),
            (settings.Address, settings.Slot, settings.DeviceType, settings.ChannelType));
    }
}
