using System;
using System.Collections.ObjectModel;
using System.Reflection;

// The S7 file logger's project model (an XmlProjectNode holds the logger configurations, FileLoggerConfig, with their
// triggers, S7FileLoggerConfig, and variables, FileLoggerVariable): the kinds its settings take, written from the
// names the configurations give them.
namespace IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models
{
    internal enum S7FileLoggerDeviceType
    {
        S7300_400,
        S71200,
        S71500,
        Logo
    }

    internal enum S7FileLoggerChannelType
    {
        OperationPanel,
        ProgrammerDevice,
        Other
    }

    internal enum S7FileLoggerStorageType
    {
        DataBlock,
        Flags
    }

    internal enum S7FileLoggerFileFormat
    {
        Csv,
        Text
    }

    internal enum S7FileLoggerTriggerType
    {
        Interval,
        Flag,
        ValueChange,
        Conditional
    }

    internal enum S7FileLoggerVariableType
    {
        Value,
        Text
    }

    internal enum S7FileLoggerVariableAggregation
    {
        None,
        Minimum,
        Maximum,
        Average
    }

    internal enum S7FileLoggerFormatType
    {
        Numeric,
        Date,
        Time,
        DateTime,
        Binary,
        Hexadecimal,
        Boolean
    }
}

namespace Lorvirix.Diagnostics
{
    internal enum FileLoggerMode
    {
        Overwrite,
        Append
    }

    internal enum TimeStampType
    {
        Local,
        Utc
    }
}

// the label an enum member is shown with (EnumInfo reads it)
[AttributeUsage(AttributeTargets.Field)]
internal sealed class FieldLabelAttribute : Attribute
{
    public FieldLabelAttribute(string label)
    {
        Label = label;
    }

    public string Label { get; }
}

// the text of an enum member: its label, else its name
internal static class EnumLabels
{
    public static string GetLabel(Enum value)
    {
        FieldInfo field = value.GetType().GetField(value.ToString());
        return field?.GetCustomAttribute<FieldLabelAttribute>()?.Label ?? value.ToString();
    }

    // the enum member written as GetLabel writes it (its label or its name); the default where none is
    public static T Parse<T>(string text) where T : struct, Enum
    {
        foreach (T value in Enum.GetValues<T>())
        {
            if (GetLabel(value) == text || value.ToString() == text)
            {
                return value;
            }
        }
        return default;
    }
}

internal static class EnumTextHelper
{
    public static string GetText(Enum value) => EnumLabels.GetLabel(value);
}

// how a logger writes its files
[Flags]
internal enum LoggerFileFlags
{
    None = 0,
    AppendFile = 1
}

// an object identified by a GUID
internal abstract class GuidIdentifiedObject
{
    private Guid id = Guid.NewGuid();

    public Guid GetId() => id;

    protected void SetId(Guid value)
    {
        id = value;
    }
}

// the logger configurations of a file logger project, keyed by their identifier
internal sealed class LookupCollection : KeyedCollection<Guid, FileLoggerConfig>
{
    protected override Guid GetKeyForItem(FileLoggerConfig item) => item.GetId();
}

// the variables of a logger configuration, keyed by their identifier
internal sealed class IdentifiedItemCollection : KeyedCollection<Guid, FileLoggerVariable>
{
    protected override Guid GetKeyForItem(FileLoggerVariable item) => item.GetId();
}

namespace IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models
{
    internal enum S7FileLoggerNumericFormat
    {
        Decimal,
        Scientific
    }

    internal enum S7FileLoggerBinaryFormat
    {
        Bits,
        Bytes
    }

    internal enum S7FileLoggerHexadecimalFormat
    {
        Upper,
        Lower
    }
}

// how a logged variable's value is written (its format type and the format of each type)
internal sealed class LogValueFormatter
{
    private IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerFormatType formatType;
    private IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerNumericFormat numericFormat;
    private IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerBinaryFormat binaryFormat;
    private IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerHexadecimalFormat hexadecimalFormat;
    private string dateFormat = "d";
    private string timeFormat = "T";
    private string dateTimeFormat = "G";
    private string trueText = bool.TrueString;
    private string falseText = bool.FalseString;
    private int decimalPlaces;

    public IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerFormatType GetFormatType() => formatType;

    public IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerNumericFormat GetNumericFormat() => numericFormat;

    public IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerBinaryFormat GetBinaryFormat() => binaryFormat;

    public IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models.S7FileLoggerHexadecimalFormat GetHexadecimalFormat() => hexadecimalFormat;

    public string GetDateFormat() => dateFormat;

    public string GetTimeFormat() => timeFormat;

    public string GetDateTimeFormat() => dateTimeFormat;

    public string GetTrueText() => trueText;

    public string GetFalseText() => falseText;

    public int GetDecimalPlaces() => decimalPlaces;
}
