/*
 * Serves backup requests. Requests with one particular method end at once, and WebSocket requests
 * are handed to a message loop. Every other request needs an action in the query string, a form
 * body and a valid CSRF token. It then either serves a static page or runs a backup on a dedicated
 * thread and waits for it to finish. BackupJobContext carries the context, path, options and
 * completion signal from the request to that thread.
 */
using Codabix.Configuration;
using Codabix.Core;
using Codabix.Engine;
using Codabix.Engine.Backup;
using Codabix.Engine.HttpHandler;
using Codabix.HttpHandler;
using Codabix.Security;
using Codabix.Threading;
using Codabix.Utils;
using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;


namespace Codabix.Handlers.Configuration;

public partial class ConfigurationHandler
{
    internal sealed partial class BackupHandler : ICodabixEngineHttpHandler
    {
        async Task ICodabixHandler.ProcessRequestAsync(ICodabixEngineHttpContext context)
        {
            // The job is created before any branch and carries the context, so RunBackup can reach
            // the request from its own thread.
            var job = new BackupJobContext();
            job.Context = context;

            var request = context.Request;


            if (string.Equals(request.HttpMethod, StringTable.GetString2(-1202329823), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }


            // This branch skips the action, form and CSRF checks. The socket stays open until Run
            // returns or the engine shutdown token fires, and the using block then disposes it.
            if (context.IsWebSocketRequest)
            {
                using (var newClient = await context.AcceptWebSocketAsync(null))
                {
                    var wsHandler = ConfigurationHandler.CreateFromContext(context);

                    // The channel is set on the new handler before Run is called with that
                    // handler's own loop.
                    wsHandler.messageChannel = new WebSocketChannel(newClient, true, true);

                    await wsHandler.messageChannel.Run(wsHandler.RunMessageLoopAsync, CodabixEngine.GetShutdownToken());
                }

                return;
            }


            // A missing action gives 400 before any of the body is read.
            string action = request.QueryString[StringTable.GetString2(-1202369789)];

            if (action == null)
            {
                context.Response.StatusCode = HttpStatusCode.BadRequest;

                return;
            }


            HtmlFormParameters formParameters;
            

            try
            {
                formParameters = await ParseFormParameters(context.Request, context.Response);
            }
            catch (Exception ex) when (Lorvirix.ExceptionExtensions.CanCatch(ex))
            {
                // ParseFormParameters may already have set a status, such as 413. Since 413 is not
                // below 400, it is kept, and only lower codes are raised to 400.
                if (context.Response.StatusCode < HttpStatusCode.BadRequest)
                {
                    context.Response.StatusCode = HttpStatusCode.BadRequest;
                }

                return;
            }
            
            
            try
            {
                // Any exception from validation maps to 403, so no action runs without a valid
                // token.
                ValidateCsrfToken(formParameters);
            }
            catch (Exception ex) when (Lorvirix.ExceptionExtensions.CanCatch(ex))
            {
                context.Response.StatusCode = HttpStatusCode.Forbidden;
                
                return;
            }


            if (action == StringTable.GetString2(-1202329809))
            {
                var mainPage = Path.Combine(CodabixProjectSettings.InstanceProjectDirectory, StringTable.GetString2(-1202357498), StringTable.GetString2(-1202357488));

                // Only the renderer is set here; no status or body is written.
                context.Renderer = new StaticFileRenderer(mainPage, Path.GetFileName(mainPage), null);

                return;
            }


            if (action == StringTable.GetString2(-1202329659))
            {
                // The options start from Default, and each of the three fields then sets or clears
                // one flag. A non-empty value sets the flag, and an absent or empty value clears
                // it, so Default's setting of these flags never survives.
                job.Path = CodabixEngine.GetBackupProvider().GetDefaultBackupFilename(CodabixProjectSettings.Instance);
                job.Options = CodabixBackupScanOptions.Default;

                if (!string.IsNullOrEmpty(formParameters[StringTable.GetString2(-1202329642)]))
                {
                    job.Options |= CodabixBackupScanOptions.SecurityKeys;
                }
                else
                {
                    job.Options &= ~CodabixBackupScanOptions.SecurityKeys;
                }

                if (!string.IsNullOrEmpty(formParameters[StringTable.GetString2(-1202329616)]))
                {
                    job.Options |= CodabixBackupScanOptions.HistoryValues;
                }
                else
                {
                    job.Options &= ~CodabixBackupScanOptions.HistoryValues;
                }

                if (!string.IsNullOrEmpty(formParameters[StringTable.GetString2(-1202329715)]))
                {
                    job.Options |= CodabixBackupScanOptions.Logfiles;
                }
                else
                {
                    job.Options &= ~CodabixBackupScanOptions.Logfiles;
                }

                // Continuations run asynchronously so the code after the await does not run inline
                // on the backup thread. Otherwise the Join below would wait on its own thread.
                job.Completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

                var backupThread = CodabixTaskFactory.CreateThread(job.RunBackup);
                backupThread.Start();

                try
                {
                    await job.Completion.Task;

                    // The thread is joined on both paths, so it has ended before the request
                    // finishes.
                    backupThread.Join();
                }
                catch (Exception ex) when (Lorvirix.ExceptionExtensions.CanCatch(ex))
                {
                    backupThread.Join();

                    // Cancellation is logged as Information and any other failure as Error. The
                    // connection is then aborted instead of being given a status.
                    CodabixRuntimeLog.Log(
                        StringTable.GetString2(-1202329693) + ex.Message,
                        ex is OperationCanceledException ? CodabixRuntimeLogCategory.Information : CodabixRuntimeLogCategory.Error);

                    context.Abort();
                }

                return;
            }
            

            // An unrecognised action gives 400.
            context.Response.StatusCode = HttpStatusCode.BadRequest;
        }


        private async Task<HtmlFormParameters> ParseFormParameters(ICodabixHttpRequest request, ICodabixHttpResponse response)
        {
            // The whole header must equal the expected type, ignoring case, so any extra parameter
            // makes it fail.
            if (!string.Equals(request.ContentType, StringTable.GetString2(-1202329493), StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = HttpStatusCode.BadRequest;

                throw new IOException();
            }


            var content = new StringBuilder();

            // The true flag lets a byte order mark override UTF-8.
            using (var reader = new StreamReader(request.Body, Encoding.UTF8, true))
            {
                // Rent may return a larger array, and AsMemory uses its full length. The finally
                // block returns the buffer even when the size check throws.
                char[] buffer = ArrayPool<char>.Shared.Rent(Codabix.Common.Constants.ReceiveBufferSize);

                try
                {
                    int read;

                    while ((read = await reader.ReadAsync(buffer.AsMemory(), default)) > 0)
                    {
                        content.Append(buffer, 0, read);

                        // The limit counts characters, not bytes, and is checked after each
                        // append. Exactly 1048576 characters pass, while 1048577 set 413 and
                        // throw.
                        if (content.Length > 1048576)
                        {
                            response.StatusCode = HttpStatusCode.RequestEntityTooLarge;

                            throw new IOException(StringTable.GetString2(-1202329581));
                        }
                    }
                }
                finally
                {
                    ArrayPool<char>.Shared.Return(buffer, false);
                }
            }


            // Parsing starts only once the whole body has been read.
            return HtmlFormParameters.Parse(content.ToString());
        }
    }
}
