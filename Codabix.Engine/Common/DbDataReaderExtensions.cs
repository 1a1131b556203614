using System;
using System.Data.Common;

namespace Codabix.Common
{
    public static class DbDataReaderExtensions
    {
		/// <summary>
		/// GetBytes for column, works on SQLite or other DBs where regular GetBytes does not work
		/// </summary>
        public static byte[] GetBytesExt(this DbDataReader reader, string columnName) =>
			GetBytesExt(reader, reader.GetOrdinal(columnName));

		/// <summary>
		/// GetBytes for column, works on SQLite or other DBs where regular GetBytes does not work
		/// </summary>
		public static byte[] GetBytesExt(this DbDataReader reader, int ordinal) =>
			(byte[])reader.GetValue(ordinal)!;

		/// <summary>
		/// Keeps the clock reading and only relabels it as UTC. A stored 10:00 becomes 10:00 UTC
		/// with no offset applied.
		/// </summary>
		public static DateTime GetMySqlDateTimeUtc(this DbDataReader reader, string columnName) =>
			GetMySqlDateTimeUtc(reader, reader.GetOrdinal(columnName));

		/// <summary>
		/// The input Kind is discarded, so Local or Unspecified values are never shifted.
		/// </summary>
		public static DateTime GetMySqlDateTimeUtc(this DbDataReader reader, int ordinal) =>
			new DateTime(reader.GetDateTime(ordinal).Ticks, DateTimeKind.Utc);
	}
}
