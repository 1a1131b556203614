/*
 * Turns the XML settings document passed to Read into TableSync objects, one for each enabled
 * connection entry. Read stores the document, and LoadEntries walks it afterwards. For each
 * connection, LoadCommand and LoadQuery first fill per-connection dictionaries. LoadEvent then
 * builds events whose children either reference those dictionaries by id or are defined inline.
 * Lookups of node paths go through the ICodabixNodeLock passed in and never create nodes. Missing
 * mandatory attributes and unknown values mostly throw ArgumentException, while a node that can't
 * be found only traces a warning.
 */
using Codabix.Configuration;
using Codabix.Security;
using System;
#pragma warning disable IDE0130
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lorvirix;

namespace Codabix.DatabasePlugin.Db.Settings
{
    public class DbPluginSettings
        : CodabixSettings
    {
        /// <summary>
        /// Stays null until Read runs, so Read must be called before LoadEntries, or LoadEntries
        /// dereferences null.
        /// </summary>
        private XDocument settingsDocument = null!;

        internal XDocument GetSettingsDocument()
        {
            return settingsDocument;
        }

        private void SetSettingsDocument(XDocument document)
        {
            settingsDocument = document;
        }

        /// <summary>
        /// The data must be a CodabixSettingsXDocumentData. With any other type the cast yields
        /// null and reading Raw throws.
        /// </summary>
        public override void Read(CodabixSettingsData data)
        {
            var xdocData = data as CodabixSettingsXDocumentData;
            SetSettingsDocument(xdocData!.Raw);
        }

        /// <summary>
        /// Returns an empty list when neither root wrapper or the connections wrapper is present.
        /// An exception from any nested loader propagates, so no partial list is ever returned.
        /// </summary>
        internal List<TableSync> LoadEntries(ICodabixNodeLock @lock)
        {
            XElement? connection = null;
            string? id = null;

            var myConnections = new List<TableSync>();
            // XDocument.Element only matches the root element. The plugin wrapper name is tried
            // first and the plain wrapper name is the fallback.
            var connectionsWrapper = GetSettingsDocument().Element(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_PLUGIN_WRAPPER)
                ?? GetSettingsDocument().Element(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER);

            if (connectionsWrapper?.Element(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_CONNECTIONS_WRAPPER) is XElement currentConnectionsWrapper)
            {
                foreach (var connEl in currentConnectionsWrapper.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY))
                {
                    connection = connEl;
                    id = connection.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_ID)?.Value;
                    // The state is lowercased before the comparison. An entry is skipped only when
                    // that lowercased text matches the disabled value.
                    var state = connection.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_STATE)?.Value?.ToLowerInvariant();
                    if (state != Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_DISABLED_STATES_VALUE)
                    {
                        // The TableSync is added to the result before its children load. Its id is
                        // taken from the entry even when the attribute is absent.
                        var currentConnection = new TableSync(id!);
                        myConnections.Add(currentConnection);

                        // These lookups are scoped to one connection, so an event can only
                        // reference commands and queries declared under the same connection.
                        var commands = new Dictionary<string, ColumnDefinition>();
                        var queries = new Dictionary<string, NodeBase>();
                        var events = new List<SyncSession>();

                        // Connection - Commands
                        if (connection.Element(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMANDS_WRAPPER) is XElement commandsWrapper)
                        {
                            // Commands and queries must be loaded before events, because LoadEvent
                            // resolves references against these dictionaries. Dictionary.Add
                            // throws ArgumentException on a duplicate id within a connection.
                            foreach (var command in commandsWrapper.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY))
                            {
                                var processedCommand = LoadCommand(command, id!);
                                commands.Add(processedCommand.GetId(), processedCommand);
                            }
                        }

                        // Connection - Queries
                        if (connection.Element(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERIES_WRAPPER) is XElement queriesWrapper)
                        {
                            foreach (var query in queriesWrapper.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY))
                            {
                                var processedQuery = LoadQuery(@lock, query);
                                queries.Add(processedQuery.GetId(), processedQuery);
                            }
                        }

                        // Connection - Events
                        if (connection.Element(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENTS_WRAPPER) is XElement eventsWrapper)
                        {
                            foreach (var eventEl in eventsWrapper.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY))
                            {
                                // Each event receives the connection plus both dictionaries so it
                                // can resolve its id references.
                                var processedEvent = LoadEvent(@lock, eventEl, currentConnection, commands, queries);
                                events.Add(processedEvent);
                            }
                        }

                        // Only queries and events are attached here. In this method the commands
                        // dictionary serves just to resolve event references.
                        currentConnection.AttachQueries(queries.Values.ToList());
                        currentConnection.AttachEvents(events);
                    }
                }
            }

            return myConnections;
        }

        /// <summary>
        /// Builds one command from attributes. Each optional numeric or boolean attribute becomes
        /// null when absent, so timeout="30" yields 30 while no attribute yields null. Malformed
        /// numbers throw FormatException from int.Parse, and bool.Parse accepts only true or false
        /// in any letter case.
        /// </summary>
        private ColumnDefinition LoadCommand(XElement commandElement, string connectionId)
        {
            var commandId = commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_ID)?.Value;
            var commandTimeoutText = commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_TIMEOUT)?.Value;
            var lengthText = commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_LENGTH)?.Value;
            var precisionText = commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_PRECISION)?.Value;
            var scaleText = commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_SCALE)?.Value;
            var nullableText = commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_NULLABLE)?.Value;
            string? password = null;
            var storedPassword = commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_PASSWORD)?.Value;
            if (storedPassword is not null)
            {
                try
                {
                    // The stored value is decrypted before use. If decryption throws an exception
                    // that the CanCatch filter accepts, a warning naming the connection is traced
                    // and the stored text is used unchanged as the password.
                    password = CodabixPasswordSecurity.Instance.DecryptPassword(storedPassword, true);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    Plugin.Instance.WriteTrace(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_PASSWORD_DECRYPT_ERR + connectionId + Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_PASSWORD_DECRYPT_ERR_DETAIL + ex.Message, CodabixRuntimeLogCategory.Warning);
                    password = storedPassword;
                }
            }

            // The source and target attributes are required. Their null-forgiving reads throw
            // NullReferenceException when either is missing, while every other attribute may be
            // absent.
            return new ColumnDefinition(
                commandId,
                connectionId,
                DataKind.Parse(commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_TYPE)?.Value),
                commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_SQLQUERY)?.Value,
                commandTimeoutText is not null ? int.Parse(commandTimeoutText, System.Globalization.CultureInfo.InvariantCulture) : null,
                commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_QUERY)?.Value,
                password,
                nullableText is not null ? bool.Parse(nullableText) : null,
                lengthText is not null ? int.Parse(lengthText, System.Globalization.CultureInfo.InvariantCulture) : null,
                precisionText is not null ? int.Parse(precisionText, System.Globalization.CultureInfo.InvariantCulture) : null,
                scaleText is not null ? int.Parse(scaleText, System.Globalization.CultureInfo.InvariantCulture) : null,
                commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_SOURCE)!.Value,
                commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_TARGET)!.Value,
                commandElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_FORMAT)?.Value);
        }

        /// <summary>
        /// Builds one SyncSession. Commands come first, then queries, then condition options and
        /// expression operations, which share one operations list in document order, and last the
        /// abort node writers.
        /// </summary>
        private SyncSession LoadEvent(ICodabixNodeLock @lock, XElement eventElement, TableSync connection, Dictionary<string, ColumnDefinition> existingCommands, Dictionary<string, NodeBase> existingQueries)
        {
            // A missing id attribute becomes an empty subscription path rather than null.
            var subscriptionPath = eventElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_ID)?.Value ?? string.Empty;
            var intervalText = eventElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_INTERVAL)?.Value;
            var timeoutText = eventElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_TIMEOUT)?.Value;

            // Interval and timeout stay null when absent. When present they go through int.Parse,
            // which throws on text that isn't a number.
            var session = new SyncSession(
                connection,
                subscriptionPath,
                intervalText is not null ? int.Parse(intervalText) : null,
                timeoutText is not null ? int.Parse(timeoutText) : null);

            // A command element that has an id is a reference to a command already loaded for this
            // connection, and an unknown id throws. One without an id is loaded inline.
            foreach (var commandEl in eventElement.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY))
            {
                ColumnDefinition? command;
                var commandId = commandEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_ID)?.Value;
                if (commandId is not null)
                {
                    if (!existingCommands.TryGetValue(commandId, out command))
                    {
                        throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_UNKNOWN_REFERENCE + commandId);
                    }
                }
                else
                {
                    // An inline command has no id attribute, so its id is null. Its connection id
                    // comes from the owning TableSync.
                    command = LoadCommand(commandEl, connection.GetId());
                }
                session.GetCommands().Add(command);
            }

            // Queries follow the same rule: an id means a reference into existing queries, and no
            // id means the query is loaded inline through LoadQuery.
            foreach (var queryEl in eventElement.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY))
            {
                NodeBase? query;
                var queryId = queryEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_ID)?.Value;
                if (queryId is not null)
                {
                    if (!existingQueries.TryGetValue(queryId, out query))
                    {
                        throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_UNKNOWN_REFERENCE + queryId);
                    }
                }
                else
                {
                    query = LoadQuery(@lock, queryEl);
                }
                session.GetQueries().Add(query);
            }

            // Each options wrapper sets the path shared by all of its option entries. The path is
            // null when that wrapper has no path attribute.
            string? optionsPath = null;
            foreach (var optionsWrapper in eventElement.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTIONS_WRAPPER))
            {
                optionsPath = optionsWrapper.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTIONS_WRAPPER_PATH)?.Value;
                foreach (var optionEl in optionsWrapper.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY))
                {
                    // Both the when and what attributes are mandatory for an option, and a missing
                    // one throws.
                    var whenValue = optionEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_WHEN)?.Value ?? throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_WHEN_MANDATORY_ERR);
                    var whatValue = optionEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_WHAT)?.Value ?? throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_WHAT_MANDATORY_ERR);
                    // The operator defaults to Equal when the attribute is absent. Matching is an
                    // exact string comparison. The equal value is accepted explicitly, and any
                    // other unlisted text throws with that text appended.
                    var compareOperator = CompareOperator.Equal;
                    var operatorText = optionEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR)?.Value;
                    if (operatorText is not null)
                    {
                        if (operatorText == Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_NOT_EQUAL_VALUE) compareOperator = CompareOperator.NotEqual;
                        else if (operatorText == Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_LESS_VALUE) compareOperator = CompareOperator.Less;
                        else if (operatorText == Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_LESS_OR_EQUAL_VALUE) compareOperator = CompareOperator.LessOrEqual;
                        else if (operatorText == Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_GREATER_VALUE) compareOperator = CompareOperator.Greater;
                        else if (operatorText == Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_GREATER_OR_EQUAL_VALUE) compareOperator = CompareOperator.GreaterOrEqual;
                        else if (operatorText == Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_CONTAINS_VALUE) compareOperator = CompareOperator.Contains;
                        else if (operatorText != Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_EQUAL_VALUE) throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_UNKNOWN + operatorText);
                    }

                    var option = new NodePathOperation(whenValue, optionsPath, whatValue, compareOperator);
                    session.GetOperations().Add(option);
                }
            }

            foreach (var operationEl in eventElement.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPERATIONS_WRAPPER))
            {
                foreach (var opEl in operationEl.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPERATION_ENTRY))
                {
                    // The when attribute is mandatory for an operation as well.
                    var whenValue = opEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_WHEN) is XAttribute whenAttribute ? whenAttribute.Value : null;
                    if (whenValue is null)
                    {
                        throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPERATION_ENTRY_WHEN_MANDATORY_ERR);
                    }

                    // The command part is read from the value attribute and the query part from
                    // the type attribute. At least one of them must be present.
                    var dependentCmdId = opEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_VALUE) is XAttribute whatAttribute ? whatAttribute.Value : null;
                    var dependentQryId = opEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_TYPE) is XAttribute idAttribute ? idAttribute.Value : null;
                    if (dependentCmdId is null && dependentQryId is null)
                    {
                        throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_NULL_COMMAND_QUERY_ERR);
                    }

                    // The query part is parsed with TableKind.Parse only when present, and
                    // otherwise passed as null.
                    var operation = new ExpressionOperation(whenValue, dependentCmdId, dependentQryId is null ? null : TableKind.Parse(dependentQryId));
                    session.GetOperations().Add(operation);
                }
            }

            // Only the condition-node abort type is supported. A missing type or any other type
            // throws.
            foreach (var abortEl in eventElement.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ABORT_WRAPPER))
            {
                foreach (var abortOpEl in abortEl.Elements(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ABORT_ENTRY))
                {
                    var abortType = abortOpEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_TYPE)?.Value;
                    if (abortType is null)
                    {
                        throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_ABORT_MANDATORY_TYPE);
                    }

                    if (abortType == Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_CONDITION_NODE)
                    {
                        // The node path and the value are both mandatory for a condition-node
                        // abort.
                        var reference = abortOpEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_NODE_PATH)?.Value;
                        if (reference is null)
                        {
                            throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_ABORT_MANDATORY_NODE);
                        }

                        var abortValue = abortOpEl.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_VALUE)?.Value;
                        if (abortValue is null)
                        {
                            throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_ABORT_MANDATORY_VALUE);
                        }

                        // The node is looked up without creation. If it isn't found, only a
                        // warning is traced, and the writer below is still created with a null
                        // node.
                        var node = @lock.FindNode((CodabixNodeQueryIdentifier)reference, CodabixFindNodeOptions.WithoutCreation);
                        if (node == null)
                        {
                            Plugin.Instance.WriteTrace("Node not found: " + reference + Consts.DB_PLUGIN_EXTENSION_SETTINGS_NODE_NOT_FOUND_WRITER_HINT, CodabixRuntimeLogCategory.Warning);
                        }
                        var abortCmd = new NodeValueWriter(node, abortValue);
                        session.GetNodeLinks().Add(abortCmd);
                    }
                    else
                    {
                        throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_ABORT_UNKNONWN + abortType);
                    }
                }
            }
            return session;
        }

        /// <summary>
        /// Picks one of three query kinds by the type attribute: lock, setting or node. Each
        /// comparison is an exact string match, checked in that order.
        /// </summary>
        private NodeBase LoadQuery(ICodabixNodeLock @lock, XElement queryElement)
        {
            var id = queryElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_ID)?.Value;
            var type = queryElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_TYPE)?.Value;

            if (type == Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_LOCK)
            {
                // The lock number is read from the attribute named by the same constant as the
                // type value.
                var operationText = queryElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_LOCK)?.Value;

                var operationNumber = default(int);
                try
                {
                    // An absent or non-numeric value fails here. Exceptions accepted by the filter
                    // become an ArgumentException carrying the raw text, so "5" yields 5 while
                    // "abc" throws.
                    operationNumber = int.Parse(operationText!, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_TIMEOUT_INVALID + operationText);
                }

                return new LockAcquirer(id, operationNumber);
            }

            if (type == Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_SETTING)
            {
                // Key and node path are mandatory for a setting query. Section and default may be
                // absent and are passed as null.
                var settingKey = queryElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_SETTING_KEY)?.Value;
                if (settingKey is null)
                {
                    throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_SETTING_KEY_MANDATORY);
                }
                var settingSection = queryElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_SETTING_SECTION)?.Value;
                var settingDefault = queryElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_SETTING_DEFAULT)?.Value;
                var path = queryElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_NODE_PATH)?.Value;
                if (path is null)
                {
                    throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_EMPTY_NODE);
                }
                // As with the other lookups, a missing node only traces a warning. The query is
                // still built with a null node.
                var node = @lock.FindNode((CodabixNodeQueryIdentifier)path, CodabixFindNodeOptions.WithoutCreation);
                if (node == null)
                {
                    Plugin.Instance.WriteTrace("Node not found: " + path + ". Make sure Exchange source is configured correctly", CodabixRuntimeLogCategory.Warning);
                }
                return new SettingsNode(id, node, settingSection, settingDefault, settingKey);
            }

            if (type == Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_TYPE_NODE)
            {
                // A node query needs a node path and binds the node found there, or null if the
                // node doesn't exist.
                var nodeReference = queryElement.Attribute(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_NODE_PATH)?.Value;
                if (nodeReference is null)
                {
                    throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_NODE_MANDATORY);
                }

                var node = @lock.FindNode((CodabixNodeQueryIdentifier)nodeReference, CodabixFindNodeOptions.WithoutCreation);
                if (node == null)
                {
                    Plugin.Instance.WriteTrace("Node not found: " + nodeReference + Consts.DB_PLUGIN_EXTENSION_SETTINGS_NODE_NOT_FOUND_QUERY_HINT, CodabixRuntimeLogCategory.Warning);
                }
                return new NodeBinding(id, node);
            }
            // A type value that matches none of the branches above reaches this throw. A missing
            // type concatenates as empty text.
            throw new ArgumentException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_UNKNOWN + type);
        }
    }
}
