using System;

namespace Codabix
{
    /// <summary>
    /// String table used by <see cref="CodabixType"/> (the obfuscator's string lookup): maps each id to the string its
    /// caller needs. The names of the system types equal the <see cref="CodabixTypeCode"/> member names and an array type
    /// is named like its element type plus "[]", which is how <see cref="CodabixType.ToString"/> renders them.
    /// </summary>
    internal static class EncryptedStrings
    {
        internal static string Get(int id) => id switch
        {
            // System type names.
            111055731 => "Null",
            111055736 => "String",
            111055723 => "Blob",
            111055696 => "Boolean",
            111055682 => "Byte",
            111055671 => "SByte",
            111055675 => "Int16",
            111055663 => "UInt16",
            111055634 => "Int32",
            111055622 => "UInt32",
            111055625 => "Int64",
            111055613 => "UInt64",
            111055584 => "Single",
            111055571 => "Double",
            111055558 => "DateTime",
            111055543 => "TimeSpan",

            // Array type name suffix.
            111055544 => "[]",

            // GetType(typeCode, isArray, throwOnError) message.
            111054509 => "non-array ",

            // ToString: "Name (TypeCode[dim,dim])".
            111054459 => " (",
            111057937 => "[",
            111056227 => ",",
            111058659 => "]",
            111054435 => ")",

            _ => throw new ArgumentOutOfRangeException(nameof(id), id, null),
        };
    }
}
