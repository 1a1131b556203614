#if !NETCOREAPP3_0 && !NETCOREAPP2_1 && !NETCOREAPP2_0 && !NETCOREAPP1_1 && !NETCOREAPP1_0 && !NETSTANDARD2_1 && !NETSTANDARD2_0 && !NETSTANDARD1_6 && !NETSTANDARD1_5 && !NETSTANDARD1_4 && !NETSTANDARD1_3 && !NETSTANDARD1_2 && !NETSTANDARD1_1 && !NETSTANDARD1_0
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Reserved for use by a compiler for tracking metadata.
    /// This attribute should not be used by developers in source code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>Initializes the attribute with a single byte.</summary>
        /// <param name="value">The byte to store in the attribute.</param>
        public NullableAttribute(Byte value)
        {
            NullableFlags = new Byte[] { value };
        }

        /// <summary>Initializes the attribute with an array of bytes.</summary>
        /// <param name="value">The bytes to store in the attribute.</param>
        public NullableAttribute(Byte[] value)
        {
            NullableFlags = value;
        }

        /// <summary>Stores the value of the attribute.</summary>
        public Byte[] NullableFlags;
    }
}
#endif
