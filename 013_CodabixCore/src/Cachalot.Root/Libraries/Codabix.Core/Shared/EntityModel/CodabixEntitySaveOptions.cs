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
        IncludeAll = IncludeUnmodified | IncludeModified,
        Default = CreateIfMissing | UpdateIfExists
            | Recursive | IncludeAll,
    }
}
