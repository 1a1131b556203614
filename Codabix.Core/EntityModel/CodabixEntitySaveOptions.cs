/*
 * Save flags, each one bit from 0b1 to 0b1000_00000000; IncludeAll is 16 | 32 = 48.
 */
using System;

namespace Codabix.EntityModel
{
    [Flags]
    public enum CodabixEntitySaveOptions
    {
        None = 0b00000000,
        CreateIfMissing = 0b00000001,
        UpdateIfExists = 0b00000010,
        UpdateIfModified = 0b00000100,
        Recursive = 0b00001000,
        IncludeUnmodified = 0b00010000,
        IncludeModified = 0b00100000,
        External = 0b01000000,
        Load = 0b10000000,
        Backup = 0b1_00000000,
        ClearDataList = 0b10_00000000,
        IgnoreHistoryData = 0b100_00000000,
        Silent = 0b1000_00000000,
        IncludeAll = IncludeUnmodified | IncludeModified,
        /// <summary>
        /// Default is 1 | 2 | 8 | 16 | 32 = 59: create, update, recurse and include modified and
        /// unmodified, leaving UpdateIfModified and every higher bit off.
        /// </summary>
        Default = CreateIfMissing | UpdateIfExists
            | Recursive | IncludeAll,
    }
}
