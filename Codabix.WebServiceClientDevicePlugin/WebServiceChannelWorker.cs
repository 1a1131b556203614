/*
 * Runs a web service channel: one loop keeps checking that the channel's address can be reached,
 * and a command sends SOAP or REST calls that are described by JSON stored in a node's path. Both
 * paths first check that the channel is enabled. They then copy the channel settings while holding
 * the entity service's read lock, and make network calls only after the lock is released and
 * outbound connections are allowed. Each call uses one of two shared HttpClient instances, chosen
 * by the IgnoreSslErrors setting. For each command, input arguments go into the request and parts
 * of the response are written to the output arguments.
 */
using Codabix;
using Codabix.Configuration;
using Codabix.EntityModel;
using Codabix.WebServiceClientDevicePlugin;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lorvirix;


/// <summary>
/// Represents a managed channel connection.
/// </summary>
internal sealed partial class WebServiceChannelWorker
{
    /// <summary>
    /// Built once and shared by every worker, so no client is created per request.
    /// </summary>
    public static readonly HttpClient DefaultClient = MakeClient(ignoreSslErrors: false);
    public static readonly HttpClient IgnoreSslClient = MakeClient(ignoreSslErrors: true);


    /// <summary>
    /// Its read lock guards every read of the channel's name and settings.
    /// </summary>
    private readonly ICodabixEntityService _entityService;
    private readonly WebServiceChannel _channel;
    private readonly long? _hostVersion;
    private readonly WebServiceCommand _command;
    private readonly string _logName;
    private Task? _maintenanceTask;
    private CancellationTokenSource? _maintenanceCancel;


    /// <summary>
    /// Initializes a new instance of the <see cref="WebServiceChannelWorker"/> class.
    /// </summary>
    /// <param name="ch">
    /// The channel.
    /// </param>
    /// <param name="hostVersion">
    /// The host version.
    /// </param>
    /// <exception cref="ArgumentException">
    /// The channel is not bound to a change tracking service.
    /// </exception>
    public WebServiceChannelWorker(WebServiceChannel ch, long? hostVersion)
    {
        _entityService = ch.Binding.Service ?? throw new ArgumentException();
        _channel = ch;
        _hostVersion = hostVersion;
        // The command keeps a reference back to this worker so it can read the worker's private
        // fields and shared clients.
        _command = new WebServiceCommand(this);

        // The name is read once under the lock and cached, so later log messages need no lock.
        using (_entityService.LockRead())
        {
            _logName = _channel.Name;
        }
    }


    /// <summary>
    /// Checks the channel again every ten seconds until cancelled: 100 means the ping succeeded and
    /// -1 carries the error message. Cancellation while waiting ends the loop quietly.
    /// </summary>
    public async Task ConnectAsync(CancellationToken cancellationToken)
    {
        // The count starts at zero and nothing releases it, so WaitAsync only serves as a
        // cancellable ten-second delay.
        using var signal = new SemaphoreSlim(0);

        try
        {
            while (true)
            {
                // Reset on each pass so that an earlier failure is not reported again after a
                // success.
                Exception? error = null;

                try
                {
                    this.VerifyEnabled();

                    string? url;
                    bool ignoreSslErrors;
                    using (var lck = await _entityService.LockReadAsync())
                    {
                        var settings = (WebServiceChannelSettings)_channel.Settings;
                        // Reloaded on every pass, so changed settings take effect on the next
                        // check.
                        settings.Load();

                        url = settings.Address ?? string.Empty;
                        ignoreSslErrors = settings.IgnoreSslErrors;
                    }

                    // Runs outside the lock; anything it throws is caught below and reported like
                    // a failed ping.
                    CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();

                    var client = ignoreSslErrors ? IgnoreSslClient : DefaultClient;
                    await WsdlClient.PingAsync(client, url, null, cancellationToken);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    error = ex;
                }

                // Status failures are only logged by SetStatusAsync, so the loop goes on either
                // way.
                await this.SetStatusAsync(error != null ? -1 : 100, error != null ? error.Message : StringTable.Get(1529660280));

                await signal.WaitAsync(10000, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }


    /// <summary>
    /// Logs and swallows update errors so that callers such as the connect loop are not stopped.
    /// </summary>
    private async ValueTask SetStatusAsync(int status, string message)
    {
        try
        {
            await _channel.Status.UpdateAsync(status, message);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            CodabixRuntimeLog.LogWarning(StringTable.Get(1529660041) + _logName + StringTable.Get(1529660082) + ex.Message);
        }
    }


    /// <summary>
    /// Represents a channel command.
    /// </summary>
    private sealed class WebServiceCommand : ICodabixNodeAsyncCommand, ICodabixNodeCommand
    {
        private readonly WebServiceChannelWorker _worker;


        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceCommand"/> class.
        /// </summary>
        /// <param name="myChannel">
        /// The channel.
        /// </param>
        public WebServiceCommand(WebServiceChannelWorker myChannel)
        {
            _worker = myChannel;
        }


        /// <summary>
        /// Copies all settings under the lock, parses the node path as JSON, then takes the SOAP or
        /// REST branch. Errors before the request is sent leave the output arguments untouched.
        /// </summary>
        public async Task ExecuteAsync(CodabixNodeCommandContext ctx)
        {
            _worker.VerifyEnabled();

            ChannelMode mode;
            ChannelSoapVersion soapVersion;
            string url, ns, auth;
            bool defineElementsInEmptyNamespace, ignoreSslErrors;
            string method;


            using (var lck = await _worker._entityService.LockReadAsync())
            {
                var settings = (WebServiceChannelSettings)_worker._channel.Settings;
                settings.Load();

                url = settings.Address ?? string.Empty;
                mode = settings.Mode;
                soapVersion = settings.SoapVersion;
                ns = settings.Namespace;
                defineElementsInEmptyNamespace = settings.DefineElementsInEmptyNamespace;
                auth = settings.HttpAuthorization;
                ignoreSslErrors = settings.IgnoreSslErrors;
                method = ctx.Node.Path as string ?? string.Empty;
            }

            // Parse JSON

            JObject jsonDoc;

            // A parse error is rethrown as InvalidOperationException whose message depends on the
            // mode, with the original exception as the inner one.
            try
            {
                jsonDoc = JLinq.ParseJObject(method);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                var what = mode == ChannelMode.Rest ? StringTable.Get(1529660916) : StringTable.Get(1529659990);
                throw new InvalidOperationException(what + StringTable.Get(1529660546) + ex.Message, ex);
            }

            // Every mode other than Rest is treated as SOAP.
            if (mode != ChannelMode.Rest)
            {
                // Settings for SOAP

                var method_ = (string?)jsonDoc[StringTable.Get(1529659898)]!;
                var jsonDocArgs = (string?)jsonDoc[StringTable.Get(1529659889)]!;

                // An empty method name stops the command before any message is built or sent.
                if (string.IsNullOrEmpty(method_)) throw new InvalidOperationException(StringTable.Get(1529660563));

                // process arguments with "in" direction
                var arguments = ctx.InputArguments.Where(arg => arg.Direction == CodabixNodeArgumentDirection.In).Select(arg => (arg.Name, value: arg.Value));

                // Encode SOAP
                var soapMessage = WsdlClient.EncodeSoap(method_, ns, arguments, defineElementsInEmptyNamespace);

                // Checked after the message is built and right before the network call.
                CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();

                var client = ignoreSslErrors ? IgnoreSslClient : DefaultClient;
                // The SOAP 1.2 flag is true only for Soap12. The default token means this request
                // cannot be cancelled from here.
                var replyMsg = await WsdlClient.PostSoapAsync(client, url, soapVersion == ChannelSoapVersion.Soap12, jsonDocArgs, soapMessage, null, auth, default);

                // Assign result
                foreach (var retArg in WsdlClient.DecodeSoap(replyMsg))
                {
                    // Returned values are matched to output arguments by name; a value with no
                    // matching argument is logged and skipped.
                    var nodeArg = ctx.OutputArguments.FirstOrDefault(nodeArg => nodeArg.Name == retArg.Item1);

                    if (nodeArg is null)
                    {
                        CodabixRuntimeLog.LogWarning($"{StringTable.Get(1529660623)}{StringTable.Get(1529660666)}{_worker._logName}{StringTable.Get(1529660659)}{StringTable.Get(1529660424)}{StringTable.Get(1529660467)}{retArg.Item1}{StringTable.Get(1529660491)}{StringTable.Get(1529660467)}{ctx.Node}{StringTable.Get(1529659980)}");
                        continue;
                    }

                    try
                    {
                        // Converted to the argument's type code and array flag. A failed
                        // conversion is logged, that argument keeps its old value, and the
                        // remaining values are still processed.
                        nodeArg.Value = WebServiceChannelWorker.ConvertTo(retArg.Item2, nodeArg.Type.TypeCode, nodeArg.Type.IsArray);
                    }
                    catch (Exception ex) when (ex.CanCatch())
                    {
                        CodabixRuntimeLog.LogWarning($"{StringTable.Get(1529660623)}{StringTable.Get(1529660666)}{_worker._logName}{StringTable.Get(1529660659)}{StringTable.Get(1529660519)}{method_}{StringTable.Get(1529660659)}{StringTable.Get(1529661334)}{retArg.Item1}{StringTable.Get(1529661370)}{ex.Message}");
                    }
                }
            }
            else
            {
                // Both JSON values must be non-empty, and all three output arguments must exist;
                // each is checked before any request is made.
                var restMethod = (string?)jsonDoc[StringTable.Get(1529661360)]!;
                var httpMethod = (string?)jsonDoc[StringTable.Get(1529661383)];

                if (string.IsNullOrEmpty(restMethod)) throw new InvalidOperationException(StringTable.Get(1529661400));
                if (string.IsNullOrEmpty(httpMethod)) throw new InvalidOperationException(StringTable.Get(1529661433));

                var status = ctx.OutputArguments.FirstOrDefault(arg => arg.Name == StringTable._6B9AE632);
                if (status is null) throw new InvalidOperationException(StringTable.Get(1529661205));

                var body = ctx.OutputArguments.FirstOrDefault(arg => arg.Name == StringTable._5FB9EE48);
                if (body is null) throw new InvalidOperationException(StringTable.Get(1529661252));

                var contentType = ctx.OutputArguments.FirstOrDefault(arg => arg.Name == StringTable._56DA71AB);
                if (contentType is null) throw new InvalidOperationException(StringTable.Get(1529661304));

                // Identifiers in the path expression are replaced through the context under a read
                // lock at Reading access level; an expression without identifiers is used
                // unchanged.
                var expr = CodabixNodeQueryExpression.Parse(restMethod);

                if (expr.Identifiers.Any())
                {
                    using var lck = await _worker._entityService.LockReadAsync();

                    using var accessLevel = lck.EnterAccessLevel(CodabixNodeLockAccessLevel.Reading);
                    restMethod = expr.Replace(ctx.ResolveQueryIdentifier);
                }

                string url_;
                // Avoids a double slash: "a/" plus "/b" gives "a/b". Otherwise the parts are
                // joined as they are, so "a" plus "b" gives "ab".
                if (url.EndsWith('/') && restMethod.StartsWith('/'))
                {
                    url_ = url + restMethod[1..];
                }
                else url_ = url + restMethod;

                var queryArg = ctx.InputArguments.FirstOrDefault(arg => arg.Name == StringTable._53B299B5);

                // The query is appended only when the argument holds a non-empty string.
                if (queryArg is { Value: string queryStr } && queryStr.Length > 0)
                {
                    url_ = url_ + StringTable.Get(1529661096) + queryStr;
                }

                var bodyArg = ctx.InputArguments.FirstOrDefault(arg => arg.Name == StringTable._5FB9EE48);
                var argContentType = ctx.InputArguments.FirstOrDefault(arg => arg.Name == StringTable._8F28C3B1);

                HttpContent? content = null;
                // A body is sent only for a non-empty string. Without a non-empty content type
                // argument, StringContent uses its default media type.
                if (bodyArg is { Value: string bodyStr2 } && bodyStr2.Length > 0)
                {
                    string? useContentType = null;
                    if (argContentType is { Value: string contentTypeByArg } && contentTypeByArg.Length > 0)
                    {
                        useContentType = contentTypeByArg;
                    }

                    // set content type if available

                    if (useContentType is null)
                    {
                        content = new StringContent(bodyStr2, Encoding.UTF8);
                    }
                    else content = new StringContent(bodyStr2, Encoding.UTF8, useContentType);
                }

                var client = ignoreSslErrors ? IgnoreSslClient : DefaultClient;
                using var request = new HttpRequestMessage(new HttpMethod(httpMethod), url_);
                // A hand-built request does not take the client's default version by itself, so it
                // is copied here.
                request.Version = client.DefaultRequestVersion;
                request.Content = content;

                if (!string.IsNullOrWhiteSpace(auth))
                {
                    // The setting must hold a complete header value, scheme first; an invalid
                    // value makes Parse throw.
                    request.Headers.Authorization = AuthenticationHeaderValue.Parse(auth);
                }

                using var response = await client.SendAsync(request);

                // Written before the success check so that error responses still report their code
                // and body.
                status.Value = (int)response.StatusCode;

                // set body if available
                if (response.Content is not null)
                {
                    string bodyStream = await response.Content.ReadAsStringAsync();
                    body.Value = bodyStream;

                    // set content type if available
                    var contentTypeString = response.Content.Headers.ContentType;
                    // If the response has no content type, the output argument keeps its previous
                    // value.
                    if (contentTypeString is not null)
                    {
                        contentType.Value = contentTypeString.MediaType;
                    }
                }

                // Throws for non-success codes only after all outputs have been written.
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
