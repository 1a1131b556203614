using System;
using System.Threading.Tasks;
using Codabix;

/// <summary>
/// The members of the nested node lock (a lock entered again by a flow that already holds one); disposing it
/// does not release the lock of the owning session.
/// </summary>
internal sealed partial class NodeLockWrapper
{
  public TreeNode Resolve(CodabixNodeQueryIdentifier identifier, bool strict) => this._owner.Resolve(identifier, strict);

  public ICodabixNode Resolve(CodabixNodeStructure structure, bool strict) => this._owner.Resolve(structure, strict);

  public void Assign(CodabixNodeQueryIdentifier identifier, CodabixNodeStructure structure, bool strict) => this._owner.Assign(identifier, structure, strict);

  public void Execute(Action action, CodabixNodeLockAccessLevel accessLevel, bool strict) => this._owner.Execute(action, accessLevel, strict);

  public void Execute(Action action) => this._owner.Execute(action);

  public Task ExecuteAsync(Func<Task> action) => this._owner.ExecuteAsync(action);

  public ICodabixNode CreateNode(CodabixNodeStructure structure) => this._owner.CreateNode(structure);

  public void UpdateNode(CodabixNodeQueryIdentifier id, CodabixNodeStructure structure) => this._owner.UpdateNode(id, structure);

  ICodabixNodeLockAccessLevelContext ICodabixNodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel accessLevel) => this._owner.EnterAccessLevel(accessLevel);

  public TreeNode GetRootNode() => this._owner.GetRootNode();

  internal NodeLockSession Owner => this._owner;

  void Dispose(bool disposing) {
    if (this._isDead)
      return;

    this._isDead = true;
    if (disposing)
      this._onChangeDelegate?.Invoke();
  }
}
