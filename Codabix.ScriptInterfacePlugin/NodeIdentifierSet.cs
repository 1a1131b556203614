using System;
using System.Text;
using System.Threading.Tasks;
using Jurassic;
using Jurassic.Library;

/// <summary>
/// The prototype of the script's WebSocket connections (io.net.client.sendAsync): send(text), receiveAsync([maxLength])
/// (the next text message, or null when the peer closed), close().
/// </summary>
internal sealed class NodeIdentifierSet : ObjectInstance
{
    private readonly ScriptRuntime runtime;

    public NodeIdentifierSet(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetObjectPrototype())
    {
        this.runtime = runtime;
        runtime.DefineFunction<NodeIdentifierItem>(this, "sendAsync", (item, arguments) =>
            item.GetSession().SendAsync(Encoding.UTF8.GetBytes(TypeConverter.ToString(arguments.Length > 0 ? arguments[0] : string.Empty))), 1, false);
        runtime.DefineFunction<NodeIdentifierItem>(this, "receiveAsync", (item, arguments) =>
            item.GetSession().ReceiveAsync(arguments.Length > 0 && arguments[0] is not Undefined ? TypeConverter.ToInt32(arguments[0]) : null), 1, false);
        runtime.DefineFunction<NodeIdentifierItem>(this, "close", (item, arguments) =>
        {
            item.RequestClose(null);
            return Undefined.Value;
        }, 0, false);
    }

    public BoxedValue<NodeIdentifierItem> Wrap(NodeIdentifierItem item)
    {
        var boxed = new BoxedValue<NodeIdentifierItem>(this, item);
        item.SetScriptObject(boxed);
        return boxed;
    }

    /// <summary>A WebSocket connection of the script: closed when the script closes it or stops.</summary>
    internal sealed class NodeIdentifierItem : DeferredActionBase
    {
        private WebSocketSession session;

        public NodeIdentifierItem(ScriptRuntime runtime)
            : base(runtime)
        {
        }

        public void SetSession(WebSocketSession value) => session = value;

        public WebSocketSession GetSession() => session ?? throw new InvalidOperationException("The connection is not open.");

        public override async Task CloseAsync()
        {
            if (session != null)
            {
                await session.CloseAsync();
            }
        }

        protected override Task HandleFaultAsync(Exception exception) => Task.CompletedTask;
    }
}
