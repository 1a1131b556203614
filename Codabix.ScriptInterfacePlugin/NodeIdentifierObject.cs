/*
 * Holds a CodabixNodeIdentifier in a read-only struct nested inside a script-engine object type.
 */
using Codabix;

internal sealed partial class NodeIdentifierObject : Jurassic.Library.ObjectInstance {
    public readonly partial struct NodeIdentifierWrapper {
        private readonly CodabixNodeIdentifier identifier;

        public NodeIdentifierWrapper(CodabixNodeIdentifier identifier) {
            this.identifier = identifier;
        }
    }
}
