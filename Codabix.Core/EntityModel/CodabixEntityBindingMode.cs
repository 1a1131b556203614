/*
 * Binding modes from OneTime 1 to TwoWay 4, with Disabled at -1 and Inherited aliasing Default 0.
 */
using System;

namespace Codabix.EntityModel
{
    public enum CodabixEntityBindingMode
    {
        Disabled = unchecked((Int32)(-1)),
        Default = 0x0000,
        OneTime = 0x0001,
        OneWay = 0x0002,
        OneWayToNode = 0x0003,
        TwoWay = 0x0004,
        Inherited = Default,
    }
}
