/*
 * Load flags whose Default is Recursive, bit 0b00001000.
 */
using System;

namespace Codabix.EntityModel
{
    [Flags]
    public enum CodabixEntityLoadOptions
    {
        None = 0b00000000,
        Recursive = 0b00001000,
        Default = Recursive,
    }
}
