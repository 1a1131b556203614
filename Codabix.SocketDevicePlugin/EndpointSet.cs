/*
 * Defines an entity with two endpoint properties, Receive (order 10) and Transmit (order 20), each
 * read from the entity's stored values by a cached key. Its nested binding turns both endpoints
 * into line-ending resolvers once, when it is constructed.
 */
using Codabix.EntityModel;

[CodabixEntity(Name = "Endpoints", KeyType = CodabixEntityKeyType.Default)]
[CodabixEntityResources(typeof(LogMessages))]
sealed partial class EndpointSet : CodabixEntityObject
{

    [CodabixEntityAttribute(Order = 20, Name = "Transmit")]
    public EndpointBase Transmit
    {
        get
        {
            return base.GetValue<EndpointBase>(StringCache.cl(-1569212736), null);
        }
    }

	[CodabixEntityAttribute(Order = 10, Name = "Receive")]
    public SocketEndpoint Receive
    {
        get
        {
            return base.GetValue<SocketEndpoint>(StringCache.cl(-1569212714), null);
        }
    }

    public sealed partial class EndpointSetBinding
    {
        private readonly EndpointBase.LineEndingResolver receive;
        
        private readonly EndpointBase.LineEndingResolver transmit;
        
        /// <summary>
        /// Both resolvers are created here and kept in readonly fields, so later changes to the
        /// endpoint entities do not reach an existing binding.
        /// </summary>
        internal EndpointSetBinding(EndpointSet endpoints)
        {
            this.receive = endpoints.Receive.CreateResolver();
            this.transmit = endpoints.Transmit.CreateResolver();
        }
    }
}
