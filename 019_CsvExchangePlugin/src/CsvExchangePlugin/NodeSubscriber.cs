internal class NodeSubscriber : NodeBoundOperation
{
    private Codabix.ICodabixNodeSubscription? subscription;
}
