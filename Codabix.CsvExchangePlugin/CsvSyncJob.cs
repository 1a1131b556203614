/*
 * Sync job state for one file definition: actions before and after a sync with optional move
 * targets, an active flag, a folder path, a sync mode and trigger, and a list of triggers.
 */
using System.Collections.Generic;

using Codabix.CsvExchangePlugin;

using Lorvirix;

internal sealed partial class CsvSyncJob
{
    private Codabix.CsvExchangePlugin.CsvFileServerSyncAction _beforeSyncAction;
    private string? _beforeSyncMoveTo;
    private Codabix.CsvExchangePlugin.CsvFileServerSyncAction _afterSyncAction;
    private string? _afterSyncMoveTo;
    private readonly CsvFileDefinition _fileDefinition;
    private bool _active;
    private string? _csvFolderPath;
    private Codabix.CsvExchangePlugin.CsvFileServerSyncMode _csvFileServerSyncMode;
    private Codabix.CsvExchangePlugin.CsvFileServerSyncTrigger _csvFileServerSyncTrigger;
    /// <summary>
    /// Each trigger entry carries its type and interval, plus an optional node, value, action value
    /// and action node as strings.
    /// </summary>
    private readonly List<(TriggerType type, int interval, string? node, string? value, string? actionValue, string? actionNode)> _csvFileServerSyncTriggers;

    public CsvSyncJob(CsvFileDefinition fileDefinition)
    {
        Guard.DenyNull(fileDefinition, nameof(fileDefinition));

        _fileDefinition = fileDefinition;

        // A new job starts active.
        _active = true;

        // The trigger list starts empty, so a job has no triggers until some are added.
        _csvFileServerSyncTriggers = new List<(TriggerType, int, string?, string?, string?, string?)>();
    }
}
