// The trigger actions' time is named FileServerSyncAction by the trigger classes: one enum under two names.
global using FileServerSyncAction = CsvExchangeActionTime;
// A column entity is itself the collection of its sub columns (CsvExchangeChannel.ColumnsFlat).
global using EntityObjectBase = CsvExchangeColumnCollection;

using Codabix;
using Codabix.EntityModel;

[CodabixType(Name = "CsvTriggerType", DisplayName = "CSV Trigger Type")]
internal enum TriggerType
{
    [CodabixTypeValue(Name = "Interval", DisplayName = "Interval")]
    Interval,
    [CodabixTypeValue(Name = "ValueChange", DisplayName = "Value Change")]
    ValueChange,
    [CodabixTypeValue(Name = "Command", DisplayName = "Command")]
    Command,
    EdgeValue,
    // the import's names of the runtime's node triggers: a node and a value (Command), a node alone (ValueChange)
    WriteNodeValue = Command,
    WriteNodeValueOrAlways = ValueChange
}

internal enum CsvExchangeActionTime
{
    BeforeRead,
    AfterRead,
    BeforeWrite,
    AfterWrite
}

[CodabixEntity(Name = "Triggers", KeyType = CodabixEntityKeyType.Name)]
internal sealed class CsvExchangeTriggerCollection : CodabixEntityObjectCollection<CsvTriggerEntity>
{
}

[CodabixEntity(Name = "Columns", KeyType = CodabixEntityKeyType.Name)]
internal class CsvExchangeColumnCollection : CodabixEntityObjectCollection<BoundEntity>
{
}

[CodabixEntity(KeyType = CodabixEntityKeyType.Name)]
internal sealed class FileTriggerActions : CodabixEntityObjectCollection<TriggerActionEntity>
{
}

/// <summary>
/// The CSV lines of the plugin's settings file.
/// </summary>
internal sealed class EntryList : List<CsvSyncJob>
{
}

/// <summary>
/// The columns of a CSV line in the plugin's settings file.
/// </summary>
internal sealed class ColumnCollection : List<ExchangeRuleSettings>
{
}

/// <summary>
/// The node type of a column node (the other nodes below the columns are folders of columns).
/// </summary>
internal static class NodeType
{
    public const Codabix.CodabixNodeType Node = Codabix.CodabixNodeType.Value;
}
