using System.Buffers;
using Codabix.ComponentModel.Dataflow;

// The dataflow path of the channel (taken while useDataflow is set): the transmit and receive ends of its data.
partial class NodeRequestProcessor
{
    private Task RunBaseCoreAsync(CodabixDataContext context, CancellationToken token) => base.RunCoreAsync(context, token);

    private byte[] Encode(string text) => this.channelContext.GetTransmitResolver().Encode(text);

    partial class WriteValuesState
    {
        public void Respond() => this.writeValues.Respond(this.statuses);
    }
}

partial class NodeConnectionProvider
{
    private string decodePayload(ReadOnlySequence<byte> payload) => this.channelContext.GetReceiveResolver().Decode(payload);
}
