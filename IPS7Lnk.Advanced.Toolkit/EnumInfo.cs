/*
 * Wraps one constant of enum T with its FieldInfo, display name and value. The name comes from a
 * FieldLabelAttribute when one is present, and otherwise from the field name. FromValue finds the
 * matching constant by reflection and returns null when none matches.
 */
using System;
using System.Reflection;

internal sealed class EnumInfo<T> where T : new()
{
	private FieldInfo info;

	private string name;

	private T value;

	protected internal EnumInfo(FieldInfo info)
	{
		Guard.NotNull(info, ResourceStrings.Get(-1055695767), false);
		if (!typeof(T).IsEnum)
		{
			throw new ArgumentException(ResourceStrings.Get(-1055695747));
		}
		this.info = info;
		// Enum constants are static fields, so the fresh instance passed to GetValue is ignored.
		value = (T)info.GetValue(Activator.CreateInstance<T>());
		FieldLabelAttribute labelAttribute = info.GetCustomAttribute<FieldLabelAttribute>();
		if (labelAttribute != null)
		{
			name = StringFormatter.Format(labelAttribute.GetLabel());
		}
		name = (name ?? info.Name);
	}

	public FieldInfo GetFieldInfo()
	{
		return info;
	}

	public string FullName
	{
		get
		{
			return typeof(T).Name + ResourceStrings.Get(-1055691871) + Name;
		}
	}

	public string Name
	{
		get
		{
			return name;
		}
	}

	public T Value
	{
		get
		{
			return value;
		}
	}

	public static EnumInfo<T> FromValue(T value)
	{
		if (!typeof(T).IsEnum)
		{
			throw new ArgumentException(ResourceStrings.Get(-1055695825) + typeof(T).Name + ResourceStrings.Get(-1055695812));
		}
		FieldInfo[] fields = typeof(T).GetFields();
		foreach (FieldInfo fieldInfo in fields)
		{
			// The IsEnum test skips the instance value__ field, whose type is the underlying
			// integer type. When two constants share a value, the first one GetFields returns
			// wins.
			if (fieldInfo.FieldType.IsEnum && Equals((T)fieldInfo.GetValue(Activator.CreateInstance<T>()), value))
			{
				return new EnumInfo<T>(fieldInfo);
			}
		}
		return null;
	}
}
