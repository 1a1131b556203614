/// <summary>
/// Timestamp held by a CSV column; CsvPlugin names these columns "Timestamp:Trigger" or
/// "Timestamp:Creation".
/// </summary>
internal enum TimestampKind
{
    TriggerTimestamp,
    CreationTimestamp
}
