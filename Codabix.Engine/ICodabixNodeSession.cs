/*
 * A disposable node lock that resolves identifiers or structures to nodes, assigns structures to
 * identifiers, runs synchronous or asynchronous actions, and returns the root node.
 */
using System;
using System.Threading.Tasks;
using Codabix;

internal interface ICodabixNodeSession : ICodabixNodeLock, IDisposable
{
    TreeNode Resolve(CodabixNodeQueryIdentifier identifier, bool strict);

    ICodabixNode Resolve(CodabixNodeStructure structure, bool strict);

    void Assign(CodabixNodeQueryIdentifier identifier, CodabixNodeStructure structure, bool strict);

    void Execute(Action action, CodabixNodeLockAccessLevel accessLevel, bool strict);

    void Execute(Action action);

    Task ExecuteAsync(Func<Task> action);

    TreeNode GetRootNode();
}
