/*
 * Holds the getter and setter delegates for a property, either without an owner argument
 * (Delegates<T>) or taking the owning instance as the first argument (Delegates<TOwner, T>). Both
 * delegates are fixed at construction.
 */
namespace Lorvirix.Reflection
{
    using System;
    using System.Diagnostics;

    public static partial class Property
    {
        public struct Delegates<T>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Func<T> getMethod;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Action<T> setMethod;

            /// <summary>
            /// Internal, so instances come only from this assembly; either delegate may be null,
            /// and a default struct has both set to null.
            /// </summary>
            internal Delegates(Func<T> getMethod, Action<T> setMethod)
            {
                this.getMethod = getMethod;
                this.setMethod = setMethod;
            }

            public readonly Func<T> GetMethod => this.getMethod;

            /// <summary>
            /// True only when a getter exists and no setter does; a default instance with neither
            /// delegate reports false.
            /// </summary>
            public bool IsReadOnly => this.GetMethod != null && this.SetMethod == null;

            public readonly Action<T> SetMethod => this.setMethod;

            public T GetValue()
            {
                // Invokes the getter directly, so a missing getter throws NullReferenceException
                // rather than returning default(T).
                return this.GetMethod();
            }

            public void SetValue(T value)
            {
                this.SetMethod(value);
            }
        }

        public struct Delegates<TOwner, T>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Func<TOwner, T> getMethod;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Action<TOwner, T> setMethod;

            internal Delegates(Func<TOwner, T> getMethod, Action<TOwner, T> setMethod)
            {
                this.getMethod = getMethod;
                this.setMethod = setMethod;
            }

            public readonly Func<TOwner, T> GetMethod => this.getMethod;

            public bool IsReadOnly => this.GetMethod != null && this.SetMethod == null;

            public readonly Action<TOwner, T> SetMethod => this.setMethod;

            /// <summary>
            /// The instance is passed as the first argument, so one struct can read the property
            /// from many owners.
            /// </summary>
            public T GetValue(TOwner instance)
            {
                return this.GetMethod(instance);
            }

            public void SetValue(TOwner instance, T value)
            {
                this.SetMethod(instance, value);
            }
        }
    }
}
