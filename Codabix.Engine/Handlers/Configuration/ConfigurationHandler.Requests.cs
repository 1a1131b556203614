/*
 * Handles one JSON request and chooses its work by the operation string the request carries. One
 * operation just answers true. Others continue or cancel a wizard kept in the shared wizardResults
 * dictionary, encrypt a string, build a license report, or restore a backup. Three operations
 * read, save or delete configuration objects named by an id object holding a kind. For node-tree
 * kinds they hold a write lock on nodeManager and bracket the work with begin and end call-context
 * callbacks, which are always balanced and released in a finally. All other kinds are handled
 * through SQL against the main database inside transactions.
 */
using Codabix.Common;
using Codabix.Handlers.Configuration.DbConfig.Customer;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Codabix.Engine;
using Codabix.NodeConfiguration;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.Security;
using Codabix.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Codabix.NodeConfiguration.AttachedNodeConfiguration;

namespace Codabix.Handlers.Configuration
{
    public partial class ConfigurationHandler
    {
        /// <summary>
        /// Returns a JObject with the outcome under a single result key, or null only for the
        /// backup restore. requestId and token are forwarded only to RestoreBackupAsync. Any
        /// operation string that matches no branch, including a missing one, ends in the final
        /// ArgumentException.
        /// </summary>
        public async Task<JObject?> RequestAsync(long requestId, JObject request, CancellationToken token)
        {
            // Created before dispatch so that every branch can add its result to the same object.
            // Only the restore branch replaces it with null.
            JObject? response = new JObject();

            // A missing operation key casts to null. Null equals none of the compared names, so
            // the request falls through to the final ArgumentException.
            var operation = (string)request[StringTable.GetString2(-1202369789)]!;
            // The value is read and discarded. The cast still runs, so a token that cannot convert
            // to a string makes the request fail here.
            _ = (string?)request[StringTable.GetString2(-1202369778)];

            // Does no work and answers true under the result key.
            if (operation == StringTable.GetString2(-1202369761))
            {
                response.Add(StringTable.GetString2(-1202369738), true);
            }
            else if (operation == StringTable.GetString2(-1202369595))
            {
                // The wizard id must match the exact Guid format passed here, or ParseExact throws
                // before the dictionary is consulted.
                var wizardId = Guid.ParseExact((string)request[StringTable.GetString2(-1202369563)]!, StringTable.GetString2(-1202369550));
                // The cancel flag is required. If the key is missing, the bool cast of a null
                // token throws.
                var cancel = (bool)request[StringTable.GetString2(-1202369542)]!;
                // An unknown id is an error only when continuing. Cancelling an unknown id
                // succeeds quietly, because Remove on a missing key just returns false.
                if (!wizardResults.TryGetValue(wizardId, out var wizard) && !cancel)
                {
                    throw new ArgumentException(StringTable.GetString2(-1202369655));
                }
                if (cancel)
                {
                    // Cancelling discards the stored wizard without calling it.
                    wizardResults.Remove(wizardId);
                }
                else
                {
                    // The argument array is converted token by token with ConvertToken into a list
                    // of plain objects, and that list is passed to ContinueWizardAsync.
                    JArray argsArray = (JArray)request[StringTable.GetString2(-1202369486)]!;
                    var wizardResult = await wizard!.ContinueWizardAsync(argsArray.Select<JToken, object>(CachedDelegates.Instance.ConvertToken).ToList());
                    // The entry is removed only after the wizard finishes, so a wizard id can be
                    // continued once. If ContinueWizardAsync throws, this line is not reached and
                    // the entry remains.
                    wizardResults.Remove(wizardId);
                    var resultObject = new JObject();
                    // The empty result object is attached to the response first.
                    // MapContextMenuResult then fills it in place.
                    response[StringTable.GetString2(-1202369738)] = resultObject;
                    MapContextMenuResult(wizardResult, resultObject);
                }
            }
            else if (operation == StringTable.GetString2(-1202369341))
            {
                string content = (string)request[StringTable.GetString2(-1202380272)]!;
                // A missing content key casts to null and is rejected here, before anything is
                // encrypted.
                if (content is null)
                {
                    throw new ArgumentException(StringTable.GetString2(-1202369319));
                }
                // The encrypted text becomes the result value. The plain text is not echoed back.
                string encryptedContent = CodabixPasswordSecurity.Instance.EncryptPassword(content, false);
                response[StringTable.GetString2(-1202369738)] = encryptedContent;
            }
            else if (operation == StringTable.GetString2(-1202369294))
            {
                // The report is built with its flag set to true and returned as the result value.
                response[StringTable.GetString2(-1202369738)] = BuildLicenseReport(true);
            }
            else if (operation == StringTable.GetString2(-1202369394))
            {
                // Set to null before the restore is awaited, so a successful restore sends no
                // response object. Exceptions from RestoreBackupAsync propagate unchanged.
                response = null;
                await RestoreBackupAsync(request, token, requestId);
            }
            else if (StringTable.GetString2(-1202369364) == operation || StringTable.GetString2(-1202369213) == operation || StringTable.GetString2(-1202369194) == operation)
            {
                // The id is either a plain value or an object. Only one specific string value is
                // accepted as a plain value, and it asks for the fixed top-level entry list.
                var idToken = request[StringTable.GetString2(-1202369170)];
                if (idToken is JValue && (string?)idToken == StringTable.GetString2(-1202369279))
                {
                    // Only the read operation supports the special string id. Save and delete with
                    // that id throw an ArgumentException without a message.
                    if (operation == StringTable.GetString2(-1202369364))
                    {
                        // Builds a fixed tree of entries, each with an id and a parent id. Entries
                        // 1 and 3 have parent 0, entries 31 and 32 sit under 3, and entries 41 and
                        // 411 are added below. Nested objects under the id key hold a kind and
                        // sometimes an action, in the same shape this method reads from a
                        // request's id object. The client can therefore send them back as the id
                        // of a later read.
                        var idsJArray = new JArray();
                        idsJArray.Add(new JObject(
                            new JProperty(StringTable.GetString2(-1202369265), 1),
                            new JProperty(StringTable.GetString2(-1202369258), 0),
                            new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202369241)),
                            new JProperty(StringTable.GetString2(-1202369229), StringTable.GetString2(-1202369220)),
                            new JProperty(StringTable.GetString2(-1202369080), true),
                            new JProperty(StringTable.GetString2(-1202369061), new JObject(
                                new JProperty(StringTable.GetString2(-1202369047), new JObject(
                                    new JProperty(StringTable.GetString2(-1202369036), StringTable.GetString2(-1202369146)),
                                    new JProperty(StringTable.GetString2(-1202369170), new JObject(
                                        new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202369131)),
                                        new JProperty(StringTable.GetString2(-1202369122), StringTable.GetString2(-1202369103)))),
                                    new JProperty(StringTable.GetString2(-1202369094), StringTable.GetString2(-1202368952))))))));
                        // Entry 3 carries only an id, a parent of 0 and a name. It has no nested
                        // request object, so it acts only as a parent for entries 31 and 32.
                        idsJArray.Add(new JObject(
                            new JProperty(StringTable.GetString2(-1202369265), 3),
                            new JProperty(StringTable.GetString2(-1202369258), 0),
                            new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202368936))));
                        // Entry 31 sits under entry 3. Its innermost id object sets the object-id
                        // key explicitly to null. Sent back in a read, that makes hasObjectId true
                        // with a null objectId, so the read takes the branch that returns a blank
                        // template object instead of stored records.
                        idsJArray.Add(new JObject(
                            new JProperty(StringTable.GetString2(-1202369265), 31),
                            new JProperty(StringTable.GetString2(-1202369258), 3),
                            new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202368913)),
                            new JProperty(StringTable.GetString2(-1202369229), StringTable.GetString2(-1202368901)),
                            new JProperty(StringTable.GetString2(-1202369061), new JObject(
                                new JProperty(StringTable.GetString2(-1202369047), new JObject(
                                    new JProperty(StringTable.GetString2(-1202369036), StringTable.GetString2(-1202369146)),
                                    new JProperty(StringTable.GetString2(-1202369170), new JObject(
                                        new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202369017)))),
                                    new JProperty(StringTable.GetString2(-1202369094), StringTable.GetString2(-1202359004)),
                                    new JProperty(StringTable.GetString2(-1202369061), new JObject(
                                        new JProperty(StringTable.GetString2(-1202369008), new JObject(
                                            new JProperty(StringTable.GetString2(-1202369036), StringTable.GetString2(-1202368998)),
                                            new JProperty(StringTable.GetString2(-1202369170), new JObject(
                                                new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202369017)),
                                                new JProperty(StringTable.GetString2(-1202369122), StringTable.GetString2(-1202368988)),
                                                new JProperty(StringTable.GetString2(-1202368975), (object[]?)null))),
                                            new JProperty(StringTable.GetString2(-1202369094), StringTable.GetString2(-1202368962)),
                                            new JProperty(StringTable.GetString2(-1202368819), StringTable.GetString2(-1202368796))))))))))));
                        // Same shape as entry 31, with a different kind and a different final
                        // string. It also ends in a null object id, so a read with it returns a
                        // template.
                        idsJArray.Add(new JObject(
                            new JProperty(StringTable.GetString2(-1202369265), 32),
                            new JProperty(StringTable.GetString2(-1202369258), 3),
                            new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202368775)),
                            new JProperty(StringTable.GetString2(-1202369229), StringTable.GetString2(-1202368885)),
                            new JProperty(StringTable.GetString2(-1202369061), new JObject(
                                new JProperty(StringTable.GetString2(-1202369047), new JObject(
                                    new JProperty(StringTable.GetString2(-1202369036), StringTable.GetString2(-1202369146)),
                                    new JProperty(StringTable.GetString2(-1202369170), new JObject(
                                        new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202368870)))),
                                    new JProperty(StringTable.GetString2(-1202369094), StringTable.GetString2(-1202359004)),
                                    new JProperty(StringTable.GetString2(-1202369061), new JObject(
                                        new JProperty(StringTable.GetString2(-1202369008), new JObject(
                                            new JProperty(StringTable.GetString2(-1202369036), StringTable.GetString2(-1202368998)),
                                            new JProperty(StringTable.GetString2(-1202369170), new JObject(
                                                new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202368870)),
                                                new JProperty(StringTable.GetString2(-1202369122), StringTable.GetString2(-1202368988)),
                                                new JProperty(StringTable.GetString2(-1202368975), (object[]?)null))),
                                            new JProperty(StringTable.GetString2(-1202369094), StringTable.GetString2(-1202368962)),
                                            new JProperty(StringTable.GetString2(-1202368819), StringTable.GetString2(-1202368854))))))))))));
                        // The script entries appear only while the script manager is enabled. The
                        // same check blocks saving script objects further down.
                        if (CodabixEngine.IsScriptManagerEnabled())
                        {
                            idsJArray.Add(new JObject(
                                new JProperty(StringTable.GetString2(-1202369265), 41),
                                new JProperty(StringTable.GetString2(-1202369258), 0),
                                new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202368699))));
                            // Entry 411 sits under entry 41 and follows the same nested pattern as
                            // entries 31 and 32, including the null object id.
                            idsJArray.Add(new JObject(
                                new JProperty(StringTable.GetString2(-1202369265), 411),
                                new JProperty(StringTable.GetString2(-1202369258), 41),
                                new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202368684)),
                                new JProperty(StringTable.GetString2(-1202369229), StringTable.GetString2(-1202368670)),
                                new JProperty(StringTable.GetString2(-1202369061), new JObject(
                                    new JProperty(StringTable.GetString2(-1202369047), new JObject(
                                        new JProperty(StringTable.GetString2(-1202369036), StringTable.GetString2(-1202369146)),
                                        new JProperty(StringTable.GetString2(-1202369170), new JObject(
                                            new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202368656)))),
                                        new JProperty(StringTable.GetString2(-1202369094), StringTable.GetString2(-1202359004)),
                                        new JProperty(StringTable.GetString2(-1202369061), new JObject(
                                            new JProperty(StringTable.GetString2(-1202369008), new JObject(
                                                new JProperty(StringTable.GetString2(-1202369036), StringTable.GetString2(-1202368998)),
                                                new JProperty(StringTable.GetString2(-1202369170), new JObject(
                                                    new JProperty(StringTable.GetString2(-1202369838), StringTable.GetString2(-1202368656)),
                                                    new JProperty(StringTable.GetString2(-1202369122), StringTable.GetString2(-1202368988)),
                                                    new JProperty(StringTable.GetString2(-1202368975), (object[]?)null))),
                                                new JProperty(StringTable.GetString2(-1202369094), StringTable.GetString2(-1202368962)),
                                                new JProperty(StringTable.GetString2(-1202368819), StringTable.GetString2(-1202368641))))))))))));
                        }
                        // Returns before any lock or callback is set up, so the finally block at
                        // the end is never entered on this path.
                        response.Add(StringTable.GetString2(-1202369738), idsJArray);
                        return response;
                    }
                    throw new ArgumentException();
                }
                // Any other id must be a JSON object. A different plain value fails this cast, and
                // a missing id fails on the next line when the null reference is indexed.
                var customerObject = (JObject)idToken!;
                // The kind is required. It selects either the echo case below or a ProjectContext
                // by name.
                var kind = (string)customerObject[StringTable.GetString2(-1202369838)]!;
                string? nodeAction = null;
                // The action is optional. It stays null when the key is absent or holds JSON null.
                if (customerObject.TryGetValue(StringTable.GetString2(-1202369122), out var nodeActionToken))
                {
                    nodeAction = (string?)nodeActionToken;
                }
                // Keeps the action as it was requested. nodeAction is rewritten by the copy and
                // command steps, while the builders further down receive both values.
                string? initialNodeAction = nodeAction;
                // For this kind no lookup happens. A read returns whatever the id object holds
                // under another key, and save or delete throw.
                if (kind == StringTable.GetString2(-1202368750))
                {
                    if (operation == StringTable.GetString2(-1202369364))
                    {
                        response.Add(StringTable.GetString2(-1202369738), customerObject[StringTable.GetString2(-1202368724)]);
                        return response;
                    }
                    throw new ArgumentException();
                }
                ProjectContext? nodeType = null;
                // Linear search by name over all contexts. The first match wins, and no match
                // leaves nodeType null.
                foreach (var candidate in ProjectContext.GetAll())
                {
                    if (candidate.GetName() == kind)
                    {
                        nodeType = candidate;
                        break;
                    }
                }
                if (nodeType is null)
                {
                    // An unknown kind is rejected before any lock is taken.
                    throw new ArgumentException(StringTable.GetString2(-1202368710));
                }
                ICodabixNodeSession? nodeContext = null;
                Action? beginCallback = null;
                Action? endCallback = null;
                // Two loader names need the node tree. For them a write lock is held for the rest
                // of the request and the call context is begun. For every other kind nodeContext
                // stays null, and the finally block skips the release.
                if (nodeType.GetObjectToReadValuesFromDatabase().GetName() == StringTable.GetString2(-1202369131) || nodeType.GetObjectToReadValuesFromDatabase().GetName() == StringTable.GetString2(-1202368560))
                {
                    beginCallback = CachedDelegates.Instance.BeginCallContext;
                    endCallback = CachedDelegates.Instance.EndCallContext;
                    // The lock is acquired with a default token, not the request token, so
                    // cancelling the request does not abort the wait. It is taken before
                    // beginCallback runs, matching the finally, which calls endCallback before
                    // disposing the lock.
                    nodeContext = await nodeManager.AcquireLockAsync(CodabixNodeLockMode.Write, default);
                    beginCallback();
                }

                try
                {
                    // The read operation. The result is an object holding an array of records and
                    // an array of columns. Special actions can replace that content with a
                    // context-menu result.
                    if (StringTable.GetString2(-1202369364) == operation)
                    {
                        JObject idsOutput = new JObject();
                        response.Add(StringTable.GetString2(-1202369738), idsOutput);
                        // hasObjectId and objectId together separate three cases: the key is
                        // absent, the key holds null, or the key holds a number. Each case leads
                        // to a different read path below.
                        long? objectId = null;
                        bool hasObjectId = false;
                        long? parentIdNumber = null;
                        string? parentColumn = null;
                        JToken? valueToken;
                        // The parent id is read from a different key for each of the two
                        // tree-style loaders. For every other loader both parent values stay null.
                        if (nodeType.GetObjectToReadValuesFromDatabase().GetName() == StringTable.GetString2(-1202369131) && customerObject.TryGetValue(StringTable.GetString2(-1202369258), out valueToken))
                        {
                            parentColumn = StringTable.GetString2(-1202368539);
                            parentIdNumber = (long?)valueToken;
                        }
                        else if (nodeType.GetObjectToReadValuesFromDatabase().GetName() == StringTable.GetString2(-1202368560) && customerObject.TryGetValue(StringTable.GetString2(-1202368522), out valueToken))
                        {
                            parentColumn = StringTable.GetString2(-1202378043);
                            parentIdNumber = (long?)valueToken;
                        }
                        // Presence of the key alone sets hasObjectId, even when its value is JSON
                        // null.
                        if (customerObject.TryGetValue(StringTable.GetString2(-1202368975), out valueToken))
                        {
                            hasObjectId = true;
                            objectId = (long?)valueToken;
                        }
                        // Copy action on a tree node. The source is copied next to itself under
                        // its own parent, and the read then continues on the copy with a rewritten
                        // action. An absent object id makes the Value access throw.
                        if (nodeType.GetObjectToReadValuesFromDatabase().GetName() == StringTable.GetString2(-1202369131) && nodeAction == StringTable.GetString2(-1202368635))
                        {
                            long sourceNodeId = objectId!.Value;
                            TreeNode? sourceNode = nodeContext!.Resolve(sourceNodeId, false);
                            if (sourceNode is null)
                            {
                                throw new ArgumentException($"{StringTable.GetString2(-1202368611)}{sourceNodeId}{StringTable.GetString2(-1202379972)}");
                            }
                            // MoveNodeAfter is called with true here; the move paths in the save
                            // branch pass false. The local id of the returned node replaces
                            // objectId for every later step.
                            long copiedNodeId = MoveNodeAfter(nodeContext, sourceNode, sourceNode.GetParent(), true).GetLocalId()!.Value;
                            // Inside this block the action always equals the tested copy value, so
                            // nodeAction becomes the filter value used later. The copy action
                            // cannot match again further down.
                            string? p = nodeAction == StringTable.GetString2(-1202368635) ? StringTable.GetString2(-1202369103) : null;
                            nodeAction = p;
                            objectId = copiedNodeId;
                        }
                        // Link action on a tree node. It resolves the node and calls LinkNode with
                        // a null peer, as the save path does when no link destination is set.
                        if (nodeType.GetObjectToReadValuesFromDatabase().GetName() == StringTable.GetString2(-1202369131) && nodeAction == StringTable.GetString2(-1202368578))
                        {
                            long linkNodeId = objectId!.Value;
                            TreeNode? linkNode = nodeContext!.Resolve(linkNodeId, false);
                            if (linkNode is null)
                            {
                                throw new ArgumentException($"{StringTable.GetString2(-1202368611)}{linkNodeId}{StringTable.GetString2(-1202379972)}");
                            }
                            nodeContext.LinkNode(linkNode.Identifier, null);
                        }
                        // Runs the node's commands for either of two actions. The commands are
                        // queued with a completion callback that completes the
                        // TaskCompletionSource. RunContinuationsAsynchronously keeps SetResult
                        // from running awaiting code inline on the caller's thread.
                        if (nodeAction == StringTable.GetString2(-1202368435) || nodeAction == StringTable.GetString2(-1202368420))
                        {
                            var commandState = new CommandCompletionState();
                            long commandNodeId = objectId!.Value;
                            TreeNode? commandNode = nodeContext!.Resolve(commandNodeId, false);
                            if (commandNode is null)
                            {
                                throw new ArgumentException($"{StringTable.GetString2(-1202368611)}{commandNodeId}{StringTable.GetString2(-1202379972)}");
                            }
                            commandState.completion = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
                            nodeContext.ExecuteNodeCommands(commandNode.Identifier, Array.Empty<CodabixNodeArgument>(), Array.Empty<CodabixNodeArgument>(), commandState.completion.SetResult);
                            // The call context is ended while the node context runs the commands
                            // and begun again in finally. Begin and end calls therefore stay
                            // paired even if ExecuteAsync throws, and the final endCallback in the
                            // outer finally still matches.
                            endCallback!();
                            try
                            {
                                await nodeContext.ExecuteAsync(commandState.RunCommands);
                            }
                            finally
                            {
                                beginCallback!();
                            }
                            // After commands run, one of the two actions becomes the filter value
                            // and the other becomes null. The read below then lists the node with
                            // or without that filter.
                            string? p = nodeAction == StringTable.GetString2(-1202368420) ? StringTable.GetString2(-1202369103) : null;
                            nodeAction = p;
                        }
                        if (nodeAction == StringTable.GetString2(-1202368393) || nodeAction == StringTable.GetString2(-1202368504))
                        {
                            long loadNodeId = objectId!.Value;
                            TreeNode? loadNode = nodeContext!.Resolve(loadNodeId, false);
                            if (loadNode is null)
                            {
                                throw new ArgumentException($"{StringTable.GetString2(-1202368611)}{loadNodeId}{StringTable.GetString2(-1202379972)}");
                            }
                            // LoadConfigurationAsync receives both callbacks so that it can
                            // release and restore the call context around its own awaits, as the
                            // command path above does.
                            await LoadConfigurationAsync(nodeContext, beginCallback!, endCallback!, loadNode);
                        }
                        // Handles actions made of a fixed prefix followed by a Guid. A null action
                        // evaluates to false through the ?? operator. This path writes a
                        // context-menu result instead of the record and column arrays, because the
                        // else branch is skipped.
                        if (nodeAction?.StartsWith(StringTable.GetString2(-1202368480), StringComparison.Ordinal) ?? false)
                        {
                            var syncContext = new ConfigurationSyncContext();
                            long actionNodeId = objectId!.Value;
                            syncContext.targetNode = nodeContext!.Resolve(actionNodeId, false);
                            if (syncContext.targetNode is null)
                            {
                                throw new ArgumentException($"{StringTable.GetString2(-1202368611)}{actionNodeId}{StringTable.GetString2(-1202379972)}");
                            }
                            // The text after the prefix must be a Guid in the same exact format as
                            // wizard ids. For example, the prefix followed by a 32-digit Guid
                            // yields that Guid, and anything else throws FormatException.
                            syncContext.actionGuid = Guid.ParseExact(nodeAction![StringTable.GetString2(-1202368480).Length..], StringTable.GetString2(-1202369550));
                            // Takes the first context-menu action of the node that matches the
                            // parsed Guid. If none matches, the request fails with an
                            // ArgumentException.
                            syncContext.matchedAction = NodeQueryHelpers.GetContextMenuActions(nodeManager, syncContext.targetNode).Where(syncContext.MatchesAction).FirstOrDefault();
                            if (syncContext.matchedAction is null)
                            {
                                throw new ArgumentException(StringTable.GetString2(-1202368449));
                            }
                            syncContext.actionTask = null;
                            CodabixTaskFactory.WrapCallContextChange(new Action(syncContext.MatchesAction));
                            syncContext.actionResult = null;
                            // A task that has already completed is awaited directly while the
                            // context is held. Otherwise the call context is released while the
                            // node context runs ExecuteAction, and begun again in finally.
                            if (syncContext.actionTask.IsCompleted)
                            {
                                syncContext.actionResult = await syncContext.actionTask;
                            }
                            else
                            {
                                endCallback!();
                                try
                                {
                                    await nodeContext.ExecuteAsync(syncContext.ExecuteAction);
                                }
                                finally
                                {
                                    beginCallback!();
                                }
                            }
                            // The action's result is written into the output object that is
                            // already attached to the response.
                            MapContextMenuResult(syncContext.actionResult, idsOutput);
                        }
                        else
                        {
                            // Ordinary read. It fills the records array from the source matching
                            // the loader, then lists the columns.
                            CodabixAttachedNodeConfiguration? codabixAttachedNodeConfiguration = null;
                            DbConfig.Customer.Node? parentConfigNode = null;
                            JArray idsArray;
                            // True unless the object-id key is present with a null value. In that
                            // case the else branch returns one freshly created template object
                            // instead of reading stored data.
                            if (hasObjectId == false || (hasObjectId && objectId.HasValue))
                            {
                                if (nodeType.GetObjectToReadValuesFromDatabase().GetName() == StringTable.GetString2(-1202369131))
                                {
                                    // Tree-node kinds are read from the node context. !hasObjectId
                                    // asks for the parent's children when no object id is given,
                                    // and hasObjectId asks for a single object.
                                    idsArray = BuildConfigurationArray(initialNodeAction, nodeAction, nodeType, nodeContext!, !hasObjectId, hasObjectId, objectId, parentIdNumber, ref parentConfigNode);
                                }
                                else if (nodeType.GetObjectToReadValuesFromDatabase().GetName() == StringTable.GetString2(-1202368560))
                                {
                                    // The second tree-style loader reads through
                                    // ReadConfigurationAsync, which also gets the callbacks so it
                                    // can release the context while it awaits.
                                    idsArray = await ReadConfigurationAsync(nodeType, nodeContext!, beginCallback!, endCallback!, objectId, parentIdNumber, nodeAction, initialNodeAction);
                                }
                                else
                                {
                                    // Every other kind is read from the main database. The
                                    // connection is disposed in finally even if the read throws.
                                    var dbConnection = Database.OpenDbConnection(DatabaseKind.Main, false, false, true);
                                    try
                                    {
                                        idsArray = await ReadConfigurationFromDbAsync(dbConnection, nodeType, objectId, parentIdNumber, parentColumn, nodeAction, initialNodeAction);
                                    }
                                    finally
                                    {
                                        dbConnection?.Dispose();
                                    }
                                }
                            }
                            else
                            {
                                // Template path. One new object from the loader is serialized into
                                // a one-element array, so the client can fill it in and send it
                                // back to save.
                                idsArray = new JArray();
                                JObject jObject = new JObject();
                                idsArray.Add(jObject);
                                var loader = nodeType.GetObjectToReadValuesFromDatabase();
                                var newBasicConfigObject = (DbConfig.BasicConfigObject)loader.CreateObject();
                                // Only a Node template with a known parent gets its parent id. For
                                // one particular initial action it also gets virtual properties
                                // from the parent node's attached configuration. It then becomes
                                // parentConfigNode, which is passed on to the column listing.
                                if (newBasicConfigObject is DbConfig.Customer.Node newConfigNode && parentIdNumber.HasValue)
                                {
                                    newConfigNode.parentId = parentIdNumber.Value;
                                    if (initialNodeAction == StringTable.GetString2(-1202368348))
                                    {
                                        parentConfigNode = newConfigNode;
                                        TreeNode? codabixNode = nodeContext!.Resolve(parentIdNumber.Value, false);
                                        codabixAttachedNodeConfiguration = codabixNode?.GetAttachedConfiguration();
                                        if (codabixAttachedNodeConfiguration is not null)
                                        {
                                            BuildVirtualProperties(newConfigNode, codabixAttachedNodeConfiguration, null);
                                        }
                                    }
                                }
                                loader.AppendValueToConfig(nodeManager, (DbConfig.IAttributedConfigObject)newBasicConfigObject, jObject, nodeAction, initialNodeAction);
                            }
                            // The records are stored under the same key that the save operation
                            // later reads the posted object from.
                            idsOutput.Add(StringTable.GetString2(-1202369796), idsArray);
                            DbConnection? joinConnection = null;
                            // A database connection for listing columns is opened for non-tree
                            // loaders, or when Node reports that this action needs join objects.
                            // Otherwise null is passed.
                            if (nodeType.GetObjectToReadValuesFromDatabase().GetName() != StringTable.GetString2(-1202369131) || DbConfig.Customer.Node.NeedToReadJoinObjectsFromDatabase(nodeAction))
                            {
                                joinConnection = Database.OpenDbConnection(DatabaseKind.Main, false, false, true);
                            }
                            try
                            {
                                // parentConfigNode is non-null only on the template path for a
                                // Node with attached configuration. Elsewhere the columns are
                                // listed without it.
                                JArray idsArray2 = await nodeType.GetObjectToReadValuesFromDatabase().ListColumnsAsync(joinConnection, nodeAction, objectId, (DbConfig.BasicConfigObject?)parentConfigNode);
                                idsOutput.Add(StringTable.GetString2(-1202368334), idsArray2);
                            }
                            finally
                            {
                                joinConnection?.Dispose();
                            }
                        }
                    }
                    else if (StringTable.GetString2(-1202369213) == operation)
                    {
                        // Saving requires a valid license and a loader that is not read-only. Both
                        // checks run before the posted object is read.
                        CodabixEngine.TestLicense();
                        if (nodeType.GetObjectToReadValuesFromDatabase().GetInfo().IsReadOnly)
                        {
                            throw new InvalidOperationException(StringTable.GetString2(-1202368191) + nodeType.GetName() + StringTable.GetString2(-1202368171));
                        }
                        // The posted object is read from the same key under which the read
                        // operation returns records, so a record returned by read can be edited
                        // and posted back.
                        var guiConfigObject = (JObject)request[StringTable.GetString2(-1202369796)]!;
                        var configSearch = nodeType.GetObjectToReadValuesFromDatabase();
                        var configObject = (DbConfig.BasicConfigObject)configSearch.CreateObject();
                        CodabixAttachedNodeConfiguration? codabixAttachedNodeConfiguration = null;
                        // For Node objects with one particular initial action, virtual properties
                        // come from the attached configuration of the target parent. That parent
                        // is the current parent when a nonzero id is posted, and otherwise the
                        // posted parent id. They are added before ReadFromJson runs, which then
                        // fills the object.
                        if (configObject is DbConfig.Customer.Node && initialNodeAction == StringTable.GetString2(-1202368348))
                        {
                            var parentConfigNode = configObject as DbConfig.Customer.Node;
                            var configNodeId = (long?)guiConfigObject[StringTable.GetString2(-1202369265)];
                            ICodabixNode? configSourceNode = null;
                            if (configNodeId.HasValue && configNodeId.Value != 0L)
                            {
                                configSourceNode = nodeContext!.Resolve(configNodeId.Value, false)?.GetParent();
                            }
                            else
                            {
                                var configParentId = (long?)guiConfigObject[StringTable.GetString2(-1202369258)];
                                if (configParentId.HasValue)
                                {
                                    configSourceNode = nodeContext!.Resolve(configParentId.Value, false);
                                }
                            }
                            codabixAttachedNodeConfiguration = configSourceNode?.GetAttachedConfiguration();
                            if (codabixAttachedNodeConfiguration is not null)
                            {
                                BuildVirtualProperties(parentConfigNode!, codabixAttachedNodeConfiguration, null);
                            }
                        }
                        // Fills the new object from the posted JSON. GetFieldsToIgnoreUpdate then
                        // names the fields an update of an existing object must leave untouched.
                        configSearch.ReadFromJson((DbConfig.IAttributedConfigObject)configObject, guiConfigObject);
                        IList<string> fieldsToIgnoreUpdate = configObject.GetFieldsToIgnoreUpdate();
                        // An id of 0 is normalized to null and treated as a new object. A parentId
                        // of 0 likewise becomes null, meaning no parent.
                        if (configObject.id == 0)
                        {
                            configObject.id = null;
                        }
                        if (configObject is DbConfig.Customer.Node configNodeToliftHigher && configNodeToliftHigher.parentId == 0)
                        {
                            configNodeToliftHigher.parentId = null;
                        }
                        var id = configObject.ID;
                        // isNewObject drives every later choice between insert and update, and
                        // between create and assign.
                        var isNewObject = !id.HasValue;
                        byte[]? passwordSalt = null;
                        byte[]? passwordHash = null;
                        if (typeof(DbConfig.Customer.User).IsAssignableFrom(configSearch.GetObjectType()))
                        {
                            var userObject = (DbConfig.Customer.User)configObject;
                            if (!isNewObject && id!.Value == -1)
                            {
                                // For the root object, we do not want all values to be set. Only the name is ok.
                                if (!fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202368143)) || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202368255)) || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202380255))
                                    || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202368242)) || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202368223)) || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202368208)))
                                {
                                    throw new InvalidOperationException(StringTable.GetString2(-1202375966));
                                }
                            }
                            // A new user must have a non-empty login name.
                            if (isNewObject && string.IsNullOrEmpty(userObject.loginName))
                            {
                                throw new InvalidOperationException(StringTable.GetString2(-1202368060));
                            }
                            // One reserved login name is refused in any letter case, for new and
                            // existing users alike.
                            if (string.Equals(userObject.loginName, StringTable.GetString2(-1202379650), StringComparison.OrdinalIgnoreCase))
                            {
                                throw new InvalidOperationException($"{StringTable.GetString2(-1202379766)}{userObject.loginName}{StringTable.GetString2(-1202379731)}{StringTable.GetString2(-1202379716)}{StringTable.GetString2(-1202379556)}{StringTable.GetString2(-1202379542)}");
                            }
                            // New users require a password. Existing users get a new salt and hash
                            // only when a non-empty password is posted, so an empty field keeps
                            // the stored password.
                            var unencryptedPassword = (string?)guiConfigObject[StringTable.GetString2(-1202368020)];
                            if (isNewObject || !string.IsNullOrEmpty(unencryptedPassword))
                            {
                                if (string.IsNullOrEmpty(unencryptedPassword))
                                {
                                    throw new ArgumentException(StringTable.GetString2(-1202368128));
                                }
                                passwordSalt = ByteOrderMarks.CreatePasswordSalt();
                                passwordHash = ByteOrderMarks.CreatePasswordHash(unencryptedPassword, passwordSalt);
                            }
                        }
                        // Script objects can be saved only while the script manager is enabled. A
                        // new script without a script object gets a default body chosen by
                        // template number: 100 and 101 each have their own, and any other number
                        // uses a third.
                        if (typeof(DbConfig.Customer.Script).IsAssignableFrom(configSearch.GetObjectType()))
                        {
                            if (!CodabixEngine.IsScriptManagerEnabled())
                            {
                                throw new InvalidOperationException(StringTable.GetString2(-1202368094));
                            }
                            {
                                var scriptConfig = configObject as DbConfig.Customer.Script;
                                if (isNewObject && scriptConfig!.scriptObject is null)
                                {
                                    string scriptObjectString;
                                    if (scriptConfig.scripttemplate == 100)
                                    {
                                        scriptObjectString = StringTable.GetString2(-1202367916);
                                    }
                                    else if (scriptConfig.scripttemplate == 101)
                                    {
                                        scriptObjectString = StringTable.GetString2(-1202367531);
                                    }
                                    else
                                    {
                                        scriptObjectString = StringTable.GetString2(-1202366029);
                                    }
                                    scriptConfig.scriptObject = new JObject(new JProperty(StringTable.GetString2(-1202365894), scriptObjectString));
                                }
                            }
                        }
                        // Validation runs after all normalization and defaulting and before
                        // anything is written. A failure leaves both the node tree and the
                        // database untouched.
                        configObject.Validate();
                        // This test uses the kind's own name, not the loader name compared
                        // elsewhere.
                        if (nodeType.GetName() == StringTable.GetString2(-1202369131))
                        {
                            var nodeConfigObject = (DbConfig.Customer.Node)configObject;
                            TreeNode? nodeToMove = null;
                            if (!isNewObject)
                            {
                                // An existing node must still resolve. A missing node fails with
                                // an ArgumentException naming the id.
                                nodeToMove = nodeContext!.Resolve(nodeConfigObject.ID!.Value, false) ?? throw new ArgumentException($"{StringTable.GetString2(-1202368611)}{nodeConfigObject.ID}{StringTable.GetString2(-1202379972)}");
                            }
                            // Existing nodes posted with a drag-drop mode are restructured inside
                            // one node-context transaction. All other saves take the
                            // field-by-field path below.
                            if (!isNewObject && nodeConfigObject.dragDropMode is not null)
                            {
                                using (var transaction = nodeContext!.BeginTransaction())
                                {
                                    // A null parentId, including one posted as 0, leaves
                                    // parentNode null.
                                    TreeNode? parentNode = nodeConfigObject.parentId is not null ? nodeContext.Resolve(nodeConfigObject.parentId.Value, false) : null;
                                    bool linkNode = true;
                                    // This mode only reassigns the parent, through a structure
                                    // that sets nothing but ParentIdentifier.
                                    if (nodeConfigObject.dragDropMode == StringTable.GetString2(-1202365748))
                                    {
                                        var dragDropMetadata = new CodabixNodeStructure { ParentIdentifier = parentNode?.Identifier, };
                                        nodeContext.Assign(nodeToMove!.Identifier, dragDropMetadata, false);
                                    }
                                    else if (nodeConfigObject.dragDropMode == StringTable.GetString2(-1202365735))
                                    {
                                        // This mode calls MoveNodeAfter with false, as opposed to
                                        // the copy action in the read branch, and continues with
                                        // the returned node.
                                        nodeToMove = MoveNodeAfter(nodeContext, nodeToMove!, parentNode, false);
                                    }
                                    else if (nodeConfigObject.dragDropMode == StringTable.GetString2(-1202365726))
                                    {
                                        // If a next-node id is given, or the folder status of
                                        // target and source differs, a new node is prepared under
                                        // the target with the source's name, display name, format
                                        // and kind, and is linked to the old node. Otherwise the
                                        // target parent is linked to the node directly, and the
                                        // reordering below is skipped.
                                        if (nodeConfigObject.nextNodeId.HasValue || parentNode!.GetNodeType().IsFolderNode() != nodeToMove!.GetNodeType().IsFolderNode())
                                        {
                                            var dragDropMetadata = new CodabixNodeStructure
                                            {
                                                Name = nodeToMove!.GetName(),
                                                DisplayName = nodeToMove.GetDisplayName(),
                                                Format = nodeToMove.GetFormat(),
                                                Type = nodeToMove.GetNodeType().IsFolderNode() ? CodabixNodeType.Folder : CodabixNodeType.Variable,
                                                ParentIdentifier = parentNode?.Identifier,
                                            };
                                            // Only variables carry a value type, so the declared
                                            // type is copied just for them.
                                            if (dragDropMetadata.Type == CodabixNodeType.Variable)
                                            {
                                                dragDropMetadata.ValueType = nodeToMove.GetDeclaredValueType();
                                            }
                                            nodeManager.PrepareNode(dragDropMetadata, CodabixPrepareNodeOptions.SkipCheckTypeExistence | CodabixPrepareNodeOptions.SkipCheckTypeAttributes, null);
                                            TreeNode oldNode = nodeToMove;
                                            nodeToMove = (TreeNode)nodeContext.Resolve(dragDropMetadata, false);
                                            nodeContext.LinkNode(nodeToMove.Identifier, oldNode.Identifier);
                                        }
                                        else
                                        {
                                            linkNode = false;
                                            nodeContext.LinkNode(parentNode.Identifier, nodeToMove.Identifier);
                                        }
                                    }
                                    // Reordering happens only when linkNode is true, the node is
                                    // attached and a next-node id is given. A next-node id of -1
                                    // passes null to MoveNodes instead of a resolved node.
                                    if (linkNode && !nodeToMove!.IsDetached())
                                    {
                                        if (nodeConfigObject.nextNodeId.HasValue)
                                        {
                                            ICodabixNode? nextNode = nodeConfigObject.nextNodeId != -1 ? nodeContext.Resolve(nodeConfigObject.nextNodeId.Value, false) : null;
                                            nodeContext.MoveNodes(new ICodabixNode[] { nodeToMove }, nextNode);
                                        }
                                    }
                                    // Commit comes after all moves. An exception before this point
                                    // leaves the transaction uncommitted when the using block
                                    // disposes it.
                                    transaction.Commit();
                                }
                            }
                            else
                            {
                                // Each property is copied for new nodes, and for existing nodes
                                // only when its field is not on the ignore list.
                                var codabixNodeStructure = new CodabixNodeStructure();
                                TreeNode? parentNode3 = nodeConfigObject.parentId is not null ? nodeContext!.Resolve(nodeConfigObject.parentId.Value, false) : null;
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365713)))
                                {
                                    codabixNodeStructure.ParentIdentifier = parentNode3?.Identifier;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202369838)))
                                {
                                    codabixNodeStructure.Name = nodeConfigObject.name;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365700)))
                                {
                                    codabixNodeStructure.DisplayName = string.IsNullOrEmpty(nodeConfigObject.displayName) ? null : nodeConfigObject.displayName;
                                }
                                // For existing nodes the description is written only when the
                                // posted one is non-empty or the node already has one. A blank
                                // posted description on a node without one is not written.
                                if (isNewObject || (!fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365810)) && (!string.IsNullOrEmpty(nodeConfigObject.description) || nodeToMove!.GetDescription() is not null)))
                                {
                                    codabixNodeStructure.Description = nodeConfigObject.description;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365792)))
                                {
                                    codabixNodeStructure.Location = nodeConfigObject.location;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202358628)))
                                {
                                    // The path is rewritten only when its formatted current value
                                    // differs from the posted text. Unchanged paths are not
                                    // converted again.
                                    if (isNewObject || FormatNodeValue(null, nodeToMove!.GetPath() is null ? null : new CodabixNodeValue(nodeToMove.GetPath())) != nodeConfigObject.path)
                                    {
                                        codabixNodeStructure.Path = ConvertValue(ICodabixNode.GetEffectivePathType(nodeToMove?.GetPathType()), null, nodeConfigObject.path);
                                    }
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365775)))
                                {
                                    // A null value type means a folder. Otherwise the node kind
                                    // and value type are derived together from the posted value
                                    // type.
                                    if (nodeConfigObject.valueType is null)
                                    {
                                        codabixNodeStructure.Type = CodabixNodeType.Folder;
                                    }
                                    else
                                    {
                                        DbConfig.Customer.Node.GetNodeTypeFromConfigNodeType(nodeContext!, nodeConfigObject.valueType, out var codabixNodeType, out var codabixValueType);
                                        codabixNodeStructure.Type = codabixNodeType;
                                        codabixNodeStructure.ValueType = codabixValueType;
                                    }
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365631)))
                                {
                                    codabixNodeStructure.MinValue = nodeConfigObject.minValue;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365618)))
                                {
                                    codabixNodeStructure.MaxValue = nodeConfigObject.maxValue;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365601)))
                                {
                                    codabixNodeStructure.Hysteresis = nodeConfigObject.hysteresis;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365586)))
                                {
                                    codabixNodeStructure.ScalingFactor = nodeConfigObject.scalingFactor;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365694)))
                                {
                                    codabixNodeStructure.ScalingOffset = nodeConfigObject.scalingOffset;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365674)))
                                {
                                    codabixNodeStructure.Unit = nodeConfigObject.unit;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365661)))
                                {
                                    codabixNodeStructure.Format = nodeConfigObject.format;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365650)))
                                {
                                    codabixNodeStructure.MaxValueAge = nodeConfigObject.maxValueAge;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365504)))
                                {
                                    // A negative history interval is stored as null. For example,
                                    // -1 becomes null and 60 stays 60.
                                    codabixNodeStructure.HistoryInterval = nodeConfigObject.historyInterval < 0 ? default(int?) : nodeConfigObject.historyInterval;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365482)))
                                {
                                    codabixNodeStructure.HistoryOptions = (CodabixNodeHistoryOptions)nodeConfigObject.historyOptions;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365459)))
                                {
                                    codabixNodeStructure.HistoryResolution = nodeConfigObject.historyResolution;
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365563)))
                                {
                                    // The value is rounded before the checked cast, using
                                    // Math.Round's default rounding to even: 2.5 gives 2 and 3.5
                                    // gives 4. Values outside the long range throw
                                    // OverflowException.
                                    codabixNodeStructure.MaxHistoryValues = nodeConfigObject.maxHistoryValues is null ? default(long?) : checked((long)Math.Round(nodeConfigObject.maxHistoryValues.Value));
                                }
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365542)))
                                {
                                    codabixNodeStructure.MaxHistoryAge = nodeConfigObject.maxHistoryAge is null ? default(long?) : checked((long)Math.Round(nodeConfigObject.maxHistoryAge.Value));
                                }
                                if (isNewObject)
                                {
                                    // A new node is created by resolving the structure. If the
                                    // result is detached, the node is looked up by name under the
                                    // parent or the root, and an InvalidOperationException is
                                    // thrown when it is not found.
                                    nodeToMove = (TreeNode)nodeContext!.Resolve(codabixNodeStructure, false);
                                    if (nodeToMove.IsDetached())
                                    {
                                        nodeToMove = (parentNode3 ?? nodeContext.GetRootNode()).FindChild(nodeToMove.GetName(), false) ?? throw new InvalidOperationException(StringTable.GetString2(-1202365522));
                                    }
                                }
                                else
                                {
                                    nodeContext!.Assign(nodeToMove!.Identifier, codabixNodeStructure, false);
                                }
                                // The node's local id is written back to the config object, always
                                // when a parent exists. For a root-level node it is written only
                                // when the node is new.
                                long nodeId = nodeToMove.GetLocalId()!.Value;
                                if (parentNode3 is null)
                                {
                                    if (isNewObject)
                                    {
                                        nodeConfigObject.id = nodeId;
                                    }
                                }
                                else
                                {
                                    nodeConfigObject.id = nodeId;
                                }
                                // Sets or clears the virtual link. A null destination id passes a
                                // null peer to LinkNode.
                                if (isNewObject || !fieldsToIgnoreUpdate.Contains(StringTable.GetString2(-1202365322)))
                                {
                                    TreeNode? virtualConnectionPeerNode = nodeConfigObject.virtualLinkDestinationNodeID is not null ?
                                        nodeContext.Resolve(nodeConfigObject.virtualLinkDestinationNodeID.Value, false) : null;
                                    nodeContext.LinkNode(nodeToMove.Identifier, virtualConnectionPeerNode?.Identifier);
                                }
                                // Link fields go to the main database in their own transaction.
                                // Any failure rolls it back and rethrows, but node-tree changes
                                // already made above remain.
                                var dbConnection = Database.OpenDbConnection(DatabaseKind.Main, false, false, true);
                                try
                                {
                                    var transaction = dbConnection.BeginTransactionExt();
                                    try
                                    {
                                        var dbCommand = dbConnection.CreateCommand();
                                        try
                                        {
                                            dbCommand.Transaction = transaction;
                                            configSearch.WriteLinkFields(dbCommand, configObject);
                                        }
                                        finally
                                        {
                                            dbCommand?.Dispose();
                                        }
                                        transaction.Commit();
                                    }
                                    catch
                                    {
                                        transaction.RollbackIgnoreException();
                                        throw;
                                    }
                                    finally
                                    {
                                        transaction?.Dispose();
                                    }
                                }
                                finally
                                {
                                    dbConnection?.Dispose();
                                }
                                if (codabixAttachedNodeConfiguration is not null)
                                {
                                    // Values of the attached configuration are written only when
                                    // one was found for this kind and initial action.
                                    WriteNodeValues(nodeContext, nodeConfigObject, codabixAttachedNodeConfiguration, nodeToMove);
                                }
                                // A posted value is written to variable nodes only under one
                                // particular initial action.
                                if (nodeToMove.GetEffectiveNodeType() == CodabixNodeType.Variable && initialNodeAction == StringTable.GetString2(-1202365413))
                                {
                                    object? valValue = nodeConfigObject.valueNew;
                                    bool writeValue = true;
                                    // An object value with one particular property is rejected.
                                    // Any other non-empty object is parsed as a blob, as a
                                    // password blob when the node's type is one. An empty object
                                    // skips the write.
                                    if (valValue is JObject jo)
                                    {
                                        if (jo.Property(StringTable.GetString2(-1202365397)) is not null)
                                        {
                                            throw new Exception(StringTable.GetString2(-1202365245));
                                        }
                                        if (jo.Properties().Any())
                                        {
                                            valValue = global::Codabix.Handlers.RestJsonInterface.RestJsonInterface.ParseBlob(jo, nodeToMove.GetValueType() == CodabixTypes.PasswordBlob);
                                        }
                                        else
                                        {
                                            writeValue = false;
                                        }
                                    }
                                    if (writeValue)
                                    {
                                        // The value is converted to the node's type and format
                                        // before the write. A write result with a bad status
                                        // throws with the status text, while an absent result is
                                        // accepted.
                                        valValue = ConvertValue(nodeToMove.GetValueType(), nodeToMove.GetFormat(), valValue);
                                        var ourValue = new CodabixNodeValue(valValue);
                                        var valRes = (await nodeContext.WriteNodeValuesAsync(new CodabixWriteNodeValueTuple[]
                                        {
                                            new CodabixWriteNodeValueTuple(nodeToMove, ourValue, null, default, default),
                                        }))[0];
                                        if (valRes.HasValue ? valRes.GetValueOrDefault().IsBad() : false)
                                        {
                                            throw new Exception(StringTable.GetString2(-1202365204) + valRes.Value.StatusText);
                                        }
                                    }
                                }
                                {
                                    // Re-reads the saved node for the response. Four action values
                                    // map to the filter value, and any other becomes null.
                                    // parentChild stays false, so the read targets the saved node
                                    // by its ID.
                                    string? resultFilter = nodeAction;
                                    bool parentChild = false;
                                    if (resultFilter == StringTable.GetString2(-1202368348) || resultFilter == StringTable.GetString2(-1202365302) || resultFilter == StringTable.GetString2(-1202369103) || resultFilter == StringTable.GetString2(-1202365285))
                                    {
                                        resultFilter = StringTable.GetString2(-1202369103);
                                    }
                                    else
                                    {
                                        resultFilter = null;
                                    }
                                    DbConfig.Customer.Node? parentConfigNode = null;
                                    JArray idsArray3 = BuildConfigurationArray(initialNodeAction, resultFilter, nodeType, nodeContext, parentChild | isNewObject, !parentChild, !parentChild ? nodeConfigObject.ID : default(long?), default(long?), ref parentConfigNode);
                                    // An empty result gives null, one record gives that record,
                                    // and several records give the whole array.
                                    response.Add(StringTable.GetString2(-1202369738), idsArray3.Count != 0 ? idsArray3.Count > 1 ? idsArray3 : idsArray3[0] : null);
                                }
                            }
                        }
                        else
                        {
                            // Non-tree kinds are saved with one INSERT or UPDATE plus link fields,
                            // all inside a single transaction on one connection.
                            var dbConnection = Database.OpenDbConnection(DatabaseKind.Main, false, false, true);
                            try
                            {
                                var transaction = dbConnection.BeginTransactionExt();
                                try
                                {
                                    var dbCommand = dbConnection.CreateCommand();
                                    try
                                    {
                                        dbCommand.Transaction = transaction;
                                        // Extra named parameters are appended as columns, each
                                        // bound under its own key rather than a number.
                                        List<KeyValuePair<string, object?>> customerParameters = BuildScriptParameters(isNewObject, dbCommand, configObject, nodeAction);
                                        string commandText;
                                        if (isNewObject)
                                        {
                                            int parameterCount = 0;
                                            // The column and value lists are extended in a fixed
                                            // order: a deleted-records column, the user hash and
                                            // salt placeholders, the extra parameters, two
                                            // timestamps set to now, and two numbered
                                            // placeholders. The numbers only line up if
                                            // AddParameters uses as many numbers as GetInsertLists
                                            // did. For example, with 5 used, hash and salt are 5
                                            // and 6, and the two final values of 1 are 7 and 8.
                                            var sqlTableNaming = configSearch.GetInsertLists(ref parameterCount);
                                            var insertfieldnames = sqlTableNaming.GetColumns();
                                            var insertValuenames = sqlTableNaming.GetValues();
                                            if (configSearch.KeepsDeletedRecords())
                                            {
                                                insertfieldnames += StringTable.GetString2(-1202365270);
                                                insertValuenames += StringTable.GetString2(-1202365254);
                                            }
                                            if (typeof(DbConfig.Customer.User).IsAssignableFrom(configSearch.GetObjectType()))
                                            {
                                                insertfieldnames += StringTable.GetString2(-1202365116);
                                                insertValuenames += StringTable.GetString2(-1202365069) + (parameterCount++).ToInvariantString() + StringTable.GetString2(-1202365069) + (parameterCount++).ToInvariantString();
                                            }
                                            foreach (var customerParameter in customerParameters)
                                            {
                                                insertfieldnames += StringTable.GetString2(-1202377053) + Database.QuoteIdentifier(customerParameter.Key, Database.IdentifierQuoteChar.Default);
                                                insertValuenames += StringTable.GetString2(-1202365069) + customerParameter.Key;
                                            }
                                            insertfieldnames += StringTable.GetString2(-1202365060);
                                            insertValuenames += StringTable.GetString2(-1202377053) + dbCommand.GetNowExpression() + StringTable.GetString2(-1202377053) + dbCommand.GetNowExpression();
                                            insertfieldnames += StringTable.GetString2(-1202365143);
                                            insertValuenames += StringTable.GetString2(-1202365069) + (parameterCount++).ToInvariantString() + StringTable.GetString2(-1202365069) + (parameterCount++).ToInvariantString();
                                            commandText = StringTable.GetString2(-1202359488) + Database.QuoteIdentifier(configSearch.GetTableName(), Database.IdentifierQuoteChar.Default) + StringTable.GetString2(-1202380355) + insertfieldnames + StringTable.GetString2(-1202377176) + insertValuenames + StringTable.GetString2(-1202378697);
                                        }
                                        else
                                        {
                                            int parameterCount = 0;
                                            // The UPDATE is built from GetUpdateList. A separator
                                            // is added before each extra assignment only when the
                                            // list is not empty, so an empty update list does not
                                            // start with a separator.
                                            commandText = StringTable.GetString2(-1202364970) + Database.QuoteIdentifier(configSearch.GetTableName(), Database.IdentifierQuoteChar.Default) + StringTable.GetString2(-1202364956);
                                            var listInserttext = configSearch.GetUpdateList((DbConfig.IAttributedConfigObject)configObject, ref parameterCount);
                                            if (typeof(DbConfig.Customer.User).IsAssignableFrom(configSearch.GetObjectType()))
                                            {
                                                // Password columns are updated only when a new hash
                                                // was computed. Parameters are bound below under the
                                                // same condition, which keeps the numbering aligned.
                                                if (passwordHash is not null)
                                                {
                                                    listInserttext += listInserttext.Length == 0 ? string.Empty : StringTable.GetString2(-1202386014);
                                                    listInserttext += StringTable.GetString2(-1202364944) + (parameterCount++).ToInvariantString();
                                                    listInserttext += listInserttext.Length == 0 ? string.Empty : StringTable.GetString2(-1202386014);
                                                    listInserttext += StringTable.GetString2(-1202365044) + (parameterCount++).ToInvariantString();
                                                }
                                            }
                                            foreach (var customerParameter in customerParameters)
                                            {
                                                listInserttext += listInserttext.Length == 0 ? string.Empty : StringTable.GetString2(-1202386014);
                                                listInserttext += StringTable.GetString2(-1202386104) + Database.QuoteIdentifier(customerParameter.Key, Database.IdentifierQuoteChar.Default) + StringTable.GetString2(-1202365012) + customerParameter.Key;
                                            }
                                            listInserttext += listInserttext.Length == 0 ? string.Empty : StringTable.GetString2(-1202386014);
                                            listInserttext += StringTable.GetString2(-1202365000) + dbCommand.GetNowExpression();
                                            listInserttext += listInserttext.Length == 0 ? string.Empty : StringTable.GetString2(-1202386014);
                                            listInserttext += StringTable.GetString2(-1202364841) + (parameterCount++).ToInvariantString();
                                            commandText += listInserttext;
                                            // After the assignments the id condition is added,
                                            // then a deleted-records condition and a change
                                            // condition when the loader defines them.
                                            commandText += StringTable.GetString2(-1202364810);
                                            if (nodeType.GetObjectToReadValuesFromDatabase().KeepsDeletedRecords())
                                            {
                                                commandText += StringTable.GetString2(-1202364912);
                                            }
                                            if (nodeType.GetObjectToReadValuesFromDatabase().GetChangeCondition() is not null)
                                            {
                                                commandText += StringTable.GetString2(-1202378867) + nodeType.GetObjectToReadValuesFromDatabase().GetChangeCondition() + StringTable.GetString2(-1202362673);
                                            }
                                            commandText += StringTable.GetString2(-1202387251);
                                        }
                                        dbCommand.CommandText = commandText;
                                        int count = 0;
                                        // Binds the object's own values, then hash and salt, the
                                        // extra parameters, and a value of 1. Inserts bind a
                                        // second 1 for their extra placeholder, while updates bind
                                        // the id by name.
                                        configSearch.AddParameters((DbConfig.IAttributedConfigObject)configObject, !isNewObject, dbCommand, ref count);
                                        if (typeof(DbConfig.Customer.User).IsAssignableFrom(configSearch.GetObjectType()))
                                        {
                                            if (isNewObject || passwordHash is not null)
                                            {
                                                dbCommand.AddParameterExt(StringTable.GetString2(-1202375604) + (count++).ToInvariantString(), passwordHash);
                                                dbCommand.AddParameterExt(StringTable.GetString2(-1202375604) + (count++).ToInvariantString(), passwordSalt);
                                            }
                                        }
                                        foreach (var customerParameter in customerParameters)
                                        {
                                            dbCommand.AddParameterExt(StringTable.GetString2(-1202375604) + customerParameter.Key, customerParameter.Value);
                                        }
                                        dbCommand.AddParameterExt(StringTable.GetString2(-1202375604) + (count++).ToInvariantString(), 1L);
                                        if (isNewObject)
                                        {
                                            dbCommand.AddParameterExt(StringTable.GetString2(-1202375604) + (count++).ToInvariantString(), 1L);
                                        }
                                        if (!isNewObject)
                                        {
                                            dbCommand.AddParameterExt(StringTable.GetString2(-1202364882), id);
                                        }
                                        if (isNewObject)
                                        {
                                            // For inserts, a statement returning the generated id
                                            // is appended. The scalar must be a long, and the
                                            // validated id is stored on the object for the link
                                            // fields and the re-read.
                                            dbCommand.CommandText += dbCommand.GetSqlForGettingLastInsertedID();
                                            id = Database.ValidateGeneratedID((long)dbCommand.ExecuteScalar()!);
                                            configObject.ID = id;
                                        }
                                        else if (dbCommand.ExecuteNonQuery() <= 0)
                                        {
                                            throw new ArgumentException(StringTable.GetString2(-1202364869) + configSearch.GetName() + $"{StringTable.GetString2(-1202364706)}{id}{StringTable.GetString2(-1202379972)}");
                                        }
                                        // Parameters are cleared so the same command can write
                                        // link fields in the same transaction before the commit.
                                        dbCommand.Parameters.Clear();
                                        configSearch.WriteLinkFields(dbCommand, configObject);
                                    }
                                    finally
                                    {
                                        dbCommand?.Dispose();
                                    }
                                    transaction.Commit();
                                }
                                catch
                                {
                                    transaction.RollbackIgnoreException();
                                    throw;
                                }
                                finally
                                {
                                    transaction?.Dispose();
                                }
                                {
                                    // The saved row is re-read after the commit on the same
                                    // connection, with three action values mapped to the filter
                                    // value. The response holds the first record, or null if none
                                    // was found.
                                    string? resultFilter2 = nodeAction;
                                    if (resultFilter2 == StringTable.GetString2(-1202368348) || resultFilter2 == StringTable.GetString2(-1202369103) || resultFilter2 == StringTable.GetString2(-1202365285))
                                    {
                                        resultFilter2 = StringTable.GetString2(-1202369103);
                                    }
                                    else
                                    {
                                        resultFilter2 = null;
                                    }
                                    JArray idsArray3 = await ReadConfigurationFromDbAsync(dbConnection, nodeType, id!.Value, null, null, resultFilter2, initialNodeAction);
                                    response.Add(StringTable.GetString2(-1202369738), idsArray3.Count > 0 ? idsArray3[0] : null);
                                }
                            }
                            finally
                            {
                                dbConnection?.Dispose();
                            }
                        }
                    }
                    else if (StringTable.GetString2(-1202369194) == operation)
                    {
                        // Deleting requires the same license and read-only checks as saving.
                        CodabixEngine.TestLicense();
                        if (nodeType.GetObjectToReadValuesFromDatabase().GetInfo().IsReadOnly)
                        {
                            throw new InvalidOperationException(StringTable.GetString2(-1202368191) + nodeType.GetName() + StringTable.GetString2(-1202368171));
                        }
                        var guiConfigObject = (JObject)request[StringTable.GetString2(-1202369796)]!;
                        if (nodeType.GetObjectToReadValuesFromDatabase().GetName() == StringTable.GetString2(-1202369131))
                        {
                            // The node id is required. The node and all its descendants are
                            // collected before anything is deleted.
                            long nodeIdToDelete = (long)guiConfigObject[StringTable.GetString2(-1202369265)]!;
                            TreeNode? nodeToDelete = nodeContext!.Resolve(nodeIdToDelete, false);
                            if (nodeToDelete is null)
                            {
                                throw new ArgumentException($"{StringTable.GetString2(-1202368611)}{nodeIdToDelete}{StringTable.GetString2(-1202379972)}");
                            }
                            List<long> descendantNodes = new List<long>();
                            foreach (var descendantNode in nodeToDelete.GetSelfAndDescendants())
                            {
                                descendantNodes.Add(descendantNode.GetLocalId()!.Value);
                            }
                            JArray idsOutput = new JArray();
                            DbConfig.Customer.Node? nodeConfig = null;
                            foreach (var nodeId in descendantNodes)
                            {
                                // Each record is read one id at a time, and only the first entry
                                // is kept. The response therefore lists the deleted node and every
                                // descendant.
                                JArray configFound = BuildConfigurationArray(initialNodeAction, null, nodeType, nodeContext, false, true, nodeId, default(long?), ref nodeConfig);
                                idsOutput.Add(configFound[0]);
                            }
                            // the records of the deleted nodes are read before they are gone
                            nodeContext.DeleteNode(nodeToDelete.Identifier);
                            // The records read before deletion are returned as the result.
                            response.Add(StringTable.GetString2(-1202369738), idsOutput);
                        }
                        else
                        {
                            // Non-tree kinds are deleted by id in a single transaction.
                            long nodeId = (long)guiConfigObject[StringTable.GetString2(-1202369265)]!;
                            var dbConnection = Database.OpenDbConnection(DatabaseKind.Main, false, false, true);
                            try
                            {
                                var transaction = dbConnection.BeginTransactionExt();
                                try
                                {
                                    var dbCommand = dbConnection.CreateCommand();
                                    try
                                    {
                                        dbCommand.Transaction = transaction;
                                        string commandText;
                                        // Kinds that keep deleted records are marked deleted by an
                                        // UPDATE instead of being removed with a DELETE. For one
                                        // kind, id -1 is refused and an extra field note is added,
                                        // and a last-change clause is added when the loader
                                        // records changes.
                                        if (nodeType.GetObjectToReadValuesFromDatabase().KeepsDeletedRecords())
                                        {
                                            string deletedFieldNote = string.Empty;
                                            if (nodeType.GetName() == StringTable.GetString2(-1202369017))
                                            {
                                                if (nodeId == -1)
                                                {
                                                    throw new InvalidOperationException(StringTable.GetString2(-1202375858));
                                                }
                                                deletedFieldNote = StringTable.GetString2(-1202364690);
                                            }
                                            string whereDeletedClause = string.Empty;
                                            if (nodeType.GetObjectToReadValuesFromDatabase().RecordsLastChange())
                                            {
                                                whereDeletedClause = StringTable.GetString2(-1202364757);
                                            }
                                            commandText = $"{StringTable.GetString2(-1202364970)}{Database.QuoteIdentifier(nodeType.GetObjectToReadValuesFromDatabase().GetTableName(), Database.IdentifierQuoteChar.Default)}{StringTable.GetString2(-1202364593)}{whereDeletedClause}{StringTable.GetString2(-1202386104)}{deletedFieldNote}{StringTable.GetString2(-1202364569)}";
                                        }
                                        else
                                        {
                                            commandText = StringTable.GetString2(-1202359653) + Database.QuoteIdentifier(nodeType.GetObjectToReadValuesFromDatabase().GetTableName(), Database.IdentifierQuoteChar.Default) + StringTable.GetString2(-1202364569);
                                        }
                                        if (nodeType.GetObjectToReadValuesFromDatabase().GetChangeCondition() is not null)
                                        {
                                            commandText += StringTable.GetString2(-1202378867) + nodeType.GetObjectToReadValuesFromDatabase().GetChangeCondition() + StringTable.GetString2(-1202362673);
                                        }
                                        commandText += StringTable.GetString2(-1202387251);
                                        dbCommand.CommandText = commandText;
                                        dbCommand.AddParameterExt(StringTable.GetString2(-1202376818), nodeId);
                                        // The affected-row count is ignored, so deleting an id
                                        // that does not exist still answers true.
                                        dbCommand.ExecuteNonQuery();
                                        dbCommand.Parameters.Clear();
                                        // The result is added before the commit. If the commit
                                        // throws, the exception propagates and this response is
                                        // never returned.
                                        response.Add(StringTable.GetString2(-1202369738), true);
                                    }
                                    finally
                                    {
                                        dbCommand?.Dispose();
                                    }
                                    transaction.Commit();
                                }
                                catch
                                {
                                    transaction.RollbackIgnoreException();
                                    throw;
                                }
                                finally
                                {
                                    transaction?.Dispose();
                                }
                            }
                            finally
                            {
                                dbConnection?.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    // Runs for all three operations and for every exception. The call context is
                    // ended before the lock is released, and only when a lock was actually taken.
                    if (nodeContext is not null)
                    {
                        endCallback!();
                        ((IDisposable)nodeContext).Dispose();
                    }
                }
            }
            else
            {
                // Reached for any operation name that matched none of the branches above.
                throw new ArgumentException(StringTable.GetString2(-1202364546));
            }
            // Holds null only after a backup restore. Every other path either returns the filled
            // object or has already thrown.
            return response;
        }
    }
}
