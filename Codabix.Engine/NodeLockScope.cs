/*
 * Nests scopes over one NodeLockTransaction by counting callers on it; only a scope that sees a
 * count of 1 commits the transaction, while any scope's rollback reaches it.
 */
using System;
using Codabix;

sealed partial class NodeLockScope : ICodabixNodeLockTransaction {
	readonly NodeLockTransaction dataManager;

	bool rolledBack;
	bool committed;

	public NodeLockScope(NodeLockTransaction transaction) {
		dataManager = transaction;

		transaction.SetTransactionCaller(transaction.GetTransactionCaller() + 1);
	}
	
	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	
	public void Rollback() {
		// Rolling back after a commit is an error, but a repeated rollback is ignored.
		if (committed)
			throw new InvalidOperationException();

		if (rolledBack)
			return;

		dataManager.Rollback();
		RevertNodeLockChanges();

		rolledBack = true;
	}

	public void Commit() {
		if (committed || rolledBack)
			return;

		if (dataManager.GetTransactionCaller() == 1)
			dataManager.Commit();

		RevertNodeLockChanges();

		committed = true;
	}
}
