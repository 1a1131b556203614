/*
 * Declares an exchange entity that takes its entity type from the node it is bound to, built from
 * that node's type, path type and value type. While unbound it falls back to the base class type.
 * Its attributes allow read and write operations and allow writing every node property except the
 * value type and the caption.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Linq.Expressions;
using MySqlConnector;
using Npgsql;
using System.ComponentModel.DataAnnotations;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.Plugin;
using Microsoft.Data.SqlClient;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;
using Codabix.SqlExchangePlugin;

/// <summary>
/// Defines a node entity of the exchange.
/// </summary>
[CodabixEntity]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.Read | CodabixNodeOperationAccess.Write)]
[CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.All, Exclude = CodabixNodePropertyAccess.ValueType | CodabixNodePropertyAccess.Caption)]
internal sealed class ExchangeNodeEntity : ExchangeEntity
{
    /// <summary>
    /// Gets the entity type of this object.
    /// </summary>
    protected override CodabixEntityType EntityType
    {
        get
        {
            // Binding is read once into a local, so the bound check and the node lookup below use
            // the same binding.
            CodabixEntityBinding binding = Binding;
            if (binding.IsBound)
            {
                ICodabixNode node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }
            // An unbound entity has no node to describe it, so the type chosen by the base class
            // is used.
            return base.EntityType;
        }
    }
}
