/*
 * Settings for one exchange rule: an optional column index and name, the node path, and optional
 * time value and timestamp kinds with their formats.
 */
using Codabix;

using Lorvirix;

internal sealed partial class ExchangeRuleSettings
{
    private int? _index;
    private string? _name;
    private CodabixNodePath _nodePath;
    private TimeValueKind? _timeValueKind;
    private string? _timeFormat;
    private TimestampKind? _timestampKind;
    private string? _timestampFormat;

    public ExchangeRuleSettings(int? index, string? name, CodabixNodePath nodePath, TimeValueKind? timeValueKind, string? timeFormat, TimestampKind? timestampKind, string? timestampFormat)
    {
        // A null index skips the check; a given index must lie between 0 and int.MaxValue, so -1
        // is rejected and 0 is accepted.
        if (index.HasValue)
            Guard.DenyOutOfRange(index.Value, nameof(index), 0, int.MaxValue);

        _index = index;
        _name = name;
        _nodePath = nodePath;
        _timeValueKind = timeValueKind;
        _timeFormat = timeFormat;
        _timestampKind = timestampKind;
        _timestampFormat = timestampFormat;
    }
}
