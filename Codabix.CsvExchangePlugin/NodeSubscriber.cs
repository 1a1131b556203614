internal partial class NodeSubscriber : NodeBoundOperation
{
    /// <summary>
    /// Nullable subscription handle; it stays null until assigned.
    /// </summary>
    private Codabix.ICodabixNodeSubscription? subscription;
}
