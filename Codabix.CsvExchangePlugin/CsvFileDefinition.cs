/*
 * Describes one CSV file: its path, header flag, sync interval, local or remote kind with optional
 * host and credentials, separator, and a column collection.
 */
using Codabix.CsvExchangePlugin;

using Lorvirix;

internal sealed partial class CsvFileDefinition
{
    private ColumnCollection _columns;
    private string _filePath;
    private char _separator;
    private CsvFileType _fileType;
    private string? _host;
    private string? _userName;
    private string? _password;
    private int _syncInterval;
    private bool _hasHeader;

    /// <summary>
    /// With the defaults, the definition describes a local file with no host or credentials and a
    /// semicolon separator.
    /// </summary>
    public CsvFileDefinition(string filePath, bool hasHeader, int syncInterval, CsvFileType fileType = CsvFileType.LocalFile, string? host = null, string? userName = null, string? password = null, char separator = ';')
    {
        // Only the path is validated; the other arguments, such as the sync interval, are kept as
        // given.
        Guard.DenyNullOrEmpty(filePath, nameof(filePath));

        _filePath = filePath;
        _hasHeader = hasHeader;
        _syncInterval = syncInterval;
        _fileType = fileType;
        _host = host;
        _userName = userName;
        _password = password;
        _separator = separator;
        // Columns start empty.
        _columns = new ColumnCollection();
    }
}
