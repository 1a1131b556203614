/*
 * Defines the endpoint entity, a composite-key object with Channel, VCode and Buffer strings.
 * EndpointAddress is a plain holder of those three strings, built from received event info or from
 * a payload with a replacement buffer. EndpointPayload keeps both a string and an ICodabixNode for
 * each of the three, filled from an EndpointMessage.
 */
using System;
using Codabix;
using Codabix.EntityModel;

[CodabixEntity(Name = "Endpoint", KeyType = CodabixEntityKeyType.Composite, Description = "Defines information used for communication operations.")]
internal sealed partial class EndpointMessage : CodabixEntityObject
{
    [CodabixEntity(DefaultValue = "AAAA", Description = "The channel / subId of the communication channel to use.", Order = 10)]
    public String? Channel => GetValue<String>(nameof(Channel));

    [CodabixEntity(DefaultValue = "VC", Description = "The processing code of the data / message.", Order = 20)]
    public String? VCode => GetValue<String>(nameof(VCode));

    [CodabixEntity(DefaultValue = "", Description = "The data / message contained in the endpoint.", Order = 30)]
    public String? Buffer => GetValue<String>(nameof(Buffer));

    #region Helper Types

    public sealed partial class EndpointAddress
    {
        #region Members

        private String? _Channel;
        private String? _VCode;
        private String? _Buffer;

        #endregion

        #region Constructors

        /// <summary>
        /// Chains to the parameterless constructor before taking channel, vCode and buffer from the
        /// event info.
        /// </summary>
        internal EndpointAddress(ChannelInfoBase info) : this()
        {
            this.SetChannel(info.GetChannel());
            this.SetVCode(info.GetVCode());
            this.SetBuffer(info.GetBuffer());
        }

        /// <summary>
        /// Keeps the payload's channel and vCode but takes the buffer given; for example, a payload
        /// with channel AAAA and vCode VC plus buffer text yields AAAA, VC and that text.
        /// </summary>
        internal EndpointAddress(EndpointPayload payload, String buffer) : this()
        {
            this.SetChannel(payload.GetChannel());
            this.SetVCode(payload.GetVCode());
            this.SetBuffer(buffer);
        }

        #endregion
    }

    public sealed partial class EndpointPayload
    {
        #region Members

        private String? _Buffer;
        private ICodabixNode? _BufferNode;
        private String? _Channel;
        private ICodabixNode? _ChannelNode;
        private String? _VCode;
        private ICodabixNode? _VCodeNode;

        #endregion

        #region Constructors

        internal EndpointPayload(EndpointMessage endpoint)
        {
            // Each field is set twice, first from the entity's string property, then from the
            // result of the matching Get...Configuration call.
            this.SetBufferConfiguration(endpoint.Buffer);
            this.SetBufferConfiguration(endpoint.GetBufferConfiguration());

            this.SetChannelConfiguration(endpoint.Channel);
            this.SetChannelConfiguration(endpoint.GetChannelConfiguration());

            this.SetVCodeConfiguration(endpoint.VCode);
            this.SetVCodeConfiguration(endpoint.GetVCodeConfiguration());
        }

        #endregion
    }

    #endregion
}
