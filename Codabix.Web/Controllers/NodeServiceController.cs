/*
 * Serves a web API over a tree of nodes: creating, deleting, linking, reading, finding and
 * updating nodes, running method nodes, and reading or writing values and value history. Every
 * call first enters a NodeAccess from m_nodeAccessManager for the request User with a read or
 * write lock and holds it while nodes are looked up and changed. Single-node calls go through
 * RunWithNodeAccessAsync or RunWithIntermediateResult, which find the node, check the user-group
 * right and turn not-found, unauthorized or thrown errors into a response with Status Error. Batch
 * calls go through RunBatch, or through loops of the same shape, which collect per-command results
 * and errors and then choose full success, error or partial success.
 */
using Codabix;
using Codabix.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Codabix.Web.Controllers
{
    public partial class NodeServiceController : ServiceControllerBase
    {
        public const int MaxCount = 1000;
        /// <summary>
        /// Handed to the access manager, and also called directly for history reads, which do not
        /// go through NodeAccess.
        /// </summary>
        readonly ICodabixNodeService s_nodeService;
        /// <summary>
        /// Created once per controller instance; every operation enters access through it with the
        /// current User and the lock mode it needs.
        /// </summary>
        readonly NodeAccessManager m_nodeAccessManager;

        public NodeServiceController(
            ICodabixNodeService nodeService,
            ICodabixUserService userService,
            System.Security.Claims.ClaimsPrincipal user,
            HttpContext httpContext)
            : base(userService, user, httpContext)
        {
            s_nodeService = nodeService;
            // Built from the injected node service and the base class's UserService, so lookups
            // and permission checks share one node service.
            m_nodeAccessManager = new NodeAccessManager(s_nodeService, UserService);
        }

        /// <summary>
        /// The lookup and Write check use the parent named by Node.ParentId, not the new node; the
        /// parent found is not passed on, since CreateNode takes the whole Node. The new node's
        /// identifier is returned with the caller's ClientRef so the client can match it.
        /// </summary>
        public async Task<CreateNodeResponse> CreateNode(CreateNodeRequest request)
            => await RunWithNodeAccess(
                (a, p) => new CreateNodeResponse(new CreateNodeResult(request.Command.ClientRef, ((CodabixNodeQueryIdentifier)a.CreateNode(request.Command.Node).Identifier).ToString())),
                request.Command.Node?.ParentId ?? string.Empty, request, CodabixUserGroupAccessType.Write, CodabixNodeLockMode.Write);

        /// <summary>
        /// Each command is paired with its parent id, so RunBatch checks Write on each parent
        /// separately; no finalizer is used.
        /// </summary>
        public async Task<CreateNodesResponse> CreateNodes(CreateNodesRequest request)
            => await RunBatch<CreateNodesResponse>(
                (a, p, c) => new CreateNodeResult(((CreateNodeCommand)c).ClientRef, ((CodabixNodeQueryIdentifier)a.CreateNode(((CreateNodeCommand)c).Node).Identifier).ToString()),
                request.Commands.Select(x => (x.Node?.ParentId ?? string.Empty, (WebCommand)x)),
                CodabixUserGroupAccessType.Write, CodabixNodeLockMode.Write, request.IsSingleTransaction, null);

        /// <summary>
        /// Wraps a synchronous selector in Task.FromResult, so it runs inside the lock and try of
        /// RunWithNodeAccessAsync, and anything it throws becomes a mapped error.
        /// </summary>
        async Task<TResponse> RunWithNodeAccess<TResponse>(Func<NodeAccess, ICodabixNode, TResponse> selector, string path, object reference, CodabixUserGroupAccessType accessType, CodabixNodeLockMode lockMode)
            where TResponse : WebResponse, new()
            => await RunWithNodeAccessAsync((a, node) => Task.FromResult(selector(a, node)), path, reference, accessType, lockMode);

        /// <summary>
        /// Splits the work in two: readIntermediateResult runs while the node access is held, and
        /// createResponse runs after the access has been disposed. The class constraint lets null
        /// stand for "no result".
        /// </summary>
        async Task<TResponse> RunWithIntermediateResult<TIntermediateResult, TResponse>(Func<NodeAccess, ICodabixNode, TIntermediateResult> readIntermediateResult, Func<TIntermediateResult, TResponse> createResponse, string nodeId, object reference, CodabixUserGroupAccessType nodeAccessType, CodabixNodeLockMode nodeLockMode)
            where TIntermediateResult : class
            where TResponse : WebResponse, new()
        {
            WebError? error = null;
            TIntermediateResult? result = null;
            try
            {
                // This block disposes the access before createResponse runs, so the lock covers
                // only the lookup, the check and the read step.
                using (var access = await m_nodeAccessManager.EnterNodeAccess(User, nodeLockMode))
                {
                    if (access.TryFindNode(nodeId, out var node))
                    {
                        if (access.CanAccess(node, nodeAccessType))
                            result = readIntermediateResult(access, node);
                        else
                            error = new UnauthorizedWebApiError(ErrorMessage.NotAuthorized, ("Id", nodeId));
                    }
                    else
                        error = new NotFoundWebApiError(ErrorMessage.ResultNotFound, ("Id", nodeId));
                }

                // Still inside the try, so an exception thrown by createResponse is mapped like
                // one from the locked part.
                if (result != null)
                    return createResponse(result);
            }
            catch (Exception exception)
            {
                // Covers failures in entering the lock, the lookup, the read step and
                // createResponse; the whole request is attached as "Reference".
                error = ExceptionWebApiErrorMapper.Map(exception, ("Reference", reference));
            }

            // Reached for not-found, unauthorized or exception; the new() constraint lets the
            // helper build the caller's response type with only Error and Status set.
            var response = new TResponse() { Error = error, Status = WebResponseStatus.Error };
            return response;
        }

        /// <summary>
        /// The handler is awaited while the access is still held. It may return its own error
        /// response, as ReadNodeValue and WriteNodeValue do, and that response is passed through
        /// unchanged.
        /// </summary>
        async Task<TResponse> RunWithNodeAccessAsync<TResponse>(Func<NodeAccess, ICodabixNode, Task<TResponse>> handler, string nodeId, object reference, CodabixUserGroupAccessType nodeAccessType, CodabixNodeLockMode nodeLockMode)
            where TResponse : WebResponse, new()
        {
            WebError error;
            try
            {
                // The using declaration disposes the access when the try block is left, after the
                // handler finishes, and before the catch body runs if something throws.
                using var access = await m_nodeAccessManager.EnterNodeAccess(User, nodeLockMode);

                // Existence is checked before rights, so a missing node reports NotFound even when
                // the user could not have read it.
                if (!access.TryFindNode(nodeId, out var node))
                    error = new NotFoundWebApiError(ErrorMessage.ResultNotFound, ("Id", nodeId));
                else if (!access.CanAccess(node, nodeAccessType))
                    error = new UnauthorizedWebApiError(ErrorMessage.NotAuthorized, ("Id", nodeId));
                else
                    return await handler(access, node);
            }
            catch (Exception exception)
            {
                error = ExceptionWebApiErrorMapper.Map(exception, ("Reference", reference));
            }

            // Result keeps the default value of the response type; only Error and Status tell the
            // caller what went wrong.
            var response = new TResponse() { Error = error, Status = WebResponseStatus.Error };
            return response;
        }

        /// <summary>
        /// Runs many commands under one access and one lock. In write mode it also runs them in one
        /// transaction. executeCommand returns either a WebResult or a WebError, and an error does
        /// not stop the remaining commands.
        /// </summary>
        async Task<TResponse> RunBatch<TResponse>(
            Func<NodeAccess, ICodabixNode, WebCommand, WebBaseResult> executeCommand,
            IEnumerable<(string, WebCommand)> commands,
            CodabixUserGroupAccessType nodeAccessType,
            CodabixNodeLockMode nodeLockMode,
            bool singleTransaction,
            Func<TResponse, TResponse>? finalizer)
            where TResponse : WebResponse, new()
        {
            var errors = new List<WebError>();
            var results = new List<WebResult>();
            var response = new TResponse();
            ICodabixNodeLockTransaction? transaction = null;
            // The lock is held from before the first command until the method returns, including
            // the finalizer.
            using var access = await m_nodeAccessManager.EnterNodeAccess(User, nodeLockMode);
            // Read-mode batches get no transaction, so the later Commit and Rollback calls through
            // ?. do nothing for them.
            if (nodeLockMode == CodabixNodeLockMode.Write)
                transaction = access.BeginTransaction();

            // Callers pass a lazy Select over the request, so the projection runs here, under the
            // lock.
            foreach (var (nodeId, command) in commands)
            {
                try
                {
                    if (access.TryFindNode(nodeId, out var node))
                    {
                        if (access.CanAccess(node, nodeAccessType))
                        {
                            var data = executeCommand(access, node, command);
                            // A command can report a failure by returning an error instead of
                            // throwing, as LinkNodes does for a missing destination; anything that
                            // is not a WebResult is recorded as an error.
                            if (data is WebResult webResult)
                                results.Add(webResult);
                            else
                                errors.Add((data as WebError)!);
                        }
                        else
                            errors.Add(new UnauthorizedWebApiError(ErrorMessage.NotAuthorized, ("Id", nodeId)));
                    }
                    else
                        errors.Add(new NotFoundWebApiError(ErrorMessage.ResultNotFound, ("Id", nodeId)));
                }
                catch (Exception ex)
                {
                    // The failing command itself is attached as "Command", and the loop goes on
                    // with the next one.
                    errors.Add(ExceptionWebApiErrorMapper.Map(ex, ("Command", command)));
                }
            }

            // Worked outcomes for 3 commands: no errors gives commit and 3 results. With 1 error
            // and IsSingleTransaction, the batch is rolled back and returns 400 with no Result.
            // With 1 error and no single transaction, the batch is committed and returns 207
            // PartialSuccess with 2 results. With 3 errors and no single transaction, it is rolled
            // back and returns 400.
            if (errors.Count == 0)
            {
                transaction?.Commit();
                response.Result = results;
            }
            else
            {
                // The transaction is rolled back rather than committed even though some commands
                // may have succeeded, and their results are left out of the response.
                if (singleTransaction)
                {
                    transaction?.Rollback();
                    response.Error = new WebError(ErrorMessage.BadRequest, 400, "Error execution at least one command.", errors);
                    response.Status = WebResponseStatus.Error;
                }
                else
                {
                    // Every command failed, so there is nothing to commit or return.
                    if (results.Count == 0)
                    {
                        transaction?.Rollback();
                        response.Error = new WebError(ErrorMessage.BadRequest, 400, "No deleted node was found", errors);
                        response.Status = WebResponseStatus.Error;
                    }
                    else
                    {
                        // The successful commands are committed, and the errors are listed next to
                        // their results.
                        transaction?.Commit();
                        response.Result = results;
                        response.Error = new WebError(ErrorMessage.PartialSucess, 207, "Error execution at least one command.", errors);
                        response.Status = WebResponseStatus.PartialSuccess;
                    }
                }
            }

            // Runs while the lock is still held and may replace the response; every caller shown
            // passes null.
            if (finalizer != null)
                response = finalizer(response);

            ((IDisposable?)transaction)?.Dispose();
            // The transaction is disposed just above, and the access is released when the method
            // exits through its using declaration.
            return response;
        }

        /// <summary>
        /// Builds a 401 result from key/value pairs, nested under a single "parameters" extension.
        /// </summary>
        private Microsoft.AspNetCore.Mvc.UnauthorizedObjectResult Unauthorized(string exception, params (string Key, object? Value)[] parameters)
        {
            var details = new Dictionary<string, object?>();
            foreach (var kvp in parameters)
            {
                var key = kvp.Key;
                var val = kvp.Value;
                // Uses the indexer, so a repeated key keeps its last value instead of throwing.
                details[key] = val;
            }
            var d = new Dictionary<string, object?>()
            {
                { "parameters", details }
            };

            return Unauthorized(exception, d);
        }

        /// <summary>
        /// Builds RFC 7807 problem details with status 401 and the message as Detail, then adds
        /// each parameter as a top-level extension.
        /// </summary>
        private Microsoft.AspNetCore.Mvc.UnauthorizedObjectResult Unauthorized(string exception, IDictionary<string, object?>? parameters)
        {
            var problemDetails = new Microsoft.AspNetCore.Mvc.ProblemDetails
            {
                Status = 401,
                Title = "Unauthorized",
                Detail = exception
            };
            if (parameters != null)
            {
                // Extensions.Add rejects duplicate keys, so parameters must not already contain
                // "trace-id".
                foreach (var kvp in parameters)
                    problemDetails.Extensions.Add(kvp);
            }
            // HttpContext can be null, for example outside a request; then no trace id is added.
            if (this.HttpContext != null)
                problemDetails.Extensions.Add("trace-id", this.HttpContext.TraceIdentifier);
            // Hands the problem details to the base Unauthorized(object) overload, which wraps
            // them in an UnauthorizedObjectResult.
            return Unauthorized(problemDetails);
        }

        /// <summary>
        /// Write is checked on the node found by Command.Id, but the delete call is made with the
        /// id string, not the node; the result echoes that id.
        /// </summary>
        public async Task<DeleteNodeResponse> DeleteNode(DeleteNodeRequest request)
            => await RunWithNodeAccess((a, node) =>
            {
                a.DeleteNode(request.Command.Id);
                return new DeleteNodeResponse(new DeleteNodeResult(request.Command.Id));
            }, request.Command.Id, request, CodabixUserGroupAccessType.Write, CodabixNodeLockMode.Write);

        /// <summary>
        /// Each command is keyed by its own Id, so both the lookup and the Write check apply to the
        /// node being deleted.
        /// </summary>
        public async Task<DeleteNodesResponse> DeleteNodes(DeleteNodesRequest request)
            => await RunBatch<DeleteNodesResponse>(
                (a, node, c) =>
                {
                    a.DeleteNode(((DeleteNodeCommand)c).Id);
                    return new DeleteNodeResult(((DeleteNodeCommand)c).Id);
                },
                request.Commands.Select(x => (x.Id, (WebCommand)x)),
                CodabixUserGroupAccessType.Write, CodabixNodeLockMode.Write, request.IsSingleTransaction, null);

        /// <summary>
        /// Reuses DeleteNodes for the children, so each child gets its own Write check and
        /// IsSingleTransaction applies as in a normal batch; the parent only has to exist.
        /// </summary>
        public async Task<DeleteChildNodesResponse> DeleteChildNodes(DeleteChildNodesRequest request)
        {
            // the children are read under the lock, which is released before DeleteNodes takes it anew (a flow cannot take it twice)
            ICodabixNode? node;
            List<DeleteNodeCommand>? commands;
            using (var access = await m_nodeAccessManager.EnterNodeAccess(User, CodabixNodeLockMode.Write))
            {
                // FindNode yields null for an unknown id; node is declared outside the using so it
                // can be tested after the lock is released.
                node = access.FindNode(request.Command.Id);
                // Children are captured as identifier strings, because the node objects are looked
                // up again under the second lock.
                commands = node?.Children.Select(x => new DeleteNodeCommand() { Id = ((CodabixNodeQueryIdentifier)x.Identifier).ToString() }).ToList();
            }
            // A parent with no children produces an empty command list, which DeleteNodes answers
            // as a success with an empty Result.
            if (node != null)
            {
                var deleteNodesRequests = new DeleteNodesRequest()
                {
                    Commands = commands!,
                    IsSingleTransaction = request.IsSingleTransaction
                };
                var response = await DeleteNodes(deleteNodesRequests);
                // Copies the three fields into the child-specific response type, with no change to
                // status or errors.
                return new DeleteChildNodesResponse()
                {
                    Result = response.Result,
                    Error = response.Error,
                    Status = response.Status
                };
            }
            else
                return new DeleteChildNodesResponse()
                {
                    Status = WebResponseStatus.Error,
                    Error = new NotFoundWebApiError(ErrorMessage.ResultNotFound, ("Id", request.Command.Id))
                };
        }

        /// <summary>
        /// Only nodes of type Method can be executed, and any other type throws, which the helper
        /// maps to an error. Inputs come from the request; the output slots come from the node's
        /// "OutputArguments" children and are read back after execution.
        /// </summary>
        public async Task<ExecuteNodeCommandsResponse> ExecuteNodeCommands(ExecuteNodeCommandsRequest request)
            => await RunWithNodeAccessAsync(async (a, node) =>
            {
                if (node.Type == CodabixNodeType.Method)
                {
                    // A method without an "InputArguments" child gives an empty list, so every
                    // input is then passed with null ValueType and Path.
                    IReadOnlyList<ICodabixNode> inputNodes = node.FindNode((CodabixNodeQueryIdentifier)"InputArguments", CodabixFindNodeOptions.Relative)?.Children ?? Array.Empty<ICodabixNode>();
                    IReadOnlyList<ICodabixNode> outputNodes = node.FindNode((CodabixNodeQueryIdentifier)"OutputArguments", CodabixFindNodeOptions.Relative)?.Children ?? Array.Empty<ICodabixNode>();
                    var inputArguments = request.Command.InputArguments.Select(p =>
                    {
                        // Names are compared with ==, which is ordinal and case-sensitive; the
                        // first matching child wins, and an unmatched input is still passed with
                        // null type and path.
                        var argumentNode = inputNodes.FirstOrDefault(n => n.Name == p.Name);
                        return new CodabixNodeArgument(p.Name, argumentNode?.ValueType, argumentNode?.Path, p.Value);
                    });
                    // Only children of type Argument become output slots, each starting with a
                    // null value.
                    var outputArguments = new List<CodabixNodeArgument>(from child in outputNodes where child.Type == CodabixNodeType.Argument select new CodabixNodeArgument(child.Name, child.ValueType, child.Path, null));

                    await a.ExecuteNodeCommandsAsync(node, inputArguments, outputArguments);

                    // Select is deferred, so the NodeArgument instances are created when
                    // outputArgs is enumerated, not at this line.
                    var outputArgs = outputArguments.Select(p => new NodeArgument(p));

                    return new ExecuteNodeCommandsResponse(((CodabixNodeQueryIdentifier)node.Identifier).ToString(), outputArgs);
                }
                else
                    throw new InvalidOperationException("");
            }, request.Command.Id, request, CodabixUserGroupAccessType.Write, CodabixNodeLockMode.Write);

        public async Task<LinkNodeResponse> LinkNode(LinkNodeRequest request)
            => await RunWithIntermediateResult<ICodabixNode, LinkNodeResponse>(
                (a, node) =>
                {
                    // A missing destination throws KeyNotFoundException, which
                    // RunWithIntermediateResult maps to an error response with the request as
                    // reference.
                    a.LinkNode(node, a.FindNode(request.Command.DestinationId) ?? throw new KeyNotFoundException("Could not find node with identifier: " + request.Command.DestinationId + "."));
                    // The node is handed out of the locked step so that the response is built
                    // after the lock is released.
                    return node;
                },
                node => new LinkNodeResponse(new LinkNodeResult(((CodabixNodeQueryIdentifier)node.Identifier).ToString())),
                request.Command.Id, request, CodabixUserGroupAccessType.Write, CodabixNodeLockMode.Write);

        public async Task<LinkNodesResponse> LinkNodes(LinkNodesRequest request)
            => await RunBatch<LinkNodesResponse>(
                (a, node, c) =>
                {
                    // Returns an error value instead of throwing, so RunBatch records it as a
                    // failure of this command only.
                    if (a.FindNode(((LinkNodeCommand)c).DestinationId) is not ICodabixNode destination)
                        return new NotFoundWebApiError(ErrorMessage.ResultNotFound, ("Command", c));
                    a.LinkNode(node, destination);
                    return new LinkNodeResult(((CodabixNodeQueryIdentifier)node.Identifier).ToString());
                },
                request.Commands.Select(x => (x.Id, (WebCommand)x)),
                CodabixUserGroupAccessType.Write, CodabixNodeLockMode.Write, request.IsSingleTransaction, null);

        /// <summary>
        /// Needs only the Read right and a read lock; Properties decides which node fields ReadNode
        /// fills.
        /// </summary>
        public async Task<ReadNodeResponse> ReadNode(ReadNodeRequest request)
            => await RunWithNodeAccess((a, node) => new ReadNodeResponse(new ReadNode(node, request.Properties)),
                request.Command.Id, request, CodabixUserGroupAccessType.Read, CodabixNodeLockMode.Read);

        /// <summary>
        /// All commands share the request's Properties. In read mode there is no transaction, but
        /// IsSingleTransaction still decides whether any error fails the whole response.
        /// </summary>
        public async Task<ReadNodesResponse> ReadNodes(ReadNodesRequest request)
            => await RunBatch<ReadNodesResponse>(
                (a, node, c) => new ReadNodeResult(new ReadNode(node, request.Properties)),
                request.Commands.Select(x => (x.Id, (WebCommand)x)),
                CodabixUserGroupAccessType.Read, CodabixNodeLockMode.Read, request.IsSingleTransaction, null);

        /// <summary>
        /// Count, Offset and Properties are passed on to the result, which pages the child list.
        /// </summary>
        public async Task<ReadChildNodesResponse> ReadChildNodes(ReadChildNodesRequest request)
            => await RunWithNodeAccess((a, node) => new ReadChildNodesResponse(new ReadChildNodesResult(node.Children, request.Count, request.Offset, request.Properties)),
                request.Command.Id, request, CodabixUserGroupAccessType.Read, CodabixNodeLockMode.Read);

        /// <summary>
        /// Searches the subtree under BaseNode, or under the root when BaseNode is null. It keeps
        /// nodes whose name matches and that the user may read. Example: Name "temp" with PartMatch
        /// and IgnoreCase matches "Temperature"; without PartMatch only a name equal to "temp",
        /// ignoring case, matches.
        /// </summary>
        public async Task<FindNodesResponse> FindNodes(FindNodesRequest request)
        {
            using var access = await m_nodeAccessManager.EnterNodeAccess(User, CodabixNodeLockMode.Read);

            ICodabixNode? baseNode;
            if (request.BaseNode == null)
                baseNode = access.RootNode;
            else if (!access.TryFindNode(request.BaseNode, out baseNode))
                return new FindNodesResponse(new NotFoundWebApiError(ErrorMessage.BadRequest, ("BaseNode", request.BaseNode)));

            var nameComparison = request.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            // A null Name selects every node. Nodes with a null Name never match a given Name,
            // since neither the ?. Contains nor string.Equals yields true.
            var nodes = NodeTraversal.GetAllNodes(baseNode)
                .Where(n => request.Name == null || (request.PartMatch ? n.Name?.Contains(request.Name, nameComparison) == true : string.Equals(n.Name, request.Name, nameComparison)))
                .Where(n => access.CanAccess(n, CodabixUserGroupAccessType.Read))
                .ToList();
            // Count and Offset are applied by the result to the filtered list.
            return new FindNodesResponse(new FindNodesResult(nodes, request.Count, request.Offset, request.Properties));
        }

        public async Task<FindNodeResponse> FindNode(FindNodeRequest request)
        {
            using var access = await m_nodeAccessManager.EnterNodeAccess(User, CodabixNodeLockMode.Read);

            ICodabixNode? baseNode;
            if (request.BaseNode == null)
                baseNode = access.RootNode;
            else
            {
                // FindNode is tried first, and TryFindNode is used only when FindNode returns
                // null.
                baseNode = access.FindNode(request.BaseNode);
                if (baseNode == null && !access.TryFindNode(request.BaseNode, out baseNode))
                    return new FindNodeResponse(new NotFoundWebApiError(ErrorMessage.BadRequest, ("BaseNode", request.BaseNode)));
            }

            // Path is relative to the base node, and ResolveLinks lets it follow linked nodes.
            var node = baseNode.FindNode(new CodabixNodeQueryIdentifier(new CodabixNodePath(request.Path)), CodabixFindNodeOptions.Relative | CodabixFindNodeOptions.ResolveLinks);
            // A node the user may not read gets the same answer as a missing one.
            if (node != null && access.CanAccess(node, CodabixUserGroupAccessType.Read))
            {
                var isValueNode = node.Type == CodabixNodeType.Value;
                // Value nodes use ReadValueNode and all others use ReadNode, both with the
                // requested Properties.
                ReadNode readResult = isValueNode ? new ReadValueNode(node, request.Properties) : new ReadNode(node, request.Properties);
                return new FindNodeResponse(readResult);
            }

            // The error carries both Path and BaseNode, so the caller can tell which lookup
            // failed.
            return new FindNodeResponse(new NotFoundWebApiError(ErrorMessage.BadRequest, ("Path", request.Path), ("BaseNode", request.BaseNode)));
        }

        public async Task<UpdateNodeResponse> UpdateNode(UpdateNodeRequest request)
            => await RunWithNodeAccess((a, node) =>
                {
                    // Write is checked on the node found, then the update is made by the id string
                    // with the request's node data.
                    a.UpdateNode(request.Command.Id, request.Command.Node);
                    return new UpdateNodeResponse(new UpdateNodeResult(request.Command.Id));
                },
                request.Command.Id, request, CodabixUserGroupAccessType.Write, CodabixNodeLockMode.Write);

        public async Task<UpdateNodesResponse> UpdateNodes(UpdateNodesRequest request)
            => await RunBatch<UpdateNodesResponse>(
                (a, node, c) =>
                {
                    // The generic command is cast back to UpdateNodeCommand; RunBatch only passes
                    // commands that came from this request.
                    var command = (UpdateNodeCommand)c;
                    a.UpdateNode(command.Id, command.Node);
                    return new UpdateNodeResult(command.Id);
                },
                request.Commands.Select(x => (x.Id, (WebCommand)x)),
                CodabixUserGroupAccessType.Write, CodabixNodeLockMode.Write, request.IsSingleTransaction, null);

        /// <summary>
        /// Shared by both history endpoints. It accepts either the TimeRange enum or both Start and
        /// End, never a mix, and treats an Unspecified kind as UTC. Example: TimeRange null, Start
        /// set, End null records only "End" and returns false. TimeRange set together with Start
        /// records "TimeRange".
        /// </summary>
        static bool tryGetTimeRange(ReadValueHistoryRequest request, out TimeRange range, out List<(string name, object? value)> parameters)
        {
            // This default, the last day, is also what range holds when validation fails.
            range = TimeRange.Of(PredefinedTimeRange.LastDay);

            parameters = new List<(string name, object? value)>();
            if (request.TimeRange != null)
            {
                // Mixing the enum with Start or End is rejected even though the enum alone would
                // be enough.
                if (request.Start != null || request.End != null)
                    parameters.Add(("TimeRange", "Value MUST either be Start & End or the enum TimeRange."));
                else
                    range = TimeRange.Of(request.TimeRange.Value);
            }
            else
            {
                if (request.Start == null)
                    parameters.Add(("Start", "Value MUST be set."));
                if (request.End == null)
                    parameters.Add(("End", "Value MUST be set."));
                if (request.Start != null && request.End != null)
                {
                    // SpecifyKind only relabels the value, so an Unspecified 10:00 becomes 10:00
                    // UTC with no shift. The request itself is changed, and Local values are left
                    // as they are.
                    if (request.Start.Value.Kind == DateTimeKind.Unspecified)
                        request.Start = DateTime.SpecifyKind(request.Start.Value, DateTimeKind.Utc);
                    if (request.End.Value.Kind == DateTimeKind.Unspecified)
                        request.End = DateTime.SpecifyKind(request.End.Value, DateTimeKind.Utc);
                    range = new TimeRange(request.Start.Value, request.End.Value);
                }
            }

            // True only when nothing was added to parameters, whether the range came from the enum
            // or from Start and End.
            return parameters.Count == 0;
        }

        /// <summary>
        /// With PerformRead, the node must also allow Read in its own OperationAccess, and the
        /// value is read afresh with TimeToLive. Without it, the node's current Value is returned.
        /// A null value gives a result with no value.
        /// </summary>
        public async Task<ReadNodeValueResponse> ReadNodeValue(ReadNodeValueRequest request)
            => await RunWithNodeAccessAsync(async (a, node) =>
            {
                CodabixNodeValue? value;
                if (request.PerformRead)
                {
                    // This flag is separate from the user-group Read right that the helper already
                    // checked.
                    if (!EnumExtensions.IsSet(node.OperationAccess, CodabixNodeOperationAccess.Read))
                        return new ReadNodeValueResponse(new UnauthorizedWebApiError(ErrorMessage.NotAuthorized, ("Id", request.Command.Id)));
                    // The read is made for a one-element array, so First takes the value of that
                    // single node.
                    value = (await a.ReadNodeValuesAsync(new[] { node }, request.TimeToLive)).First();
                }
                else
                    value = node.Value;

                if (value != null)
                    return new ReadNodeValueResponse(((CodabixNodeQueryIdentifier)node.Identifier).ToString(), new NodeValue(value, request.Properties));
                return new ReadNodeValueResponse(new ReadNodeValueResult(((CodabixNodeQueryIdentifier)node.Identifier).ToString(), null));
            }, request.Command.Id, request, CodabixUserGroupAccessType.Read, CodabixNodeLockMode.Write);

        /// <summary>
        /// Checks every command first and then reads all readable nodes in one ReadNodeValuesAsync
        /// call. It decides the outcome like RunBatch but without a transaction. Lookup and rights
        /// errors are collected per command and do not stop the loop.
        /// </summary>
        public async Task<ReadNodeValuesResponse> ReadNodeValues(ReadNodeValuesRequest request)
        {
            using var access = await m_nodeAccessManager.EnterNodeAccess(User, CodabixNodeLockMode.Write);
            var errors = new List<WebError>();
            var results = new List<ReadNodeValueResult>();
            var response = new ReadNodeValuesResponse(request.Properties);
            var foundNodes = new List<(CodabixNodeQueryIdentifier Id, ICodabixNode Node)>();
            foreach (var command in request.Commands)
            {
                try
                {
                    if (access.FindNode(command.Id) is ICodabixNode node)
                    {
                        // The rights check here uses the command's id string rather than the node
                        // found.
                        if (access.CanAccess(command.Id, CodabixUserGroupAccessType.Read))
                            foundNodes.Add(((CodabixNodeQueryIdentifier)command.Id, node));
                        else
                            errors.Add(new UnauthorizedWebApiError(ErrorMessage.NotAuthorized, ("Id", command.Id)));
                    }
                    else
                        errors.Add(new NotFoundWebApiError(ErrorMessage.ResultNotFound, ("Id", command.Id)));
                }
                catch (Exception exception)
                {
                    errors.Add(ExceptionWebApiErrorMapper.Map(exception, ("Command", command)));
                }
            }

            if (request.PerformRead)
            {
                // Nodes without the Read operation flag are left out of the read and reported
                // after it.
                var readableNodes = foundNodes.Where(x => EnumExtensions.IsSet(x.Node.OperationAccess, CodabixNodeOperationAccess.Read)).ToList();
                // values is taken as index-aligned with readableNodes. Example: found A, B and C
                // where B lacks the flag gives readableNodes [A, C], values[0] for A and values[1]
                // for C, and an Unauthorized error for B.
                var values = await access.ReadNodeValuesAsync(readableNodes.Select(x => x.Node), request.TimeToLive);
                for (var i = 0; i < readableNodes.Count; i++)
                {
                    var id = readableNodes[i].Id;
                    var value = values[i];
                    // A null value gives a result that carries only the id.
                    results.Add(value != null
                        ? new ReadNodeValueResult(id.ToString() ?? string.Empty, value, request.Properties)
                        : new ReadNodeValueResult(id.ToString() ?? string.Empty, null));
                }

                // These errors come after the lookup errors in the error list.
                foreach (var (id, _) in foundNodes.Where(x => !EnumExtensions.IsSet(x.Node.OperationAccess, CodabixNodeOperationAccess.Read)))
                    errors.Add(new UnauthorizedWebApiError(ErrorMessage.NotAuthorized, ("Id", id)));
            }
            else
            {
                foreach (var (id, node) in foundNodes)
                {
                    // Without PerformRead, each node's current Value is used, and the Read
                    // operation flag is not checked.
                    results.Add(node.Value != null
                        ? new ReadNodeValueResult(id.ToString() ?? string.Empty, node.Value, request.Properties)
                        : new ReadNodeValueResult(id.ToString() ?? string.Empty, null));
                }
            }

            // With IsSingleTransaction and any error, the values already read are not returned;
            // with some results and some errors, the response is 207 PartialSuccess.
            if (errors.Count == 0)
                response.Result = results;
            else if (request.IsSingleTransaction)
            {
                response.Error = new WebError(ErrorMessage.BadRequest, 400, "Error execution at least one command.", errors);
                response.Status = WebResponseStatus.Error;
            }
            else if (results.Count == 0)
            {
                response.Error = new WebError(ErrorMessage.BadRequest, 400, "No deleted node was found", errors);
                response.Status = WebResponseStatus.Error;
            }
            else
            {
                response.Result = results;
                response.Error = new WebError(ErrorMessage.PartialSucess, 207, "Error execution at least one command.", errors);
                response.Status = WebResponseStatus.PartialSuccess;
            }

            return response;
        }

        /// <summary>
        /// The time range is checked before any lock is taken. The history is then read through
        /// s_nodeService for the node's identifier, and each value is mapped to a NodeValue with
        /// the requested Properties.
        /// </summary>
        public async Task<ReadNodeValueHistoryResponse> ReadNodeValueHistory(ReadNodeValueHistoryRequest request)
        {
            // Returns right away with the collected parameter messages, without looking up the
            // node.
            if (!tryGetTimeRange(request, out var timeRange, out var parameters))
                return new ReadNodeValueHistoryResponse(new WebError(ErrorMessage.InvalidArgument, 400, "Couldn't read time range.", parameters.ToArray()));

            return await RunWithNodeAccess((a, node) => new ReadNodeValueHistoryResponse(new ReadNodeValueHistoryResult(((CodabixNodeQueryIdentifier)node.Identifier).ToString(),
                    ((IEnumerable<CodabixNodeValue>)s_nodeService.ReadNodeHistoryValues(node, timeRange.Start, timeRange.End, null)).Select(v => new NodeValue(v, request.Properties)))),
                request.Command.Id, request, CodabixUserGroupAccessType.Read, CodabixNodeLockMode.Read);
        }

        /// <summary>
        /// All-or-nothing: every id must exist and be readable, and every history read must
        /// succeed, or the whole response is a single 400 error listing each failure. Start is
        /// passed on only when SkipFirst is set, and End falls back to the resolved range end.
        /// </summary>
        public async Task<ReadNodesValueHistoryResponse> ReadNodesValueHistory(ReadNodesValueHistoryRequest request)
        {
            if (!tryGetTimeRange(request, out var timeRange, out var parameters))
                return new ReadNodesValueHistoryResponse(new WebError(ErrorMessage.InvalidArgument, 400, "Couldn't read time range.", parameters.ToArray()));

            List<(string, IEnumerable<CodabixNodeValue>)>? values = null;
            bool failed;
            var ids = request.Commands.Select(x => x.Id).ToList();
            List<(string Id, Exception exception)> exceptions;
            using (var access = await m_nodeAccessManager.EnterNodeAccess(User, CodabixNodeLockMode.Read))
            {
                // On failure, exceptions holds one entry per id that was missing or not readable,
                // keyed by the command id.
                failed = !access.TryFindNodesAndCheckAccess(ids, CodabixUserGroupAccessType.Read, out var nodes, out exceptions);
                if (!failed)
                {
                    values = new List<(string, IEnumerable<CodabixNodeValue>)>();
                    foreach (var (commandId, node) in nodes)
                    {
                        try
                        {
                            // Each series is keyed by the node's own Identifier string, not by the
                            // id the command used.
                            values.Add((((CodabixNodeQueryIdentifier)node.Identifier).ToString(), s_nodeService.ReadNodeHistoryValues(node, timeRange.Start, timeRange.End, null)));
                        }
                        catch (Exception exception)
                        {
                            failed = true;
                            // The loop goes on after a failure, so every node whose read fails is
                            // reported, not just the first.
                            exceptions.Add((commandId, exception));
                        }
                    }
                }
            }

            if (!failed)
            {
                // With the TimeRange enum, request.End is null, so the end computed by
                // tryGetTimeRange is used.
                if (request.SkipFirst)
                    return new ReadNodesValueHistoryResponse(values!, request.Limit, request.SkipFirst, request.TimeInterval, request.End ?? timeRange.End, request.Start, request.Properties);
                return new ReadNodesValueHistoryResponse(values!, request.Limit, request.SkipFirst, request.TimeInterval, request.End ?? timeRange.End, null, request.Properties);
            }

            var errors = new List<WebError>();
            // Each failure is mapped separately with the command id attached as "Id".
            foreach (var (commandId, exception) in exceptions)
                errors.Add(ExceptionWebApiErrorMapper.Map(exception, ("Id", commandId)));
            return new ReadNodesValueHistoryResponse(new WebError(ErrorMessage.BadRequest, 400, "Couldn't read at least one node value.", errors));
        }

        /// <summary>
        /// Needs the user-group Write right and the node's own Write operation flag. The value is
        /// written as a single tuple, and its first status is returned, or the default when no
        /// status comes back.
        /// </summary>
        public async Task<WriteNodeValueResponse> WriteNodeValue(WriteNodeValueRequest request)
            => await RunWithNodeAccessAsync(async (a, node) =>
            {
                if (!EnumExtensions.IsSet(node.OperationAccess, CodabixNodeOperationAccess.Write))
                    return new WriteNodeValueResponse() { Error = new UnauthorizedWebApiError(ErrorMessage.NotAuthorized, ("Id", request.Command.Id)), Status = WebResponseStatus.Error };
                // The write uses null for the third argument and None for both options.
                var tuple = new CodabixWriteNodeValueTuple(node, request.Command.Value.GetCodabixNodeValue(), null, CodabixWriteNodeValueOption.None, CodabixWriteNodeValueOption.None);
                var id = ((CodabixNodeQueryIdentifier)node.Identifier).ToString();
                var statuses = await a.WriteNodeValuesAsync(new[] { tuple });
                return new WriteNodeValueResponse(id, statuses.FirstOrDefault(), null);
            }, request.Command.Id, request, CodabixUserGroupAccessType.Write, CodabixNodeLockMode.Write);

        /// <summary>
        /// Writes all tuples in one call and pairs each returned status with the command at the
        /// same index, keeping that command's Id and ClientRef.
        /// </summary>
        async Task<IEnumerable<WriteNodeValueResult>> processWriteNodeValues(NodeAccess access, IEnumerable<(string Id, object? ClientRef, CodabixWriteNodeValueTuple Tuple)> commandList)
        {
            var results = new List<WriteNodeValueResult>();
            var resultList = await access.WriteNodeValuesAsync(commandList.Select(x => x.Tuple));
            // commandList is enumerated a second time here, which relies on the caller passing a
            // materialized list.
            var commandArray = commandList.ToArray();
            for (var i = 0; i < resultList.Count; i++)
            {
                var v = resultList[i];
                var cmd = commandArray[i];
                var result = new WriteNodeValueResult(cmd.Id, v, cmd.ClientRef);
                results.Add(result);
            }
            return results;
        }

        /// <summary>
        /// Checks all commands first and then writes the accepted ones in one call. With
        /// IsSingleTransaction, any error means nothing is written. Otherwise the accepted commands
        /// are written, even if there are none, and the response is 207 PartialSuccess.
        /// </summary>
        public async Task<WriteNodeValuesResponse> WriteNodeValues(WriteNodeValuesRequest request)
        {
            using var a = await m_nodeAccessManager.EnterNodeAccess(User, CodabixNodeLockMode.Write);
            var errors = new List<WebError>();
            var response = new WriteNodeValuesResponse();
            var writeCommandList = new List<(string Id, object? ClientRef, CodabixWriteNodeValueTuple Tuple)>();
            foreach (var command in request.Commands)
            {
                try
                {
                    if (a.FindNode(command.Id) is ICodabixNode node)
                    {
                        // Either a missing user-group Write right or a missing node Write flag
                        // gives Unauthorized.
                        if (a.CanAccess(command.Id, CodabixUserGroupAccessType.Write) && EnumExtensions.IsSet(node.OperationAccess, CodabixNodeOperationAccess.Write))
                            writeCommandList.Add((command.Id, command.ClientRef, new CodabixWriteNodeValueTuple(node, command.Value.GetCodabixNodeValue(), null, CodabixWriteNodeValueOption.None, CodabixWriteNodeValueOption.None)));
                        else
                            errors.Add(new UnauthorizedWebApiError(ErrorMessage.NotAuthorized, ("Id", command.Id)));
                    }
                    else
                    {
                        errors.Add(new NotFoundWebApiError(ErrorMessage.ResultNotFound, ("Id", command.Id)));
                    }
                }
                catch (Exception exception)
                {
                    errors.Add(ExceptionWebApiErrorMapper.Map(exception, ("Command", command)));
                }
            }

            // No errors, so every command is written and the plain Result is returned.
            if (errors.Count == 0)
                response.Result = await processWriteNodeValues(a, writeCommandList);
            else
            {
                // Writing happens only after validation, so in this branch no value has been
                // written.
                if (request.IsSingleTransaction)
                {
                    response.Error = new WebError(ErrorMessage.BadRequest, 400, "Error execution at least one command.", errors);
                    response.Status = WebResponseStatus.Error;
                }
                else
                {
                    // The writes for the accepted commands go ahead, and the rejected ones are
                    // reported next to the results.
                    response.Result = await processWriteNodeValues(a, writeCommandList);
                    response.Error = new WebError(ErrorMessage.PartialSucess, 207, "Error execution at least one command.", errors);
                    response.Status = WebResponseStatus.PartialSuccess;
                }
            }
            return response;
        }
    }
}
