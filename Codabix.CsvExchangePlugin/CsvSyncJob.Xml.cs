using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Codabix;
using Codabix.CsvExchangePlugin;

/// <summary>
/// A CSV line of the settings file:
/// &lt;CsvLine Id Active SyncMode BeforeSyncAction BeforeSyncMoveTo AfterSyncAction AfterSyncMoveTo&gt;
/// &lt;File Path HasHeader ColumnSeparator SyncInterval StorageType Server Username Password&gt;&lt;Column Name Node TimeValueKind TimeFormat Timestamp TimestampFormat/&gt;...&lt;/File&gt;
/// &lt;Trigger Type Interval Node Value ActionValue ActionNode/&gt;...&lt;/CsvLine&gt;
/// </summary>
internal sealed partial class CsvSyncJob
{
    public string? Id { get; set; }

    public CsvFileDefinition File => _fileDefinition;

    public bool Active { get => _active; set => _active = value; }

    public CsvFileServerSyncMode SyncMode { get => _csvFileServerSyncMode; set => _csvFileServerSyncMode = value; }

    public CsvFileServerSyncAction BeforeSyncAction { get => _beforeSyncAction; set => _beforeSyncAction = value; }

    public string? BeforeSyncMoveTo { get => _beforeSyncMoveTo; set => _beforeSyncMoveTo = value; }

    public CsvFileServerSyncAction AfterSyncAction { get => _afterSyncAction; set => _afterSyncAction = value; }

    public string? AfterSyncMoveTo { get => _afterSyncMoveTo; set => _afterSyncMoveTo = value; }

    /// <summary>
    /// The triggers: type, interval, the trigger node, the trigger (command) value, the action value and the action node.
    /// </summary>
    public List<(TriggerType type, int interval, string? node, string? value, string? actionValue, string? actionNode)> Triggers => _csvFileServerSyncTriggers;

    private static T ParseEnum<T>(XElement element, string name, T defaultValue) where T : struct, Enum =>
        (string?)element.Attribute(name) is string text ? Enum.Parse<T>(text, true) : defaultValue;

    private static int? ParseInt(XElement element, string name) =>
        (string?)element.Attribute(name) is string text ? int.Parse(text, CultureInfo.InvariantCulture) : null;

    public static CsvSyncJob FromXElement(XElement element)
    {
        XElement fileElement = element.Element("File") ?? throw new FormatException("The CsvLine has no File element.");
        var file = new CsvFileDefinition(
            (string?)fileElement.Attribute("Path") ?? string.Empty,
            (bool?)fileElement.Attribute("HasHeader") ?? false,
            ParseInt(fileElement, "SyncInterval") ?? 2000,
            ParseEnum(fileElement, "StorageType", CsvFileType.LocalFile),
            (string?)fileElement.Attribute("Server"),
            (string?)fileElement.Attribute("Username"),
            (string?)fileElement.Attribute("Password"),
            ((string?)fileElement.Attribute("ColumnSeparator") ?? ";").FirstOrDefault(';'));

        foreach (XElement column in fileElement.Elements("Column"))
        {
            file.Columns.Add(new ExchangeRuleSettings(
                ParseInt(column, "Index"),
                (string?)column.Attribute("Name"),
                new CodabixNodePath((string?)column.Attribute("Node") ?? string.Empty),
                (string?)column.Attribute("TimeValueKind") is string kind ? Enum.Parse<TimeValueKind>(kind, true) : null,
                (string?)column.Attribute("TimeFormat"),
                (string?)column.Attribute("Timestamp") is string timestamp ? Enum.Parse<TimestampKind>(timestamp, true) : null,
                (string?)column.Attribute("TimestampFormat")));
        }

        var job = new CsvSyncJob(file)
        {
            Id = (string?)element.Attribute("Id"),
            Active = (bool?)element.Attribute("Active") ?? true,
            SyncMode = ParseEnum(element, "SyncMode", CsvFileServerSyncMode.FileToSystem),
            BeforeSyncAction = ParseEnum(element, "BeforeSyncAction", CsvFileServerSyncAction.KeepFile),
            BeforeSyncMoveTo = (string?)element.Attribute("BeforeSyncMoveTo"),
            AfterSyncAction = ParseEnum(element, "AfterSyncAction", CsvFileServerSyncAction.KeepFile),
            AfterSyncMoveTo = (string?)element.Attribute("AfterSyncMoveTo"),
        };

        foreach (XElement trigger in element.Elements("Trigger"))
        {
            job.Triggers.Add((ParseEnum(trigger, "Type", TriggerType.Interval), ParseInt(trigger, "Interval") ?? 1000,
                (string?)trigger.Attribute("Node"), (string?)trigger.Attribute("Value"), (string?)trigger.Attribute("ActionValue"), (string?)trigger.Attribute("ActionNode")));
        }

        return job;
    }

    public XElement ToXElement()
    {
        var fileElement = new XElement("File",
            new XAttribute("Path", File.Path), new XAttribute("HasHeader", File.HasHeader), new XAttribute("ColumnSeparator", File.ColumnSeparator.ToString()),
            new XAttribute("SyncInterval", File.SyncInterval), new XAttribute("StorageType", File.StorageType),
            File.Server == null ? null : new XAttribute("Server", File.Server),
            File.Username == null ? null : new XAttribute("Username", File.Username),
            File.Password == null ? null : new XAttribute("Password", File.Password),
            File.Columns.Select(column => new XElement("Column",
                column.Index == null ? null : new XAttribute("Index", column.Index),
                column.Name == null ? null : new XAttribute("Name", column.Name),
                new XAttribute("Node", column.NodePath.ToString()),
                column.TimeValueKind == null ? null : new XAttribute("TimeValueKind", column.TimeValueKind),
                column.TimeFormat == null ? null : new XAttribute("TimeFormat", column.TimeFormat),
                column.TimestampKind == null ? null : new XAttribute("Timestamp", column.TimestampKind),
                column.TimestampFormat == null ? null : new XAttribute("TimestampFormat", column.TimestampFormat))));

        return new XElement("CsvLine",
            Id == null ? null : new XAttribute("Id", Id),
            new XAttribute("Active", Active), new XAttribute("SyncMode", SyncMode),
            new XAttribute("BeforeSyncAction", BeforeSyncAction), BeforeSyncMoveTo == null ? null : new XAttribute("BeforeSyncMoveTo", BeforeSyncMoveTo),
            new XAttribute("AfterSyncAction", AfterSyncAction), AfterSyncMoveTo == null ? null : new XAttribute("AfterSyncMoveTo", AfterSyncMoveTo),
            fileElement,
            Triggers.Select(trigger => new XElement("Trigger",
                new XAttribute("Type", trigger.type), new XAttribute("Interval", trigger.interval),
                trigger.node == null ? null : new XAttribute("Node", trigger.node),
                trigger.value == null ? null : new XAttribute("Value", trigger.value),
                trigger.actionValue == null ? null : new XAttribute("ActionValue", trigger.actionValue),
                trigger.actionNode == null ? null : new XAttribute("ActionNode", trigger.actionNode))));
    }
}

internal sealed partial class CsvFileDefinition
{
    public string Path => _filePath;

    public bool HasHeader => _hasHeader;

    public char ColumnSeparator => _separator;

    /// <summary>
    /// The sync interval in milliseconds.
    /// </summary>
    public int SyncInterval => _syncInterval;

    public CsvFileType StorageType => _fileType;

    public string? Server => _host;

    public string? Username => _userName;

    public string? Password => _password;

    public ColumnCollection Columns => _columns;
}

internal sealed partial class ExchangeRuleSettings
{
    public int? Index => _index;

    public string? Name => _name;

    public CodabixNodePath NodePath => _nodePath;

    public TimeValueKind? TimeValueKind => _timeValueKind;

    public string? TimeFormat => _timeFormat;

    public TimestampKind? TimestampKind => _timestampKind;

    public string? TimestampFormat => _timestampFormat;
}
