// The plugin's resource texts and the lookup of its obfuscated strings (the first commit names these classes; their resx and table are missing).
internal static class StringCache
{
    public static string cl(int id) => Get(id);

    public static string Get(int id) => id switch
    {
        -1569213122 => "Endpoints",
        -1569212736 => "Transmit",
        -1569212714 => "Receive",
        -1569213101 => "Starting the socket channel...",
        -1569213000 => "The socket channel is stopped.",
        -1569213138 => "The licence volume is exceeded",
        -1569213066 => " (revoked-state limit: ",
        -1569213074 => " s): the channel does not connect.",
        -1569213052 => "client",
        -1569212940 => "settings",
        -1569213013 => "The TLS connection is not signed and encrypted.",
        -1569211269 => "O",
        _ => throw new ArgumentOutOfRangeException(nameof(id)),
    };
}

internal sealed partial class ResourceMessages
{
    internal const string Connecting = "Connecting to {0}:{1}...";
    internal const string Connected = "Connected to {0}.";

    internal static string hn() => StringCache.cl(-1569213101);

    internal static string RequestPullAnswerMessage() => "The connection was closed by the peer.";
}

internal sealed partial class ErrorMessages
{
    // the channel's attached item configuration: its endpoints (Receive and Transmit buffers)
    internal const string Buffer = "Endpoints";
}
