#nullable enable
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq.Expressions;
using MySqlConnector;
using Npgsql;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;
using Codabix.Plugin;
using Microsoft.Data.SqlClient;
using System.ComponentModel.DataAnnotations;
using Codabix.SqlExchangePlugin;

/// <summary>
/// Defines an operation that has a return value.
/// </summary>
[CodabixEntityNodeType(Codabix.CodabixNodeType.Method)] // it runs by node command on its node
internal sealed class ReturningOperation : ExchangeOperation
{
    /// <summary>
    /// Gets a value indicating whether this instance has return value.
    /// </summary>
    public override bool HasReturnValue
    {
        get { return true; }
    }
}
