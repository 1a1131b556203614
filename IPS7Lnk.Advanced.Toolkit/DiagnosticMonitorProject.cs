using System.Collections.Generic;
using System.IO;
using System.Linq;
using IPS7Lnk.Advanced;

// The project of the S7 Diagnostic Monitor (SettingsFileProjectStore, a settings file of sections): the device's section (its
// rack and slot, ViewSettings) and the watched values (ConnectionSlot, one entry each of the values' section).
internal sealed partial class SettingsFileProjectStore
{
    public ViewSettings GetViewSettings() => viewSettings;

    public ConfigReader GetConfigReader() => configReader;

    public ReadOnlyItems GetConnectionSlots() => readOnlyConnectionSlots;

    protected override void OnContentLoaded(ConfigDocument document)
    {
        configReader = new ConfigReader(document);
        configSection = document.GetSection(ProjectDefaults.DefaultName);
        viewSettings = configSection != null ? new ViewSettings(configSection) : new ViewSettings();

        connectionSlots.Clear();
        ConfigSection values = document.GetSection(ResourceStrings.GetString(-1055687524));
        if (values != null)
        {
            connectionSlots.AddRange(values.GetEntries().Select((entry, index) => ConnectionSlot.Create(index, entry)));
        }

        devices.Clear();
        if (configSection != null)
        {
            var device = new SimaticDevice();
            device.Name = projectName ?? Path.GetFileNameWithoutExtension(Name);
            device.EndPoint = viewSettings.CreateEndPoint();
            devices.Add(device);
        }
    }
}

internal abstract partial class LoadableProjectFile
{
    private bool TryReadDocument(out ConfigDocument document)
    {
        document = null;
        if (!Storage.TryOpen(IPS7Lnk.Advanced.ProjectModel.Storage.PlcProjectStorageMode.Read, out Stream stream))
        {
            return false;
        }
        document = ConfigDocument.FromStream(stream, Encoding);
        return true;
    }
}

internal sealed partial class ViewSettings
{
    // the device's end point: its address (the version entry names it when it is an address) and rack and slot
    public IPDeviceEndPoint CreateEndPoint()
    {
        return new IPDeviceEndPoint(System.Net.IPAddress.TryParse(version, out _) ? version : string.Empty, library, annotation);
    }
}

internal sealed partial class ConnectionSlot
{
    // a watched value: its position, its entry (name and address) and the data type the entry's description names
    public static ConnectionSlot Create(int index, LabeledValue label)
    {
        var slot = new ConnectionSlot();
        slot.index = index;
        slot.label = label;
        if (System.Enum.TryParse(label.GetDescription(), true, out DataTypeCode type))
        {
            slot.dataType = type;
        }
        slot.size = slot.dataType switch
        {
            DataTypeCode.Byte or DataTypeCode.Word8 or DataTypeCode.Boolean => 1,
            DataTypeCode.Int16 or DataTypeCode.Word16 => 2,
            DataTypeCode.BCD10 => 10,
            DataTypeCode.String => 256,
            _ => 4,
        };
        return slot;
    }

    public int GetIndex() => index;

    public LabeledValue GetLabel() => label;

    public int GetSize() => size;

    public DataTypeCode GetDataType() => dataType;
}
