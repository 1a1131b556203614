/*
 * Storage kind of a CSV file as a Codabix type. CsvPlugin casts CsvFileType to it by value, so
 * Local, Sftp and Scp must keep CsvFileType's order.
 */
using Codabix.EntityModel;

namespace Codabix.CsvExchangePlugin
{
    [CodabixType(Name = "CsvFileStorageType", DisplayName = "CSV File Storage Type")]
    enum FileStorageType
    {
        [CodabixTypeValue(Name = "Local", DisplayName = "Local")]
        Local,

        [CodabixTypeValue(Name = "SFTP", DisplayName = "SFTP")]
        Sftp,

        [CodabixTypeValue(Name = "SCP", DisplayName = "SCP")]
        Scp
    }
}
