using System;
using System.Linq;
using System.Xml.Linq;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models;

// The S7 file logger project's elements: the names they are written under and what they are read from.
// the file logger project: its name, whether it runs, and its logger configurations
internal sealed partial class XmlProjectNode
{
    protected override string GetElementName() => ResourceStrings.GetString(-1055695712);

    public string GetName() => name;

    public LookupCollection GetConfigs() => configs ??= new LookupCollection();

    public bool IsActive() => GetConfigs().Any(config => config.IsTriggerActive());

    private void SetName(string value)
    {
        name = value;
        configs ??= new LookupCollection();
    }

    private new void Initialize(XElement element)
    {
        SetName((string)element.Attribute("v82") ?? string.Empty);
        foreach (XElement config in element.Elements("v278").Elements())
        {
            configs.Add(new FileLoggerConfig(this, config));
        }
    }
}

// a logger configuration: the device it reads from, its triggers and the file it writes
internal sealed partial class FileLoggerConfig
{
    protected override string GetElementName() => ResourceStrings.GetString(-1055695711);

    public bool IsTriggerActive() => triggerActive;

    // a new configuration of the project with its defaults (an S7-300/400 in rack 0, slot 2)
    private void InitializeDefaults(XmlProjectNode owner, string name)
    {
        project = owner;
        archiveName = name;
        ipAddress = System.Net.IPAddress.None;
        slot = 2;
        parameterBlockAddress = triggerAddress = incomingWriteTriggerAddress = responseValueAddress = PlcAddress.None;
        triggerInterval = TimeSpan.FromSeconds(1);
        connectionTimeout = readTimeout = readWriteTimeout = diagnosticsTimeout = 5000;
        fileExtension = ResourceStrings.GetString(-1055689502);
        uniqueFileNameTemplate = staticPathFileName = fileIntervalLineTemplate = string.Empty;
        keyConfigurations = new ProjectItemCollection();
        fileVariables = new IdentifiedItemCollection();
    }

    // a configuration read back from the element ToXElement writes
    private void Initialize(XmlProjectNode owner, XElement config)
    {
        InitializeDefaults(owner, (string)config.Attribute(ResourceStrings.caa(-1055687514)) ?? string.Empty);
        XElement device = config.Element(ResourceStrings.caa(-1055688097));
        if (device != null)
        {
            deviceType = EnumLabels.Parse<S7FileLoggerDeviceType>((string)device.Attribute(ResourceStrings.caa(-1055688010)));
            System.Net.IPAddress.TryParse((string)device.Attribute(ResourceStrings.caa(-1055688321)), out ipAddress);
            ipAddress ??= System.Net.IPAddress.None;
            rack = (int?)device.Attribute(ResourceStrings.caa(-1055687933)) ?? rack;
            slot = (int?)device.Attribute(ResourceStrings.caa(-1055687914)) ?? slot;
            if (device.Element(ResourceStrings.caa(-1055687491)) is XElement channel)
            {
                channelType = EnumLabels.Parse<S7FileLoggerChannelType>((string)channel.Attribute(ResourceStrings.caa(-1055688010)));
                plcNumber = (int?)channel.Attribute(ResourceStrings.caa(-1055689098)) ?? 0;
                accessPoint = (int?)channel.Attribute(ResourceStrings.caa(-1055689149)) ?? 0;
                mpiTimeout = (int?)channel.Attribute(ResourceStrings.caa(-1055689043)) ?? 0;
                useIsoOverTcp = (bool?)channel.Attribute(ResourceStrings.caa(-1055689034)) ?? false;
                connectionTimeout = (int?)channel.Attribute(ResourceStrings.caa(-1055689058)) ?? connectionTimeout;
            }
            if (device.Element(ResourceStrings.caa(-1055688990)) is XElement trigger)
            {
                triggerActive = (bool?)trigger.Attribute(ResourceStrings.caa(-1055688976)) ?? false;
                triggerAddress = Address(trigger, -1055688995);
                triggerInterval = TimeSpan.FromMilliseconds((double?)trigger.Attribute(ResourceStrings.caa(-1055689438)) ?? triggerInterval.TotalMilliseconds);
            }
        }
        XElement diagnostics = config.Element(ResourceStrings.caa(-1055689464));
        if (diagnostics != null)
        {
            diagnosticsEnabled = (bool?)diagnostics.Attribute(ResourceStrings.caa(-1055689446)) ?? false;
            diagnosticsTimeout = (int?)diagnostics.Attribute(ResourceStrings.caa(-1055689373)) ?? diagnosticsTimeout;
            if (diagnostics.Element(ResourceStrings.caa(-1055689399)) is XElement storage)
            {
                storageType = EnumLabels.Parse<S7FileLoggerStorageType>((string)storage.Attribute(ResourceStrings.caa(-1055689384)));
                timeStampEnabled = (bool?)storage.Attribute(ResourceStrings.caa(-1055689306)) ?? false;
                parameterBlockAddress = Address(storage, -1055689329);
                acknowledgementType = EnumLabels.Parse<S7FileLoggerAcknowledgementType>((string)storage.Attribute(ResourceStrings.caa(-1055689328)));
                if (storage.Element(ResourceStrings.caa(-1055689226)) is XElement read)
                {
                    readResendCounter = (int?)read.Attribute(ResourceStrings.caa(-1055689270)) ?? 0;
                    readTimeout = (int?)read.Attribute(ResourceStrings.caa(-1055689252)) ?? readTimeout;
                    readPartialDataBlockEnabled = (bool?)read.Attribute(ResourceStrings.caa(-1055689695)) ?? false;
                }
                if (storage.Element(ResourceStrings.caa(-1055689727)) is XElement readWrite)
                {
                    readWriteResendCounter = (int?)readWrite.Attribute(ResourceStrings.caa(-1055689270)) ?? 0;
                    readWriteTimeout = (int?)readWrite.Attribute(ResourceStrings.caa(-1055689252)) ?? readWriteTimeout;
                    readWritePartialDataBlockEnabled = (bool?)readWrite.Attribute(ResourceStrings.caa(-1055689695)) ?? false;
                    delayBetweenTelegrams = TimeSpan.FromMilliseconds((double?)readWrite.Attribute(ResourceStrings.caa(-1055688149)) ?? 0);
                    incomingWriteTriggerAddress = Address(readWrite, -1055689708);
                    responseValueAddress = Address(readWrite, -1055689629);
                }
            }
            if (diagnostics.Element(ResourceStrings.caa(-1055689616)) is XElement file)
            {
                fileFormat = EnumLabels.Parse<S7FileLoggerFileFormat>((string)file.Attribute(ResourceStrings.caa(-1055688010)));
                writeMode = EnumLabels.Parse<Lorvirix.Diagnostics.FileLoggerMode>((string)file.Attribute(ResourceStrings.caa(-1055689659)));
                fileFlags = ((bool?)file.Attribute(ResourceStrings.caa(-1055689640)) ?? false) ? LoggerFileFlags.AppendFile : LoggerFileFlags.None;
                overwriteOnSameTimeStamp = (bool?)file.Attribute(ResourceStrings.caa(-1055689561)) ?? false;
                headerLineTemplate = (string)file.Attribute(ResourceStrings.caa(-1055689588));
                footerLineTemplate = (string)file.Attribute(ResourceStrings.caa(-1055689576));
                fileExtension = (string)file.Attribute(ResourceStrings.caa(-1055689501)) ?? fileExtension;
                createBackupOnOverwrite = (bool?)file.Attribute(ResourceStrings.caa(-1055689486)) ?? false;
                timeStampType = EnumLabels.Parse<Lorvirix.Diagnostics.TimeStampType>((string)file.Attribute(ResourceStrings.caa(-1055689507)));
                uniqueFileNameTemplate = (string)file.Attribute(ResourceStrings.caa(-1055689943)) ?? string.Empty;
                staticPathFileName = (string)file.Attribute(ResourceStrings.caa(-1055689933)) ?? string.Empty;
                fileIntervalLineTemplate = (string)file.Attribute(ResourceStrings.caa(-1055689984)) ?? string.Empty;
                flushContentOnEachWrite = (bool?)file.Attribute(ResourceStrings.caa(-1055689967)) ?? false;
            }
            foreach (XElement key in diagnostics.Elements(ResourceStrings.caa(-1055689866)).Elements())
            {
                keyConfigurations.Add(new S7FileLoggerConfig(key));
            }
        }
        foreach (XElement variable in config.Elements(ResourceStrings.caa(-1055687524)).Elements())
        {
            fileVariables.Add(new FileLoggerVariable(variable));
        }
    }

    private static PlcAddress Address(XElement element, int attribute)
    {
        return PlcAddress.TryParse((string)element.Attribute(ResourceStrings.caa(attribute)), out PlcAddress address) ? address : PlcAddress.None;
    }
}

// a trigger of a logger configuration
internal sealed partial class S7FileLoggerConfig
{
    protected override string GetElementName() => ResourceStrings.GetString(-1055695710);

    internal S7FileLoggerConfig(XElement element)
        : base(element)
    {
        Initialize((string)element.Attribute(ResourceStrings.Get(-1055687514)) ?? string.Empty);
        writeHeader = (bool?)element.Attribute(ResourceStrings.Get(-1055690157)) ?? false;
        isEnabled = (bool?)element.Attribute(ResourceStrings.Get(-1055690077)) ?? false;
        isActive = (bool?)element.Attribute(ResourceStrings.Get(-1055690099)) ?? false;
        createNewFile = (bool?)element.Attribute(ResourceStrings.Get(-1055690096)) ?? false;
        interval = TimeSpan.FromMilliseconds((double?)element.Attribute(ResourceStrings.Get(-1055690026)) ?? 0);
        Guid.TryParse((string)element.Attribute(ResourceStrings.Get(-1055690038)), out projectId);
        timeout = TimeSpan.FromMilliseconds((double?)element.Attribute(ResourceStrings.Get(-1055688149)) ?? 0);
        useTimestamp = (bool?)element.Attribute(ResourceStrings.Get(-1055690495)) ?? false;
        maxFileCount = (int?)element.Attribute(ResourceStrings.Get(-1055690385)) ?? 0;
        if (PlcAddress.TryParse((string)element.Attribute(ResourceStrings.Get(-1055688051)), out PlcAddress address))
        {
            triggerAddress = address;
            triggerType = S7FileLoggerTriggerType.ValueChange;
        }
    }

    private void Initialize(string triggerName)
    {
        name = triggerName;
        id = GetId();
        triggerAddress = PlcAddress.None;
        triggerType = S7FileLoggerTriggerType.Interval;
        interval = TimeSpan.FromSeconds(1);
    }
}

// a variable a logger configuration writes to its file
internal sealed partial class FileLoggerVariable
{
    protected override string GetElementName() => ResourceStrings.GetString(-1055695709);

    internal FileLoggerVariable(XElement element)
        : base(element)
    {
        SetAddress((string)element.Attribute("v274"));
        InitializeDefaults();
        name = (string)element.Attribute("v82") ?? name;
        enabled = (bool?)element.Attribute("v303") ?? enabled;
        interval = (int?)element.Attribute("v701");
    }

    private void SetAddress(string value)
    {
        address = PlcAddress.TryParse(value, out PlcAddress parsed) ? parsed : PlcAddress.None;
    }

    private void InitializeDefaults()
    {
        name = address.ToString();
        enabled = true;
        formatter = new LogValueFormatter();
        variableType = S7FileLoggerVariableType.Value;
    }
}
