/*
 * Bundles a getter delegate and a setter delegate into small value types, so a value can be read
 * and written through them. GetterSetter2 passes an extra T0 argument to both delegates, so one
 * pair can serve many keyed values. IsReadOnly is true only when the getter is set and the setter
 * is null.
 */
using System;
using System.Diagnostics;

internal static class Accessors
{
	public struct GetterSetter<T0>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Func<T0> getter;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Action<T0> setter;

		internal GetterSetter(Func<T0> getter, Action<T0> setter)
		{
			this.getter = getter;
			this.setter = setter;
		}

		public readonly Func<T0> GetGetter()
		{
			return getter;
		}

		public bool IsReadOnly()
		{
			return GetGetter() != null && GetSetter() == null;
		}

		public readonly Action<T0> GetSetter()
		{
			return setter;
		}

		/// <summary>
		/// Calls the delegate with no null check: a default struct or a missing getter throws
		/// NullReferenceException here, as SetValue does on a pair with no setter.
		/// </summary>
		public T0 GetValue()
		{
			return GetGetter()();
		}

		public void SetValue(T0 value)
		{
			GetSetter()(value);
		}
	}

	public struct GetterSetter2<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Func<T0, T1> getter;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Action<T0, T1> setter;

		internal GetterSetter2(Func<T0, T1> getter, Action<T0, T1> setter)
		{
			this.getter = getter;
			this.setter = setter;
		}

		public readonly Func<T0, T1> GetGetter()
		{
			return getter;
		}

		public bool IsReadOnly()
		{
			return GetGetter() != null && GetSetter() == null;
		}

		public readonly Action<T0, T1> GetSetter()
		{
			return setter;
		}

		public T1 GetValue(T0 arg0)
		{
			return GetGetter()(arg0);
		}

		public void SetValue(T0 arg0, T1 value)
		{
			GetSetter()(arg0, value);
		}
	}
}
