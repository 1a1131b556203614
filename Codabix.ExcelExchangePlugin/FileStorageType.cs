using System;
using Codabix.EntityModel;

namespace Codabix.ExcelExchangePlugin
{
    /// <summary>
    /// Represents the Excel file storage types.
    /// </summary>
    [CodabixType( Name = "ExcelFileStorageType", DisplayName = "Excel File Storage Type" )]
    enum FileStorageType
    {
        /// <summary>
        /// The file stored local.
        /// </summary>
        [CodabixTypeValue( Name = "Local", DisplayName = "Local" )]
        Local,

        /// <summary>
        /// The file stored to remote SFTP.
        /// </summary>
        [CodabixTypeValue( Name = "SFTP", DisplayName = "SFTP" )]
        Sftp,

        /// <summary>
        /// The file stored to remote SCP.
        /// </summary>
        [CodabixTypeValue( Name = "SCP", DisplayName = "SCP" )]
        Scp,

        /// <summary>
        /// The channel's name for the local storage.
        /// </summary>
        Drive = Local,
    }
}
