/*
 * Flag set for preparing a node structure; each option owns one bit, so options combine with
 * bitwise OR.
 */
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
        Recursive = 0x0008,
        SkipCheckTypeAttributes = 0x0010,
        SkipCheckTypeExistence = 0x0020,
        PrepareNewNode = 0x0040,
        UseParentIdentity = 0x0080,
    }
}
