/*
 * Merge target flags; Both sets bits 1 and 2, value 3.
 */
using System;

namespace Codabix.EntityModel
{
    [Flags]
    public enum CodabixEntityMergeTargets
    {
        Entity = 0x0001,
        Store = 0x0002,
        Both = Entity | Store,
    }
}
