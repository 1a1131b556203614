/*
 * Declares a socket endpoint's configurable settings (buffer, encoding, line ending, custom line
 * ending) and turns them into a separator string and a System.Text.Encoding. EndpointBase reads
 * each setting through GetValue with a fallback value. SocketEndpoint differs only by removing
 * write access to Buffer. LineEndingResolver takes a snapshot of the owner node, separator and
 * encoding when it is constructed, so later setting changes need a new resolver.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.SocketDevicePlugin;

[CodabixEntity(Name = "Endpoint", KeyType = CodabixEntityKeyType.ByIdentifier)]
[CodabixEntityResources(typeof(ErrorMessages))]
internal sealed class SocketEndpoint : EndpointBase
{
    /// <summary>
    /// Write access to Buffer is excluded here, while EndpointBase leaves the property virtual and
    /// writable.
    /// </summary>
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Write)]
    public override string? Buffer => base.Buffer;
}

[CodabixEntity(Name = "Endpoint", KeyType = CodabixEntityKeyType.ByIdentifier)]
[CodabixEntityResources(typeof(ErrorMessages))]
internal partial class EndpointBase : CodabixEntityObject
{
    [CodabixEntity(Order = 10)]
    public virtual string? Buffer => GetValue<string?>(nameof(Buffer), null);

    [CodabixEntity(Order = 20, DefaultValue = Codabix.SocketDevicePlugin.ChannelEndpointEncoding.IsoLatin1)]
    public Codabix.SocketDevicePlugin.ChannelEndpointEncoding Encoding => 
        GetValue(nameof(Encoding), default(Codabix.SocketDevicePlugin.ChannelEndpointEncoding));

    [CodabixEntity(Order = 30, DefaultValue = Codabix.SocketDevicePlugin.ChannelEndpointEndOfLine.Newline)]
    public Codabix.SocketDevicePlugin.ChannelEndpointEndOfLine LineEnding => 
        GetValue(nameof(LineEnding), Codabix.SocketDevicePlugin.ChannelEndpointEndOfLine.Newline);

    [CodabixEntity(Order = 40, DefaultValue = "")]
    public string? CustomLineEnding => 
        GetValue<string?>(nameof(CustomLineEnding), null);

    public sealed partial class LineEndingResolver
    {
        private readonly ICodabixNode _selfReference;
        private readonly System.Text.Encoding _encoding;
        private readonly string _separator;

        internal LineEndingResolver(EndpointBase instance)
        {
            _selfReference = instance.Owner;
            var lineEnding = instance.LineEnding;

            // Custom uses the configured text exactly as it is. Any enum value not listed falls
            // back to the newline sequence, the same as Newline.
            _separator = lineEnding switch
            {
                ChannelEndpointEndOfLine.Custom => instance.CustomLineEnding!,
                ChannelEndpointEndOfLine.CarriageReturn => CodabixEnvironment.NewLines.CarriageReturn,
                ChannelEndpointEndOfLine.Newline => CodabixEnvironment.NewLines.Newline,
                ChannelEndpointEndOfLine.CarriageReturnNewline => CodabixEnvironment.NewLines.CarriageReturnNewline,
                _ => CodabixEnvironment.NewLines.Newline
            };

            // The enum's numeric value is passed as a code page number, so every
            // ChannelEndpointEncoding member must equal a code page that Encoding.GetEncoding
            // accepts. Otherwise the constructor throws.
            _encoding = System.Text.Encoding.GetEncoding((int)instance.Encoding);
        }
    }
}
