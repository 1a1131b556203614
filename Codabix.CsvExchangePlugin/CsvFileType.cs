/*
 * Location kind of a configured CSV file; ParseServerPath prefixes only LocalFile relative paths.
 */
namespace Codabix.CsvExchangePlugin
{
    public enum CsvFileType
    {
        LocalFile,
        SftpFile,
        ScpFile
    }
}
