using Codabix;

internal sealed class UserContext
{
    private readonly bool isSystemContext;
    private readonly TreeNode node;
    private readonly ICodabixUser user;
    public UserContext() { isSystemContext = true; }
    public UserContext(TreeNode node) { this.node = node; }
    public UserContext(ICodabixUser user) { this.user = user; }
}
