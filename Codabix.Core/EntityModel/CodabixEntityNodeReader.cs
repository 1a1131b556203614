using Lorvirix;

namespace Codabix.EntityModel
{
    /// <summary>
    /// Reads the values of nodes into the value members of an entity object that have the names of the nodes.
    /// </summary>
    public class CodabixEntityNodeReader
    {
        private readonly ICodabixNodeReader nodeReader;

        public CodabixEntityNodeReader(ICodabixNodeReader nodeReader)
        {
            Guard.DenyNull(nodeReader, nameof(nodeReader));

            this.nodeReader = nodeReader;
        }

        /// <summary>
        /// Copies the values of the children of <paramref name="node"/> into the value members of <paramref name="entity"/>.
        /// </summary>
        /// <param name="entity">The entity object to fill.</param>
        /// <param name="node">The node whose children hold the values.</param>
        /// <param name="readValues"><c>true</c> to have the node reader read the values first; <c>false</c> to take the current values.</param>
        public void Read(ICodabixEntityObject entity, ICodabixNode node, bool readValues)
        {
            var children = node.Children;

            if (children == null)
            {
                return;
            }

            if (readValues)
            {
                this.nodeReader.ReadValuesAsync(children).GetAwaiter().GetResult();
            }

            foreach (var child in children)
            {
                if (child.Name is { } name && entity.GetMember(name) is ICodabixEntityValueMember member && !member.IsNodeProperty)
                {
                    member.Value = child.Value?.Value ?? member.DefaultValue;
                }
            }
        }
    }
}
