using System.Collections.Generic;

using Codabix.CsvExchangePlugin;

using Lorvirix;

internal sealed partial class CsvSyncJob
{
    private Codabix.CsvExchangePlugin.CsvFileServerSyncAction _firstCsvFileServerSyncAction;
    private string? _firstCsvFileServerSyncActionArguments;
    private Codabix.CsvExchangePlugin.CsvFileServerSyncAction _secondCsvFileServerSyncAction;
    private string? _secondCsvFileServerSyncActionArguments;
    private readonly CsvFileDefinition _fileDefinition;
    private bool _readAll;
    private string? _csvFolderPath;
    private Codabix.CsvExchangePlugin.CsvFileServerSyncMode _csvFileServerSyncMode;
    private Codabix.CsvExchangePlugin.CsvFileServerSyncTrigger _csvFileServerSyncTrigger;
    private readonly List<(TriggerType csvFileServerSyncTriggerType, int interval, string? node, string? leftNode, string? compare, string? rightNode)> _csvFileServerSyncTriggers;

    public CsvSyncJob(CsvFileDefinition fileDefinition)
    {
        Guard.DenyNull(fileDefinition, nameof(fileDefinition));

        _fileDefinition = fileDefinition;

        _readAll = true;

        _csvFileServerSyncTriggers = new List<(TriggerType, int, string?, string?, string?, string?)>();
    }
}
