/*
 * File handling choices before and after a sync, assigned by numeric cast.
 */
using Codabix.EntityModel;

namespace Codabix.CsvExchangePlugin
{
    [CodabixType(Name = "CsvFileSyncAction", DisplayName = "CSV File Sync Action")]
    enum FileSyncAction
    {
        Keep, 
        Truncate, 
        Delete, 
        Move
    }
}
