/*
 * Holds the state that a channel's command host shares across its parts: the channel, its entity
 * service, the optional count, an empty per-table subscription map, a pending-request store and a
 * signal that starts at zero.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.SqlExchangePlugin;
using Microsoft.Data.SqlClient;
using MySqlConnector;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Data.Odbc;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

internal sealed partial class NodeCommandHost
{
	private readonly SqlExchangeChannel entity;
	private readonly ICodabixEntityService entityService;
	private readonly long? timeout;

	public NodeCommandHost(SqlExchangeChannel data, long? timeout)
	{
		entity = data;
		this.timeout = timeout;
		// The channel must be bound to a service, and an unbound channel fails construction with
		// ArgumentException.
		entityService = ((CodabixEntity)data).Binding.Service ?? throw new ArgumentException();
		subscriptions = new Dictionary<TableEntity, (SqlNodeReader, SqlNodeWriter, SqlNodeReader, SqlNodeWriter, NotifyCollectionChangedRecursiveEventHandler, NotifyCollectionChangedRecursiveEventHandler)>();
		pendingRequests = new();
		requestSignal = new(0);
	}

	/// <summary>Without a licence volume the channel hands its worker the free-use count instead: the worker does not connect.</summary>
	private string LicenceRefusal => $"Free-use license exceeded, channel is limited by one. (count = {timeout})";

	private static readonly Regex validationPattern = new(@"(?=(?:^|(?:[^a-zA-Z_]))DECLARE[ \t\r\n]+(?!\z))", RegexOptions.Compiled);
}
