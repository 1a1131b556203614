/*
 * Stores nullability flags as bytes: NullableAttribute keeps an array of them for a member or
 * parameter, and NullableContextAttribute keeps one flag for a whole type or method.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;

#nullable disable
namespace System.Runtime.CompilerServices {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute {
        public byte[] NullableFlags { get; }

        public NullableAttribute(byte A_1) {
            // The single byte is wrapped in a one-element array, so NullableFlags is an array
            // whichever constructor is used.
            NullableFlags = new byte[] { A_1 };
        }

        public NullableAttribute(byte[] A_1) {
            // The given array is stored as passed, with no copy or null check.
            NullableFlags = A_1;
        }
    }
}

namespace System.Runtime.CompilerServices {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute {
        public byte Flag { get; }

        public NullableContextAttribute(byte A_1) {
            Flag = A_1;
        }
    }
}
#nullable restore
