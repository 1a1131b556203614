using System;

// The toolkit's argument checks.
internal static class Guard
{
	public static void ArgumentNotNull(object value, string name, bool allowNull)
	{
		if (value == null && !allowNull)
			throw new ArgumentNullException(name);
	}

	public static void NotNull(object value, string name) => ArgumentNotNull(value, name, false);

	public static void NotNull(object value, string name, bool allowNull) => ArgumentNotNull(value, name, allowNull);

	public static void NotNullOrEmpty(string value, string name)
	{
		NotNull(value, name);
		if (value.Length == 0)
			throw new ArgumentException("The value cannot be empty.", name);
	}
}

namespace IPS7Lnk.Advanced
{
	internal static class GuardExtensions
	{
		public static void EnsureNotNull(this object value, string name) => Guard.NotNull(value, name);

		public static void EnsureNotNullOrEmpty(this string value, string name) => Guard.NotNullOrEmpty(value, name);
	}
}
