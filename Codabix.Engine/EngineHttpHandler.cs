/*
 * Routes engine HTTP requests: one path serves a single node's value or file, another takes either
 * a one-shot JSON service call or a WebSocket channel, and other paths get a plain text product
 * and project page. On a WebSocket, ReceiveLoopAsync reads text messages one at a time and
 * ProcessMessageAsync dispatches each by its type field, either changing the connection's current
 * user or queuing an API request. Each queued request runs RequestContext.InvokeAsync on its own
 * task and replies through SendJson, tagged with a message id. QueueSize and QueueTotalSize,
 * guarded by Lock, count pending work, and the receive loop's cleanup waits until QueueSize
 * reaches zero.
 */
using Codabix;
using Codabix.Configuration;
using Codabix.Engine;
using Codabix.Engine.HttpHandler;
using Codabix.Handlers.RestJsonInterface;
using Codabix.HttpHandler;
using Codabix.Threading;
using Newtonsoft.Json.Linq;
using System;
using System.Buffers;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lorvirix;

internal sealed partial class EngineHttpHandler : ICodabixEngineHttpHandler
{
    /// <summary>
    /// Node type checked in HandleNodeValueRequestAsync; a node of this type whose raw value is a
    /// string is served as a file from that path instead of as a value.
    /// </summary>
    private const CodabixNodeType FileNodeType = (CodabixNodeType)100;

    /// <summary>
    /// WebSocket channel set in HandleApiRequestAsync before RunAsync starts ReceiveLoopAsync,
    /// which reads messages from it.
    /// </summary>
    private AsyncBufferedWriter Server;
    /// <summary>
    /// Set by the authentication and reset messages and copied into each RequestContext when it is
    /// queued, so a later change does not affect requests already queued.
    /// </summary>
    private UserContext CurrentUser;
    /// <summary>
    /// Post-incremented for each request message, so the first request gets id 0.
    /// </summary>
    private long LastSessionIndex = 0L;
    /// <summary>
    /// Requests started but not yet finished, including sending their reply; decremented in
    /// InvokeAsync's outer finally.
    /// </summary>
    private int QueueSize = 0;
    /// <summary>
    /// Count held against the 1000 limit; decremented as soon as ExecuteRequestAsync ends, before
    /// the reply is sent, so it can fall below QueueSize while replies are still going out.
    /// </summary>
    private int QueueTotalSize = 0;
    /// <summary>
    /// Stays null until the receive loop ends with work pending; InvokeAsync releases it when
    /// QueueSize drops to zero, hence the null-conditional Release there.
    /// </summary>
    private SemaphoreSlim SemaphoreSlim;
    /// <summary>
    /// Guards QueueSize, QueueTotalSize and SemaphoreSlim between the receive loop and request
    /// tasks running at the same time.
    /// </summary>
    private readonly object Lock = new();

    public async ValueTask HandleRequestAsync(ICodabixEngineHttpContext httpContext)
    {
        // Started before dispatch so the debug log in finally records elapsed time for every path,
        // including the early return and thrown exceptions.
        Stopwatch stopWatch = Stopwatch.StartNew();
        try
        {
            // A request with this method gets nothing written, but the finally still logs it.
            if (string.Equals(httpContext.Request.HttpMethod, StringTable.GetString2(-1202329823), StringComparison.OrdinalIgnoreCase))
                return;
            if (httpContext.Request.Path == StringTable.GetString2(-1202356526))
            {
                await HandleNodeValueRequestAsync(httpContext);
                return;
            }
            if (httpContext.Request.Path == StringTable.GetString2(-1202356509))
            {
                await this.HandleApiRequestAsync(httpContext);
                return;
            }
            // Any path not matched above falls through to the info page.
            await WriteProductInfoAsync(httpContext);
        }
        finally
        {
            stopWatch.Stop();
            CodabixRuntimeLog.LogDebug($"{StringTable.GetString2(-1202338670)}{StringTable.GetString2(-1202338635)}{StringTable.GetString2(-1202379980)}{httpContext.Request.Path}{StringTable.GetString2(-1202338482)}{stopWatch.ElapsedMilliseconds}{StringTable.GetString2(-1202338466)}");
        }
    }

    /// <summary>
    /// Runs until ReadHeaderAsync yields no message or something throws; ProcessMessageAsync only
    /// queues API work, so a slow request does not hold up reading the next message.
    /// </summary>
    private async Task ReceiveLoopAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (true)
            {
                PayloadBuffer? message;
                try
                {
                    // 4194304 bytes (4 MiB) caps a single message.
                    message = await this.Server.ReadHeaderAsync(4194304, cancellationToken);
                }
                catch (WebSocketException ex)
                {
                    // WebSocket failures surface as cancellation, keeping the original exception
                    // as the inner one.
                    throw new OperationCanceledException(new OperationCanceledException().Message, ex);
                }

                if (!message.HasValue)
                    break;

                // A non-text frame ends the loop with an exception instead of being skipped.
                if (message.Value.GetFlags() != ChunkFlags.Text)
                    throw new ArgumentException(StringTable.GetString2(-1202338693));

                this.Server.ResetReceive();
                await this.ProcessMessageAsync(message.Value);
            }
        }
        finally
        {
            // Runs whether the loop ended normally or by exception. Creating the semaphore under
            // the lock means a request finishing at the same moment either already brought
            // QueueSize to zero, so no wait happens, or finds the semaphore and releases it when
            // the count reaches zero.
            SemaphoreSlim semaphore = null;
            lock (this.Lock)
            {
                if (this.QueueSize > 0)
                    this.SemaphoreSlim = semaphore = new SemaphoreSlim(0);
            }

            if (semaphore != null)
            {
                // Blocks until the last pending InvokeAsync calls Release.
                await semaphore.WaitAsync();
                lock (this.Lock)
                {
                    semaphore.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Builds a plain text page from the product model's Item1 and the project name, which becomes
    /// empty when unset.
    /// </summary>
    private static async Task WriteProductInfoAsync(ICodabixEngineHttpContext httpContext)
    {
        ICodabixHttpResponse response = httpContext.Response;
        var productModelDetails = CodabixEngine.GetLicense().GetModelProvider().CurrentProductModelDetails;
        string content = string.Concat(new string[]
        {
            $"{StringTable.GetString2(-1202338900)}{StringTable.GetString2(-1202379556)}{string.Empty}{StringTable.GetString2(-1202386104)}{productModelDetails.Item1}{StringTable.GetString2(-1202359525)}{StringTable.GetString2(-1202338886)}{StringTable.GetString2(-1202379556)}{StringTable.GetString2(-1202359525)}",
            StringTable.GetString2(-1202338741),
            productModelDetails.Item1,
            StringTable.GetString2(-1202338725),
            CodabixProjectSettings.Instance.ProjectName ?? string.Empty,
            StringTable.GetString2(-1202359525)
        });

        // Failures while writing are swallowed when CanCatch allows, leaving the response however
        // far it got.
        try
        {
            // The appended charset name comes from Encoding.UTF8.WebName, matching the bytes
            // written below.
            response.ContentType = StringTable.GetString2(-1202324212) + Encoding.UTF8.WebName;
            byte[] contentBytes = Encoding.UTF8.GetBytes(content);
            // Length comes from the encoded bytes, not the string length; a non-ASCII project name
            // takes more bytes than characters.
            response.ContentLength = contentBytes.Length;
            await using (Stream body = response.Body)
            {
                await body.WriteAsync(contentBytes.AsMemory(), CancellationToken.None);
            }
        }
        catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
        {
        }
    }

    /// <summary>
    /// One path serves two modes: a WebSocket upgrade, or a single JSON request and response.
    /// </summary>
    private async Task HandleApiRequestAsync(ICodabixEngineHttpContext httpContext)
    {
        ICodabixHttpRequest request = httpContext.Request;
        if (httpContext.IsWebSocketRequest)
        {
            using (WebSocket webSocket = await httpContext.AcceptWebSocketAsync(null))
            {
                // The channel runs until shutdown or until the receive loop ends; the socket is
                // disposed once RunAsync completes.
                this.Server = new WebSocketChannel(webSocket, true, true);
                await this.Server.RunAsync(this.ReceiveLoopAsync, CodabixEngine.GetShutdownToken());
            }
            return;
        }

        try
        {
            // The whole body is read as one JSON object, passed to InvokeServiceAsync, and its
            // Result rendered as the response.
            JObject requestObject = await ReceiveJsonObjectAsync(request);
            JObject result = (await RestJsonInterface.InvokeServiceAsync(requestObject)).Result;
            httpContext.Renderer = new JsonResponseRenderer(JsonResponseRenderer.RenderErrorKind.None, result);
        }
        catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
        {
            // Any caught failure, including bad JSON or an oversized body, becomes an error-kind
            // JSON response holding the exception message.
            httpContext.Renderer = new JsonResponseRenderer(JsonResponseRenderer.RenderErrorKind.Error, new JObject(
                new JProperty(StringTable.GetString2(-1202330552), ex.Message)
                ));
        }
    }

    /// <summary>
    /// Any exception here, including malformed JSON or an unknown type, produces one error reply
    /// with the type (null if parsing failed first) and the message.
    /// </summary>
    private async Task ProcessMessageAsync(PayloadBuffer message)
    {
        // Created before parsing so the catch can still report whatever type was read.
        RequestContext context = new RequestContext();
        context.Owner = this;
        context.MessageType = null;
        try
        {
            JObject json = JLinq.ParseJObject(message.Text, null);
            context.MessageType = (string)json[StringTable.GetString2(-1202369825)];
            if (context.MessageType == null)
                throw new ArgumentException(StringTable.GetString2(-1202338784));

            // This type is accepted with no action and no reply.
            if (context.MessageType == StringTable.GetString2(-1202347491))
            {
            }
            else if (context.MessageType == StringTable.GetString2(-1202330839))
            {
                // Clears the user; requests queued after this carry a null user.
                this.CurrentUser = null;
            }
            else if (context.MessageType == StringTable.GetString2(-1202347482))
            {
                UserService userService = CodabixEngine.GetServiceHost().GetServices<UserService>().First();
                // Credentials are tried first; if they give no user, a user scope is resolved from
                // the message inside a node session that is disposed right after.
                this.CurrentUser = RestJsonInterface.AuthenticateUser(json, userService);
                if (this.CurrentUser == null)
                {
                    using (ICodabixNodeSession session = await CodabixEngine.GetServiceHost().GetServices<NodeService>().First().OpenSessionAsync(default(CodabixNodeLockMode), default(CodabixNodeLockAccessLevel)))
                    {
                        this.CurrentUser = RestJsonInterface.ResolveUserScope(json, session);
                    }
                }

                // Acknowledges success with the type and a true flag; a failure reaches the catch
                // instead.
                this.SendJson(new JObject(
                    new JProperty(StringTable.GetString2(-1202369825), context.MessageType),
                    new JProperty(StringTable.GetString2(-1202369738), true)
                    ));
            }
            else if (context.MessageType == StringTable.GetString2(-1202330828))
            {
                context.Parameters = json[StringTable.GetString2(-1202369796)];
                // The id is taken even when the limit below later rejects the request.
                context.MessageId = this.LastSessionIndex++;
                // An id past this bound throws, and the catch sends the error reply.
                if (context.MessageId > Codabix.Utils.NumberHelper.MaxSafeFloatingPointInteger)
                    throw new InvalidOperationException();
                context.User = this.CurrentUser;

                bool queueSizeLimitExceeded = false;
                lock (this.Lock)
                {
                    // Only QueueTotalSize is checked: with 1000 requests still executing, the
                    // 1001st gets an error reply with its id and is never counted in QueueSize, so
                    // the receive loop does not wait for it.
                    if (this.QueueTotalSize < 1000)
                    {
                        this.QueueSize++;
                        this.QueueTotalSize++;
                    }
                    else
                        queueSizeLimitExceeded = true;
                }

                // A rejected request gets an error text containing the limit; otherwise
                // InvokeAsync starts on its own task and the loop moves on without awaiting it.
                if (queueSizeLimitExceeded)
                {
                    this.SendJson(new JObject(
                        new JProperty(StringTable.GetString2(-1202369825), context.MessageType),
                        new JProperty(StringTable.GetString2(-1202330696), context.MessageId),
                        new JProperty(StringTable.GetString2(-1202330552), $"{StringTable.GetString2(-1202338754)}{1000}{StringTable.GetString2(-1202338599)}")
                        ));
                }
                else
                    CodabixTaskFactory.Start(context.InvokeAsync);
            }
            else
                throw new ArgumentException(StringTable.GetString2(-1202338570) + context.MessageType);
        }
        catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
        {
            this.SendJson(new JObject(
                new JProperty(StringTable.GetString2(-1202369825), context.MessageType),
                new JProperty(StringTable.GetString2(-1202330552), ex.Message)
                ));
        }
    }

    /// <summary>
    /// Reads the body as UTF-8, honouring a byte order mark, into one string through a pooled
    /// buffer, then parses it as a JSON object.
    /// </summary>
    private static async Task<JObject> ReceiveJsonObjectAsync(ICodabixHttpRequest request)
    {
        StringBuilder receiveBuilder = new StringBuilder();
        using (StreamReader bodyReader = new StreamReader(request.Body, Encoding.UTF8, true))
        {
            // The rented buffer is returned in finally even when reading or the size check throws.
            char[] buffer = ArrayPool<char>.Shared.Rent(Codabix.Common.Constants.ReceiveBufferSize);
            try
            {
                int charsRead;
                while ((charsRead = await bodyReader.ReadAsync(buffer.AsMemory(), CancellationToken.None)) > 0)
                {
                    receiveBuilder.Append(buffer.AsMemory().Slice(0, charsRead));
                    // Checked after each append, so the text can pass 4194304 characters by up to
                    // one buffer before the IOException.
                    if (receiveBuilder.Length > 4194304)
                        throw new IOException(StringTable.GetString2(-1202338453));
                }
            }
            finally { ArrayPool<char>.Shared.Return(buffer); }
        }
        return JLinq.ParseJObject(receiveBuilder.ToString(), null);
    }

    /// <summary>
    /// Serves the node named by a query string token.
    /// </summary>
    private static async Task HandleNodeValueRequestAsync(ICodabixEngineHttpContext httpContext)
    {
        ICodabixHttpRequest request = httpContext.Request;
        string token = request.QueryString[StringTable.GetString2(-1202338936)];
        try
        {
            // A missing token ends up as an error rendered by the catch.
            if (token == null)
                throw new ArgumentException(StringTable.GetString2(-1202338924));

            using (ICodabixNodeSession session = await CodabixEngine.GetServiceHost().GetServices<NodeService>().First().OpenSessionAsync(default(CodabixNodeLockMode), default(CodabixNodeLockAccessLevel)))
            {
                TreeNode node = RestJsonInterface.FindNodeByToken(session, token);
                if (node.GetNodeType() == FileNodeType && node.GetRawValue() is string filePath)
                {
                    // Environment variables in the stored path are expanded, and the file is
                    // served with the file name part of that path.
                    string expandedPath = Environment.ExpandEnvironmentVariables(filePath);
                    httpContext.Renderer = new StaticFileRenderer(expandedPath, Path.GetFileName(expandedPath), null);
                }
                else
                {
                    httpContext.Renderer = new NodeValueHttpRenderer(node.GetCurrentValue(), null);
                }
            }
        }
        catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
        {
            // Errors render a null value with the exception message.
            httpContext.Renderer = new NodeValueHttpRenderer(null, ex.Message);
        }
    }

    /// <summary>
    /// State of one queued WebSocket request, captured at queue time so it runs apart from later
    /// messages.
    /// </summary>
    private sealed class RequestContext
    {
        public EngineHttpHandler Owner;
        public string MessageType;
        public JToken Parameters;
        public UserContext User;
        public long MessageId;

        internal async Task InvokeAsync()
        {
            try
            {
                try
                {
                    RestJsonInterface.ApiResult result;
                    try
                    {
                        // A parameter token that is not a JSON object makes the cast throw, which
                        // ends in the error reply below with this id.
                        result = await RestJsonInterface.ExecuteRequestAsync((JObject)this.Parameters, this.User);
                    }
                    finally
                    {
                        // Releases the admission slot as soon as execution ends, success or
                        // failure, so new requests can be admitted while this reply is sent.
                        lock (this.Owner.Lock)
                        {
                            this.Owner.QueueTotalSize--;
                        }
                    }

                    this.Owner.SendJson(new JObject(
                        new JProperty(StringTable.GetString2(-1202369825), this.MessageType),
                        new JProperty(StringTable.GetString2(-1202330696), this.MessageId),
                        new JProperty(StringTable.GetString2(-1202369796), result.Result)
                        ));
                }
                catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
                {
                    this.Owner.SendJson(new JObject(
                        new JProperty(StringTable.GetString2(-1202369825), this.MessageType),
                        new JProperty(StringTable.GetString2(-1202330696), this.MessageId),
                        new JProperty(StringTable.GetString2(-1202330552), ex.Message)
                        ));
                }
            }
            finally
            {
                // Runs after the reply or error reply has been sent, so the receive loop's cleanup
                // also waits for replies.
                lock (this.Owner.Lock)
                {
                    this.Owner.QueueSize--;
                    if (this.Owner.QueueSize == 0)
                        this.Owner.SemaphoreSlim?.Release();
                }
            }
        }
    }
}
