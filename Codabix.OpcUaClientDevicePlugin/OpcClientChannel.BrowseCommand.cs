using System;
using System.Linq;
using System.Threading.Tasks;
using Codabix;
using Opc.UaFx;

#nullable enable

internal sealed partial class OpcClientChannel
{
    private sealed class BrowseCommand : ICodabixNodeAsyncCommand, ICodabixNodeCommand
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly OpcClientChannel Channel;

        public BrowseCommand(OpcClientChannel channel)
        {
            Channel = channel;
        }

        public Task ExecuteAsync(CodabixNodeCommandContext context)
        {
            string? node_id = (
                from o3 in context.InputArguments
                where o3.IsName("nodeId")
                select o3
            ).FirstOrDefault<CodabixNodeArgument>()?.Value switch
            {
                null => null,
                object value => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
            };

            bool? nullable = (bool?)(
                from o in context.InputArguments
                where o.IsName("browseChildren")
                select o
            ).FirstOrDefault<CodabixNodeArgument>()?.Value;

            return Channel.Browse(node_id, nullable);
        }
    }
}
