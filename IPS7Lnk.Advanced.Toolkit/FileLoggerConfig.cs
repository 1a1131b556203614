/*
 * Holds the settings of one file logger and writes them out as XML: PLC connection, trigger,
 * diagnostics, storage, file output, key configurations and file variables. One constructor fills
 * defaults for a new archive name through InitializeDefaults. The other hands an existing element
 * to the base and then to Initialize. ToXElement starts from the base element and appends the
 * archive name as an attribute. It then adds a device element, an element with diagnostics,
 * storage and file settings plus the key configurations, and finally a list of file variables.
 */
using System;
using System.Xml.Linq;

internal sealed partial class FileLoggerConfig
    : GuidedXmlElement
{
    private IPS7Lnk.Advanced.PlcAddress parameterBlockAddress;
    private IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerAcknowledgementType acknowledgementType;
    private System.Net.IPAddress ipAddress;
    private bool diagnosticsEnabled;

    private int connectionTimeout;
    private int plcNumber;
    private string staticPathFileName, uniqueFileNameTemplate;
    private PlcDeviceProxy device;
    private IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerDeviceType deviceType;
    private string headerLineTemplate;
    private bool flushContentOnEachWrite;
    private int diagnosticsTimeout;
    private IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerFileFormat fileFormat;
    private string fileExtension;
    private bool createBackupOnOverwrite;
    private IPS7Lnk.Advanced.PlcAddress triggerAddress;
    /// <summary>
    /// Serialised as its TotalMilliseconds value, not as a TimeSpan string.
    /// </summary>
    private TimeSpan triggerInterval;
    private Lorvirix.Diagnostics.FileLoggerMode writeMode;
    private LoggerFileFlags fileFlags;
    private bool overwriteOnSameTimeStamp;
    private string archiveName;
    private OriginKind origin;
    private XmlProjectNode project;
    private int rack;
    private int mpiTimeout;
    private IPS7Lnk.Advanced.PlcAddress responseValueAddress;
    private TimeSpan delayBetweenTelegrams;
    private int readWriteTimeout;
    private int readWriteResendCounter;
    private IPS7Lnk.Advanced.PlcAddress incomingWriteTriggerAddress;
    private int slot;
    private int readTimeout;
    private int readResendCounter;
    private IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerStorageType storageType;
    private string footerLineTemplate;
    private string fileIntervalLineTemplate;
    private Lorvirix.Diagnostics.TimeStampType timeStampType;
    private int accessPoint;

    /// <summary>
    /// Each item is written as an S7FileLoggerConfig element inside the diagnostics element.
    /// </summary>
    private ProjectItemCollection keyConfigurations;
    private IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerChannelType channelType;

    private bool timeStampEnabled;
    private bool useIsoOverTcp;
    private bool triggerActive;
    private bool readWritePartialDataBlockEnabled;
    private bool readPartialDataBlockEnabled;
    /// <summary>
    /// Each item is written as a FileLoggerVariable element in a list that is a direct child of the
    /// root.
    /// </summary>
    private IdentifiedItemCollection fileVariables;

    /// <summary>
    /// Creates a new configuration for the given archive name, with its fields filled by
    /// InitializeDefaults.
    /// </summary>
    public FileLoggerConfig(XmlProjectNode project, string archiveName)
        : base()
    {
        this.InitializeDefaults(project, archiveName);
    }

    /// <summary>
    /// Rebuilds a configuration from stored XML; the base constructor receives the same element
    /// before Initialize reads this class's values from it.
    /// </summary>
    internal FileLoggerConfig(XmlProjectNode project, XElement configXml)
        : base(configXml)
    {
        this.Initialize(project, configXml);
    }

    public override XElement ToXElement()
    {
        // Starts from the base class element, so the base content comes first and this method only
        // appends to it.
        XElement _config = base.ToXElement();

        _config.Add(
            new XAttribute(ResourceStrings.caa(-1055687514), this.archiveName));

        // The device element holds the device type, IP address, rack and slot. It nests a channel
        // element (PLC number, access point, MPI timeout, ISO-over-TCP flag, connection timeout)
        // and a trigger element (active flag, address, interval in milliseconds). Enum values are
        // written through EnumLabels.GetLabel rather than as enum names. ipAddress is a class and
        // ToString is called on it, so it must be set before serialising.
        _config.Add(new XElement(ResourceStrings.caa(-1055688097),
            new XAttribute(ResourceStrings.caa(-1055688010), EnumLabels.GetLabel(this.deviceType)),
            new XAttribute(ResourceStrings.caa(-1055688321), this.ipAddress.ToString()),
            new XAttribute(ResourceStrings.caa(-1055687933), this.rack),
            new XAttribute(ResourceStrings.caa(-1055687914), this.slot),
            new XElement(ResourceStrings.caa(-1055687491),
                new XAttribute(ResourceStrings.caa(-1055688010), EnumLabels.GetLabel(this.channelType)),
                new XAttribute(ResourceStrings.caa(-1055689098), this.plcNumber),
                new XAttribute(ResourceStrings.caa(-1055689149), this.accessPoint),
                new XAttribute(ResourceStrings.caa(-1055689043), this.mpiTimeout),
                new XAttribute(ResourceStrings.caa(-1055689034), this.useIsoOverTcp),
                new XAttribute(ResourceStrings.caa(-1055689058), this.connectionTimeout)),
            new XElement(ResourceStrings.caa(-1055688990),
                new XAttribute(ResourceStrings.caa(-1055688976), this.triggerActive),
                new XAttribute(ResourceStrings.caa(-1055688995), this.triggerAddress.ToString()),
                new XAttribute(ResourceStrings.caa(-1055689438), this.triggerInterval.TotalMilliseconds))));

        // This element holds the diagnostics flag and timeout. It nests a storage element with
        // separate read and read-write sub-elements and a file element. The read and read-write
        // sub-elements reuse the same attribute names for resend counter, timeout and
        // partial-block flag, so only the element name tells them apart. TimeSpans become
        // milliseconds: a telegram delay of 1.5 s is written as 1500. Only the AppendFile bit of
        // fileFlags is written, as a bool. Null header and footer templates become empty strings.
        // The other strings have no such fallback, and XAttribute rejects null values, so they
        // must be set.
        var _conDiag = new XElement(ResourceStrings.caa(-1055689464),
                    new XAttribute(ResourceStrings.caa(-1055689446), this.diagnosticsEnabled),
                    new XAttribute(ResourceStrings.caa(-1055689373), this.diagnosticsTimeout),
                    new XElement(ResourceStrings.caa(-1055689399),
                        new XAttribute(ResourceStrings.caa(-1055689384), EnumLabels.GetLabel(this.storageType)),
                        new XAttribute(ResourceStrings.caa(-1055689306), this.timeStampEnabled),
                        new XAttribute(ResourceStrings.caa(-1055689329), this.parameterBlockAddress.ToString()),
                        new XAttribute(ResourceStrings.caa(-1055689328), EnumLabels.GetLabel(this.acknowledgementType)),
                        new XElement(ResourceStrings.caa(-1055689226),
                            new XAttribute(ResourceStrings.caa(-1055689270), this.readResendCounter),
                            new XAttribute(ResourceStrings.caa(-1055689252), this.readTimeout),
                            new XAttribute(ResourceStrings.caa(-1055689695), this.readPartialDataBlockEnabled)),
                        new XElement(ResourceStrings.caa(-1055689727),
                            new XAttribute(ResourceStrings.caa(-1055689270), this.readWriteResendCounter),
                            new XAttribute(ResourceStrings.caa(-1055689252), this.readWriteTimeout),
                            new XAttribute(ResourceStrings.caa(-1055689695), this.readWritePartialDataBlockEnabled),
                            new XAttribute(ResourceStrings.caa(-1055688149), this.delayBetweenTelegrams.TotalMilliseconds),
                            new XAttribute(ResourceStrings.caa(-1055689708), this.incomingWriteTriggerAddress.ToString()),
                            new XAttribute(ResourceStrings.caa(-1055689629), this.responseValueAddress.ToString()))),
                    new XElement(ResourceStrings.caa(-1055689616),
                        new XAttribute(ResourceStrings.caa(-1055688010), EnumLabels.GetLabel(this.fileFormat)),
                        new XAttribute(ResourceStrings.caa(-1055689659), EnumLabels.GetLabel(this.writeMode)),
                        new XAttribute(ResourceStrings.caa(-1055689640), (this.fileFlags & LoggerFileFlags.AppendFile) == LoggerFileFlags.AppendFile),
                        new XAttribute(ResourceStrings.caa(-1055689561), this.overwriteOnSameTimeStamp),
                        new XAttribute(ResourceStrings.caa(-1055689588), this.headerLineTemplate ?? string.Empty),
                        new XAttribute(ResourceStrings.caa(-1055689576), this.footerLineTemplate ?? string.Empty),
                        new XAttribute(ResourceStrings.caa(-1055689501), this.fileExtension),
                        new XAttribute(ResourceStrings.caa(-1055689486), this.createBackupOnOverwrite),
                        new XAttribute(ResourceStrings.caa(-1055689507), EnumLabels.GetLabel(this.timeStampType)),
                        new XAttribute(ResourceStrings.caa(-1055689943), this.uniqueFileNameTemplate),
                        new XAttribute(ResourceStrings.caa(-1055689933), this.staticPathFileName),
                        new XAttribute(ResourceStrings.caa(-1055689984), this.fileIntervalLineTemplate),
                        new XAttribute(ResourceStrings.caa(-1055689967), this.flushContentOnEachWrite)));

        // The key configuration list is attached inside the diagnostics element rather than to the
        // root.
        XElement _configItem = new XElement(ResourceStrings.caa(-1055689866));

        // The typed foreach casts each item, so an item that is not an S7FileLoggerConfig throws
        // InvalidCastException.
        foreach (S7FileLoggerConfig key in this.keyConfigurations)
        {
            _configItem.Add(key.ToXElement());
        }

        _conDiag.Add(_configItem);

        _config.Add(_conDiag);

        // The same variable is reused for the file variable list, which is added to the root after
        // the diagnostics element.
        _configItem = new XElement(ResourceStrings.caa(-1055687524));

        foreach (FileLoggerVariable file in this.fileVariables)
        {
            _configItem.Add(file.ToXElement());
        }

        _config.Add(_configItem);

        return _config;
    }
}
