using Newtonsoft.Json.Linq;

internal sealed partial class EngineHttpHandler
{
    /// <summary>
    /// Queues a JSON message to the WebSocket client of the /api message protocol.
    /// </summary>
    private void SendJson(JObject message)
    {
        this.Server.Write(message.ToString(Newtonsoft.Json.Formatting.None), false);
    }
}
