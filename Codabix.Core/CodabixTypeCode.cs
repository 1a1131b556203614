using System;

namespace Codabix
{
    public enum CodabixTypeCode
    {
        String = 10, // string
        Blob = 11, // blob / byte array

        Null = 20,
        Boolean = 21, // bool
        SByte = 22, // sbyte
        Byte = 23, // byte
        Int16 = 24, // short
        UInt16 = 25, // ushort
        Int32 = 26, // int
        UInt32 = 27, // uint
        Int64 = 28, // long
        UInt64 = 29, // ulong
        Single = 30, // float
        Double = 31, // double
        DateTime = 32, // DateTime
        TimeSpan = 33, // TimeSpan

        Object = 100, // custom object serialized as json
        Decimal = 34,

        // Names under which callers use the same type codes.
        Int8 = SByte,
        UInt8 = Byte,
        Struct = Object,
        Class = Object,
        Element = Object,
        any = Object,
    }
}
