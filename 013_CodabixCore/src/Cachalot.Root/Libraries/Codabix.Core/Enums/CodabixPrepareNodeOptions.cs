using System;

namespace Codabix
{
    [Flags]
    public enum CodabixPrepareNodeOptions
    {
        None = 0x0000,
        StripNames = 0x0001,
        ClearRedundantNames = 0x0002,
        RenameDuplicates = 0x0004,
    }
}
