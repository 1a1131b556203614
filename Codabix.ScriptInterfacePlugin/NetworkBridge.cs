/*
 * Script object offering two functions: one opens a WebSocket and one sends an HTTP request. The
 * network work is done by two context classes whose async methods are cancelled by the runtime's
 * cancellation token. A connected socket is handed to a WebSocketSession created under the
 * runtime's sync root. An HTTP result comes back as the status code, two header maps and the body
 * text.
 */
using Jurassic.Library;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

internal sealed partial class NetworkBridge : ObjectInstance
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly static HttpClient defaultHttpClient = CreateHttpClient(false);

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly static HttpClient permissiveHttpClient = CreateHttpClient(true);

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly ScriptRuntime runtime;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly NodeIdentifierSet identifiers;

    public NetworkBridge(ScriptRuntime scriptRuntime)
        : base(scriptRuntime.GetContext().GetEngine())
    {
        runtime = scriptRuntime;
        identifiers = new NodeIdentifierSet(scriptRuntime);
        // Registers the two script-callable functions on this object under names read from
        // StringLookup.
        scriptRuntime.DefineFunction(this, StringLookup.Get(2120450099), ConnectWebSocket, 1, false, null);
        scriptRuntime.DefineFunction(this, StringLookup.Get(2120450115), SendHttpRequest, 1, false, null);
    }

    private sealed class ConnectContext
    {
        public Uri Uri;

        public string Protocol;

        public NodeIdentifierSet.NodeIdentifierItem Connection;

        public NetworkBridge Bridge;

        public BoxedValue<NodeIdentifierSet.NodeIdentifierItem> Result;

        public async Task<BoxedValue<NodeIdentifierSet.NodeIdentifierItem>> ConnectAsync()
        {
            System.Net.WebSockets.ClientWebSocket clientWebSocket = new System.Net.WebSockets.ClientWebSocket();
            try
            {
                // The connect is bounded by a 100000 ms (100 second) timer linked with the
                // runtime's token, so either one cancels it.
                using (CancellationTokenSource connectionTimeout = new CancellationTokenSource(100000))
                using (CancellationTokenSource cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(connectionTimeout.Token, Bridge.runtime.GetContext().GetCancellationToken()))
                {
                    try
                    {
                        await clientWebSocket.ConnectAsync(Uri, cancellationTokenSource.Token);
                    }
                    catch (OperationCanceledException ex) when (connectionTimeout.IsCancellationRequested)
                    {
                        throw new TimeoutException($"{StringLookup.Get(2120451055)}{100}{StringLookup.Get(2120450065)}", ex);
                    }
                }
                lock (Bridge.runtime.GetContext().GetSyncRoot())
                {
                    // The session gets its own cancellation source plus a source linked to both it
                    // and the runtime token, so it can be stopped on its own or together with the
                    // runtime.
                    CancellationTokenSource sessionCancellation = new CancellationTokenSource();
                    Connection.SetSession(new WebSocketSession(Bridge.runtime, Connection, clientWebSocket, sessionCancellation, CancellationTokenSource.CreateLinkedTokenSource(sessionCancellation.Token, Bridge.runtime.GetContext().GetCancellationToken())));
                }
            }
            catch
            {
                // Any failure, including one during session setup, disposes the socket before
                // rethrowing. Once SetSession succeeds, the socket stays open for the session.
                clientWebSocket.Dispose();
                throw;
            }
            return Result;
        }
    }

    private sealed class HttpRequestContext
    {
        public string Label;

        public HttpMethod Method;

        public Uri Uri;

        public HttpClient Client;

        public Dictionary<string, string> Headers;

        public bool ExpectContinue;

        public string Body;

        public Dictionary<string, string> ContentHeaders;

        public NetworkBridge Bridge;

        public bool ThrowOnError;

        /// <summary>
        /// Returns the status code, the response headers, the content headers (null when the
        /// response has no content) and the body text. Headers must be non-null, and so must
        /// ContentHeaders, which is read only when Body is set.
        /// </summary>
        public async Task<(int, Dictionary<string, string>, Dictionary<string, string>, string)> SendAsync()
        {
            using (HttpRequestMessage request = new HttpRequestMessage(Method, Uri))
            {
                request.Version = Client.DefaultRequestVersion;
                foreach (KeyValuePair<string, string> header in Headers)
                {
                    // Removing first makes the script's value replace any default header of the
                    // same name instead of adding to it.
                    if (request.Headers.Contains(header.Key))
                    {
                        request.Headers.Remove(header.Key);
                    }
                    request.Headers.Add(header.Key, SplitHeaderValues(header.Value));
                }
                if (ExpectContinue)
                {
                    // ExpectContinue is only ever switched on here; false leaves the client's
                    // default in place.
                    request.Headers.ExpectContinue = true;
                }
                if (Body != null)
                {
                    // StringContent sets a text/plain; charset=utf-8 content type, which an entry
                    // in ContentHeaders can replace through the same remove-then-add.
                    StringContent content = new StringContent(Body, Encoding.UTF8);
                    request.Content = content;
                    HttpContentHeaders contentHeaders = content.Headers;
                    foreach (KeyValuePair<string, string> header in ContentHeaders)
                    {
                        if (contentHeaders.Contains(header.Key))
                        {
                            contentHeaders.Remove(header.Key);
                        }
                        contentHeaders.Add(header.Key, SplitHeaderValues(header.Value));
                    }
                }
                // ResponseContentRead buffers the whole body before the await resumes, and the
                // runtime's token cancels the request.
                using (HttpResponseMessage response = await Client.SendAsync(request, HttpCompletionOption.ResponseContentRead, Bridge.runtime.GetContext().GetCancellationToken()))
                {
                    Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        // The indexer overwrites, so each header name maps to one string built by
                        // JoinHeaderValues.
                        responseHeaders[header.Key] = JoinHeaderValues(header.Key, header.Value);
                    }
                    string responseBody = null;
                    Dictionary<string, string> responseContentHeaders = null;
                    if (response.Content != null)
                    {
                        responseContentHeaders = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                        {
                            responseContentHeaders[header.Key] = JoinHeaderValues(header.Key, header.Value);
                        }
                        responseBody = await response.Content.ReadAsStringAsync();
                    }
                    if (ThrowOnError)
                    {
                        // Checked only after the body is read. Any status outside 200-299 throws
                        // HttpRequestException; for example, 404 throws here, while with the flag
                        // off the method returns 404.
                        response.EnsureSuccessStatusCode();
                    }
                    return ((int)response.StatusCode, responseHeaders, responseContentHeaders, responseBody);
                }
            }
        }
    }
}
