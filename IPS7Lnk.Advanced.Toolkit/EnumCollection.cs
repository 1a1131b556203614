/*
 * Wraps an enum type T0 as an enumerable collection. The constructor rejects non-enum types,
 * gathers the enum's fields into a keyed collection and stores the type name; enumeration goes
 * through a ListEnumerator over this instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

internal sealed class EnumCollection<T0> : IEnumerable<T0>, IEnumerable where T0 : new()
{
	public EnumCollection()
	{
		// The new() constraint also admits structs and classes, so the enum check can only happen
		// at run time, where it throws ArgumentException.
		if (!typeof(T0).IsEnum)
		{
			throw new ArgumentException("Generic parameter '" + typeof(T0).Name + "' is not a valid enum type.");
		}
		FieldInfoKeyedCollection<T0> collection = new FieldInfoKeyedCollection<T0>();
		foreach (FieldInfo fieldInfo in typeof(T0).GetFields())
		{
			// The public instance field holding the underlying value has the integral base type,
			// not the enum, so this filter keeps only the named members.
			if (fieldInfo.FieldType.IsEnum)
			{
				collection.AddFieldInfo(fieldInfo);
			}
		}
		this.items = collection;
		this.name = typeof(T0).Name;
	}

	public FieldInfoKeyedCollection<T0> GetItems()
	{
		return this.items;
	}

	public string GetName()
	{
		return this.name;
	}

	public IEnumerator<T0> GetEnumerator()
	{
		return new ListEnumerator<T0>(this);
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly FieldInfoKeyedCollection<T0> items;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly string name;
}
