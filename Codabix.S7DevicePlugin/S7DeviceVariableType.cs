/*
 * Lists the data types a device variable can take; the variable settings treat Object as an
 * address-less group holding child variables.
 */
using System;

namespace Codabix.S7DevicePlugin
{
    /// <summary>
    /// Specifies the different variable types supported.
    /// </summary>
    public enum S7DeviceVariableType
    {
        /// <summary>
        /// Byte is 2, so Bool evaluates to 1.
        /// </summary>
        Bool = Byte / 2,
        Byte = 2,
        Char = 3,
        Int = 4,
        LInt = 16,
        Word = 5,
        DInt = 6,
        DWord = 7,
        LWord = 17,
        Real = 8,
        Double = 9,
        LReal = 18,
        Date = 10,
        Time = 11,
        TimeOfDay = 12,
        S5Time = 13,
        DateTime = 14,
        DateTimeLong = 19,
        String = 15,
        S5String = 1000,
        Object = 100
    }
}
