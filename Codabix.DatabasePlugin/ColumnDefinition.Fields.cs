using Codabix;

internal sealed partial class ColumnDefinition
{
	readonly string _varName;
	readonly DataKind _operationType;
	readonly string? _warningOutput;
	readonly int? _customCommandCommandTimeout;
	readonly string? _firstCommand;
	readonly string? _customCommand;
	readonly bool? _useFirstCommand;
	readonly int? _firstCommandThreshold;
	readonly int? _systemTransactionTimeout;
	readonly int? _commandTimeout;
	readonly string? _dbName;
	readonly string? _sourceTable;
	readonly string? _isolationLevel;
	readonly string _ownerKey;

	public ColumnDefinition(string ownerKey, string varName, DataKind operationType, string? warningOutput, int? customCommandCommandTimeout, string? firstCommand, string? customCommand, bool? useFirstCommand, int? firstCommandThreshold, int? systemTransactionTimeout, int? commandTimeout, string? dbName, string? sourceTable, string? isolationLevel)
	{
		_ownerKey = ownerKey;
		_varName = varName;
		_operationType = operationType;
		_warningOutput = warningOutput;
		_customCommandCommandTimeout = customCommandCommandTimeout;
		_firstCommand = firstCommand;
		_customCommand = customCommand;
		_useFirstCommand = useFirstCommand;
		_firstCommandThreshold = firstCommandThreshold;
		_systemTransactionTimeout = systemTransactionTimeout;
		_commandTimeout = commandTimeout;
		_dbName = dbName;
		_sourceTable = sourceTable;
		_isolationLevel = isolationLevel;
	}
}
