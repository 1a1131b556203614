using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Codabix;

internal sealed partial class NameList
{
    public int Count => names.Length;

    public string this[int index] => names[index];

    /// <summary>
    /// Joins the names to a CSV line (a name that holds the separator, a quote or a line break is quoted).
    /// </summary>
    public string ToLine(char separator)
    {
        var builder = new StringBuilder();
        for (int i = 0; i < names.Length; i++)
        {
            if (i > 0) builder.Append(separator);
            string name = names[i] ?? string.Empty;
            if (name.IndexOfAny(new[] { separator, '"', '\r', '\n' }) >= 0)
                builder.Append('"').Append(name.Replace("\"", "\"\"")).Append('"');
            else
                builder.Append(name);
        }

        return builder.Append("\r\n").ToString();
    }

    /// <summary>
    /// Splits CSV text into its lines of names (quoted names may hold separators, quotes and line breaks).
    /// </summary>
    public static List<NameList> Parse(string text, char separator)
    {
        var lines = new List<NameList>();
        var fields = new List<string>();
        var field = new StringBuilder();
        bool quoted = false, lineHasContent = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                else quoted = false;
            }
            else if (c == '"') { quoted = true; lineHasContent = true; }
            else if (c == separator) { fields.Add(field.ToString()); field.Clear(); lineHasContent = true; }
            else if (c == '\r' || c == '\n')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                if (lineHasContent || field.Length > 0) { fields.Add(field.ToString()); lines.Add(new NameList(fields.ToArray())); }
                fields.Clear(); field.Clear(); lineHasContent = false;
            }
            else { field.Append(c); lineHasContent = true; }
        }

        if (lineHasContent || field.Length > 0) { fields.Add(field.ToString()); lines.Add(new NameList(fields.ToArray())); }
        return lines;
    }
}

internal abstract partial class ColumnBase
{
    public int Index => columnIndex;

    public string Name => columnName;

    /// <summary>
    /// The column's text in a row written at the trigger time.
    /// </summary>
    public abstract string GetText(DateTime triggerTime);
}

internal sealed partial class TimestampColumn
{
    public TimestampKind Kind => mode;

    public override string GetText(DateTime triggerTime) =>
        string.IsNullOrEmpty(format) ? triggerTime.ToString("o", CultureInfo.InvariantCulture) : triggerTime.ToLocalTime().ToString(format, CultureInfo.InvariantCulture);

    public DateTime ParseTime(string text) =>
        string.IsNullOrEmpty(format) ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeLocal)
            : DateTime.ParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).ToUniversalTime();
}

internal sealed partial class NodeChannelSettings
{
    /// <summary>
    /// The node the column reads or writes (a column node is a link to it).
    /// </summary>
    public ICodabixNode Node => _node.VirtualLinkDestination ?? _node;

    public override string GetText(DateTime triggerTime)
    {
        object? value = _node.Value?.Value;
        if (value is DateTime dateTime && _timeValueKind == TimeValueKind.DateTime && !string.IsNullOrEmpty(_timeFormat))
            return dateTime.ToLocalTime().ToString(_timeFormat, CultureInfo.InvariantCulture);
        if (value is TimeSpan timeSpan && _timeValueKind == TimeValueKind.TimeSpan && !string.IsNullOrEmpty(_timeFormat))
            return timeSpan.ToString(_timeFormat, CultureInfo.InvariantCulture);
        return (string?)CodabixConvert.ChangeType(value, CodabixTypeCode.String, CultureInfo.InvariantCulture) ?? string.Empty;
    }

    /// <summary>
    /// The node value of a column's text, in the node's value type.
    /// </summary>
    public object? ParseValue(string text)
    {
        if (_timeValueKind == TimeValueKind.DateTime && !string.IsNullOrEmpty(_timeFormat))
            return DateTime.ParseExact(text, _timeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).ToUniversalTime();
        if (_timeValueKind == TimeValueKind.TimeSpan && !string.IsNullOrEmpty(_timeFormat))
            return TimeSpan.ParseExact(text, _timeFormat, CultureInfo.InvariantCulture);
        return CodabixConvert.ChangeType(text, _node.ValueType, CultureInfo.InvariantCulture);
    }
}
