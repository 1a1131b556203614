/*
 * A node value that keeps a separate receive timestamp, set once at construction and exposed
 * read-only, alongside the timestamp passed to the base class.
 */
using System;

namespace Codabix
{
    public class CodabixStoredNodeValue : CodabixNodeValue
    {
        private readonly DateTime receiveTimestamp;

        public CodabixStoredNodeValue(object? value, CodabixType valueType, CodabixNodeValueStatus status, DateTime timestamp, DateTime receiveTimestamp) : base(value, valueType, status, timestamp)
        {
            this.receiveTimestamp = receiveTimestamp;
        }

        /// <summary>
        /// Works like the other constructor but also passes a category to the matching base
        /// constructor.
        /// </summary>
        [Obsolete]
        public CodabixStoredNodeValue(object? value, CodabixType valueType, CodabixNodeValueCategory category, CodabixNodeValueStatus status, DateTime timestamp, DateTime receiveTimestamp) : base(value, valueType, category, status, timestamp)
        {
            this.receiveTimestamp = receiveTimestamp;
        }

        public DateTime ReceiveTimestamp => receiveTimestamp;
    }
}
