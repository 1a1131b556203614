using System;
using Codabix;
using Codabix.EntityModel;

internal sealed partial class EndpointMessage
{
    public ICodabixNode? GetBufferConfiguration() => GetMember(nameof(Buffer))?.Binding.Node;

    public ICodabixNode? GetChannelConfiguration() => GetMember(nameof(Channel))?.Binding.Node;

    public ICodabixNode? GetVCodeConfiguration() => GetMember(nameof(VCode))?.Binding.Node;

    public sealed partial class EndpointAddress
    {
        private EndpointAddress()
        {
        }

        private void SetChannel(String? value) => _Channel = value;
        private void SetVCode(String? value) => _VCode = value;
        private void SetBuffer(String? value) => _Buffer = value;

        public String? GetChannel() => _Channel;
        public String? GetVCode() => _VCode;
        public String? GetBuffer() => _Buffer;
    }

    /// <summary>An endpoint's configured channel and processing code and the nodes of its members.</summary>
    public sealed partial class EndpointPayload
    {
        private void SetBufferConfiguration(String? value) => _Buffer = value;
        private void SetBufferConfiguration(ICodabixNode? node) => _BufferNode = node;
        private void SetChannelConfiguration(String? value) => _Channel = value;
        private void SetChannelConfiguration(ICodabixNode? node) => _ChannelNode = node;
        private void SetVCodeConfiguration(String? value) => _VCode = value;
        private void SetVCodeConfiguration(ICodabixNode? node) => _VCodeNode = node;

        public String? GetChannel() => _Channel;
        public String? GetVCode() => _VCode;
        public ICodabixNode? GetBufferNode() => _BufferNode;
        public ICodabixNode? GetChannelNode() => _ChannelNode;
        public ICodabixNode? GetVCodeNode() => _VCodeNode;
    }
}
