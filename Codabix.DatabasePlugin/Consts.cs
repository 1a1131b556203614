/// <summary>
/// The names of the settings file's elements and attributes and the loader's messages (DbPluginSettings.LoadEntries).
/// A connection:
/// &lt;DatabasePlugin&gt;&lt;Connections&gt;&lt;Connection id="..." state="enabled|disabled"&gt;
///   &lt;Commands&gt;&lt;Command id type="reader|nonquery|scalar" source="connection string" target="sqlite|mysql|postgresql|mssql"
///     password sql timeout query format nullable length precision scale/&gt;&lt;/Commands&gt;
///   &lt;Queries&gt;&lt;Query id type="node" path/&gt; &lt;Query id type="setting" section key default path/&gt; &lt;Query id type="interval" interval/&gt;&lt;/Queries&gt;
///   &lt;Events&gt;&lt;Event id="node path" interval timeout&gt;&lt;Command id/&gt;&lt;Query id/&gt;
///     &lt;Options path&gt;&lt;Option what="node path" operator when="value"/&gt;&lt;/Options&gt;
///     &lt;Operations&gt;&lt;Operation when="value" value="command id"|type="abort|break|continue"/&gt;&lt;/Operations&gt;
///     &lt;Aborts&gt;&lt;Abort type="node" path value/&gt;&lt;/Aborts&gt;&lt;/Event&gt;&lt;/Events&gt;
/// </summary>
internal static class Consts
{
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_PLUGIN_WRAPPER = "DatabasePlugin";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER = "Settings";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_CONNECTIONS_WRAPPER = "Connections";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY = "Connection";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_ID = "id";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_STATE = "state";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_WRAPPER_ENTRY_TYPE = "type";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_DISABLED_STATES_VALUE = "disabled";

	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMANDS_WRAPPER = "Commands";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY = "Command";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_SQLQUERY = "sql";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_TIMEOUT = "timeout";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_QUERY = "query";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_PASSWORD = "password";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_NULLABLE = "nullable";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_LENGTH = "length";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_PRECISION = "precision";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_SCALE = "scale";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_SOURCE = "source";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_TARGET = "target";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_FORMAT = "format";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_NODE_PATH = "path";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_TYPE_NODE = "node";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_PASSWORD_DECRYPT_ERR = "The password of a command of connection ";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_PASSWORD_DECRYPT_ERR_DETAIL = " cannot be decrypted and is used as written: ";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_TIMEOUT_INVALID = "Invalid interval: ";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_COMMAND_ENTRY_COMMAND_EMPTY_NODE = "A setting query needs a node path (path).";

	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERIES_WRAPPER = "Queries";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY = "Query";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_LOCK = "interval";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_SETTING = "setting";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_SETTING_SECTION = "section";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_SETTING_KEY = "key";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_SETTING_DEFAULT = "default";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_SETTING_KEY_MANDATORY = "A setting query needs a key.";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_QUERY_ENTRY_UNKNOWN = "Unknown query type: ";

	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENTS_WRAPPER = "Events";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY = "Event";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_INTERVAL = "interval";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_TIMEOUT = "timeout";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_VALUE = "value";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_UNKNOWN_REFERENCE = "Unknown command or query id: ";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_NODE_MANDATORY = "A node query needs a node path (path).";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_NULL_COMMAND_QUERY_ERR = "An operation needs a command id (value) or a type.";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTIONS_WRAPPER = "Options";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTIONS_WRAPPER_PATH = "path";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY = "Option";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_WHEN = "when";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_WHAT = "what";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR = "operator";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_EQUAL_VALUE = "=";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_NOT_EQUAL_VALUE = "!=";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_LESS_VALUE = "<";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_LESS_OR_EQUAL_VALUE = "<=";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_GREATER_VALUE = ">";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_GREATER_OR_EQUAL_VALUE = ">=";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_CONTAINS_VALUE = "contains";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_OPERATOR_UNKNOWN = "Unknown operator: ";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_WHEN_MANDATORY_ERR = "An option needs a value to compare with (when).";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPTION_ENTRY_WHAT_MANDATORY_ERR = "An option needs a node path (what).";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPERATIONS_WRAPPER = "Operations";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPERATION_ENTRY = "Operation";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_OPERATION_ENTRY_WHEN_MANDATORY_ERR = "An operation needs the event value it runs on (when).";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ABORT_WRAPPER = "Aborts";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ABORT_ENTRY = "Abort";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_CONDITION_NODE = "node";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_ABORT_MANDATORY_TYPE = "An abort needs a type.";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_ABORT_MANDATORY_NODE = "An abort needs a node path (path).";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_ABORT_MANDATORY_VALUE = "An abort needs a value.";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_ABORT_UNKNONWN = "Unknown abort type: ";

	public const string DB_PLUGIN_EXTENSION_SETTINGS_NODE_NOT_FOUND_QUERY_HINT = ". Make sure the node of the query exists";
	public const string DB_PLUGIN_EXTENSION_SETTINGS_NODE_NOT_FOUND_WRITER_HINT = ". Make sure the node of the abort exists";
}
