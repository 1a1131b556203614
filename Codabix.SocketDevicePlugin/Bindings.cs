using System.Buffers;
using System.Text;
using Codabix;
using Codabix.EntityModel;

// The snapshots of the channel's settings and endpoints that its runtime works with (taken under the entity service's read lock).
partial class LicensedDeviceChannel
{
    internal ChannelBinding CreateBinding() => new ChannelBinding(this);

    partial class ChannelBinding
    {
        internal ConnectionSettings.SettingsSnapshot GetSettings() => this.settings;

        internal EndpointSet.EndpointSetBinding GetEndpoints() => this.endpoints;
    }

    partial class ChannelDataContext
    {
        internal static ChannelDataContext Create(LicensedDeviceChannel channel) => new ChannelDataContext(channel);

        internal ChannelLifetime GetLifetime() => this.lifetime;

        internal EndpointBase.LineEndingResolver GetReceiveResolver() => this.receiveResolver;

        internal EndpointBase.LineEndingResolver GetTransmitResolver() => this.transmitResolver;

        internal ConnectionSettings.SettingsSnapshot GetSettings() => this.settings;

        internal Task NodeDataReceived(string message) => this.logger.LogInformationAsync(message);

        internal Task ReportConnectionErrorAsync(string message) => this.logger.LogErrorAsync(message);
    }
}

partial class EndpointSet
{
    internal EndpointSetBinding CreateBinding() => new EndpointSetBinding(this);

    partial class EndpointSetBinding
    {
        internal EndpointBase.LineEndingResolver GetReceive() => this.receive;

        internal EndpointBase.LineEndingResolver GetTransmit() => this.transmit;
    }
}

partial class EndpointBase
{
    /// <summary>The node of the endpoint's buffer.</summary>
    internal ICodabixNode Owner => this.GetMember(nameof(Buffer))!.Binding.Node!;

    internal LineEndingResolver CreateResolver() => new LineEndingResolver(this);

    partial class LineEndingResolver
    {
        internal ICodabixNode Node => _selfReference;

        internal Encoding Encoding => _encoding;

        internal string GetLineEnding() => _separator;

        /// <summary>The bytes to send for a line: the text and the line ending.</summary>
        internal byte[] Encode(string text) => _encoding.GetBytes(text + _separator);

        internal string Decode(ReadOnlySequence<byte> data) => _encoding.GetString(data);

        /// <summary>Takes the complete lines out of the received text (all of it when the line ending is empty).</summary>
        internal List<string> TakeLines(StringBuilder text)
        {
            var lines = new List<string>();
            if (_separator.Length == 0)
            {
                lines.Add(text.ToString());
                text.Clear();
                return lines;
            }

            string received = text.ToString();
            int start = 0, end;
            while ((end = received.IndexOf(_separator, start, StringComparison.Ordinal)) >= 0)
            {
                lines.Add(received.Substring(start, end - start));
                start = end + _separator.Length;
            }

            text.Remove(0, start);
            return lines;
        }
    }
}

partial class ConnectionSettings
{
    internal SettingsSnapshot CreateSnapshot() => new SettingsSnapshot(this);

    partial class SettingsSnapshot
    {
        internal string GetHost() => this.address;

        internal int GetPort() => this.port;

        internal int GetTimeout() => this.connectTimeout;

        internal int GetReceiveTimeout() => this.receiveTimeout;

        internal int GetTransmitTimeout() => this.transmitTimeout;

        internal bool RequiresAuthentication() => this.useSsl;

        // a timeout of -1 (the default) or 0 is none
        private static int ToTimeout(int milliseconds) => milliseconds > 0 ? milliseconds : Timeout.Infinite;
    }
}
