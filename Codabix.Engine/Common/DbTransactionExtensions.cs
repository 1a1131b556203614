using System;
using System.Data.Common;

namespace Codabix.Common
{
	public static class DbTransactionExtensions
	{
		/// <summary>
		/// Rolls the transaction back; an exception from the rollback is swallowed, so that the exception that
		/// made the caller roll back is the one that propagates.
		/// </summary>
		public static void RollbackIgnoreException(this DbTransaction transaction)
		{
			try
			{
				transaction.Rollback();
			}
			catch (Exception ex) when (ex is DbException or InvalidOperationException)
			{
			}
		}
	}
}
