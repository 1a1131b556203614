/*
 * Holds the host's per-connection settings (server type, database, port, SSL, credentials,
 * auto-commit, application name, timeouts, retry count, batch size and date-time interpretation),
 * the worker thread with its running flag, and a per-node value cache.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.SqlExchangePlugin;
using Microsoft.Data.SqlClient;
using MySqlConnector;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Data.Odbc;
using System.Runtime.CompilerServices;
using System.Threading;

internal sealed partial class NodeCommandHost
{
	private Thread? workerThread = null;
	private bool running = false;
	private string? connectionText;
	private SqlChannelServerType serverType;
	private string? databaseName;
	private int port;
	private bool useSsl;
	private string? userName;
	private bool autoCommit;
	private string? password;
	private string? applicationName;
	private int commandTimeout;
	private int retryCount;
	private int batchSize;
	private SqlChannelDateTimeInterpretation dateTimeInterpretation;
	/// <summary>
	/// The ConditionalWeakTable does not keep a node alive, so a cached entry goes away once its
	/// node is collected.
	/// </summary>
	private readonly ConditionalWeakTable<ICodabixNode, CachedNodeValue> nodeValueCache = new();
}
