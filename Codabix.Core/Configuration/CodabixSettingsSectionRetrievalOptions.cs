/*
 * Settings retrieval flags; Replace combines CreateIfMissing and ClearIfExist into 0x0005, and
 * Create aliases CreateNew.
 */
using System;

namespace Codabix.Configuration
{
    [Flags]
    public enum CodabixSettingsSectionRetrievalOptions
    {
        Default = 0x0000,
        CreateIfMissing = 0x0001,
        CreateNew = 0x0002,
        ClearIfExist = 0x0004,
        Create = CreateNew,
        Replace = CreateIfMissing | ClearIfExist,
    }
}
