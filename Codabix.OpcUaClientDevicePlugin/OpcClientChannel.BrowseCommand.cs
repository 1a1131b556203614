/*
 * A node command reads the optional "nodeId" and "browseChildren" input arguments from its context
 * and passes them to the owning channel's Browse method, returning that method's task.
 */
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
            // The first argument with a matching name wins; a non-null value is turned into a
            // string with the invariant culture, so a number like 42 becomes "42", and a missing
            // argument gives null.
            string? nodeId = (
                from argument in context.InputArguments
                where argument.IsName("nodeId")
                select argument
            ).FirstOrDefault<CodabixNodeArgument>()?.Value switch
            {
                null => null,
                object value => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
            };

            // This is a direct cast, so a value that is not a bool throws InvalidCastException; a
            // missing argument yields null, which Browse treats as true.
            bool? browseChildren = (bool?)(
                from argument in context.InputArguments
                where argument.IsName("browseChildren")
                select argument
            ).FirstOrDefault<CodabixNodeArgument>()?.Value;

            return Channel.Browse(nodeId, browseChildren);
        }
    }
}
