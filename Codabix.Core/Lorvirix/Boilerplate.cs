namespace Lorvirix
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Helpers for boilerplate code.
    /// </summary>
    internal static class Boilerplate
    {
        /// <summary>
        /// Gets the type that declares the method which called the method reading this property.
        /// </summary>
        internal static Type CallerType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new StackFrame(2, false).GetMethod()?.DeclaringType;
        }
    }
}
