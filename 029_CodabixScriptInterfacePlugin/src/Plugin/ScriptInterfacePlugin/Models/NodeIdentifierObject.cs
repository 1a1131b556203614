using Codabix;

internal sealed class NodeIdentifierObject : Jurassic.Library.ObjectInstance {
    public readonly struct NodeIdentifierWrapper {
        private readonly CodabixNodeIdentifier identifier;

        public NodeIdentifierWrapper(CodabixNodeIdentifier identifier) {
            this.identifier = identifier;
        }
    }
}
