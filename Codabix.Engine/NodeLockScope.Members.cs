using System;
using Codabix;

/// <summary>
/// A transaction as the caller of <see cref="ICodabixNodeLock.BeginTransaction"/> sees it: nested calls share the
/// session's transaction, only the outermost scope commits it; a scope disposed without commit rolls it back.
/// </summary>
sealed partial class NodeLockScope
{
	bool released;

	/// <summary>Leaves the scope: the transaction loses one caller.</summary>
	void RevertNodeLockChanges()
	{
		if (released)
			return;

		released = true;
		dataManager.SetTransactionCaller(dataManager.GetTransactionCaller() - 1);
		if (dataManager.GetTransactionCaller() <= 0)
		{
			if (!dataManager.IsCompleted)
				dataManager.Dispose();

			if (!NodeStore.IsInEventHandler())
				dataManager.GetSession().RunPendingActions();
		}
	}

	void Dispose(bool disposing)
	{
		if (!disposing || committed || rolledBack)
			return;

		Rollback();
	}
}
