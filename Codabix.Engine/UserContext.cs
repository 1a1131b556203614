using Codabix;

internal sealed class UserContext
{
    private readonly bool isSystemContext;
    private readonly TreeNode node;
    private readonly ICodabixUser user;
    public UserContext() { isSystemContext = true; }
    public UserContext(TreeNode node) { this.node = node; }
    public UserContext(ICodabixUser user) { this.user = user; }

    /// <summary>
    /// The system (administrator) context: not yet bound to a node; the REST interface binds it to the root node.
    /// </summary>
    public bool IsUnscoped() => this.isSystemContext;

    /// <summary>
    /// The logged-in user whose user groups grant the access, or <see langword="null"/> for a node scope.
    /// </summary>
    public ICodabixUser GetUser() => this.user;

    /// <summary>
    /// The node that paths are relative to (the security token's node, or the root node for the administrator);
    /// <see langword="null"/> for a user, who sees absolute paths.
    /// </summary>
    public TreeNode GetRootNode() => this.node;

    /// <summary>
    /// The node the context is limited to, with full access below it; <see langword="null"/> for a user.
    /// </summary>
    public TreeNode GetScopeNode() => this.node;
}
