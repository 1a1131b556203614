/*
 * Sync direction stored on a channel. CsvPlugin fills it by casting the configured sync mode, so
 * member order matters.
 */
using Codabix.EntityModel;

namespace Codabix.CsvExchangePlugin
{
    [CodabixType(Name = "CsvFileSyncMode", DisplayName = "CSV File Sync Mode")]
    enum FileSyncMode
    {
        [CodabixTypeValue(Name = "FileToSystem", DisplayName = "File To System")]
        FileToSystem,

        [CodabixTypeValue(Name = "SystemToFile", DisplayName = "System To File")]
        SystemToFile
    }
}
