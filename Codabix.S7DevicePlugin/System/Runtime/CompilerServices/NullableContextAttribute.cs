#if !NETCOREAPP3_0 && !NETCOREAPP2_1 && !NETCOREAPP2_0 && !NETCOREAPP1_1 && !NETCOREAPP1_0 && !NETSTANDARD2_1 && !NETSTANDARD2_0 && !NETSTANDARD1_6 && !NETSTANDARD1_5 && !NETSTANDARD1_4 && !NETSTANDARD1_3 && !NETSTANDARD1_2 && !NETSTANDARD1_1 && !NETSTANDARD1_0
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Reserved for use by a compiler for tracking metadata.
    /// This attribute should not be used by developers in source code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>Reserved for use by a compiler for tracking metadata.</summary>
        /// <param name="value">Do not use.</param>
        public NullableContextAttribute(Byte value)
        {
            Flag = value;
        }

        /// <summary>Reserved for use by a compiler for tracking metadata.</summary>
        public readonly Byte Flag;
    }
}
#endif
