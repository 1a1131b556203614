using Codabix.EntityModel;

namespace Codabix.ExcelExchangePlugin
{
    /// <summary>
    /// Represents the excel file type variants.
    /// </summary>
    public enum ExcelFileType
    {
        /// <summary>
        /// The locally-stored Excel file.
        /// </summary>
        LocalFile, // base-relative excel file

        /// <summary>
        /// The remote SSH-based file.
        /// </summary>
        SftpFile,

        /// <summary>
        /// The remote SCP-based file.
        /// </summary>
        ScpFile,
    }
}
