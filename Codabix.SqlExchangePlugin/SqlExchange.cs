/*
 * Registers the SQL Exchange module, whose channel collection is shown as "Databases" and keyed by
 * name. Saving runs the base save first and then attaches a fixed configuration name to that
 * collection, using the entity hierarchy as the node path. Starting defers to the base start and
 * sets a completed status only when that start succeeds.
 */
#nullable enable
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq.Expressions;
using MySqlConnector;
using Npgsql;
using System.ComponentModel;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;
using Codabix.Plugin;
using Microsoft.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Defines the SQL Exchange module.
/// </summary>
[CodabixExchange("SQL Exchange")]
[CodabixEntity(Name = "SQL Exchange")]
[CodabixEntityIdentifier("D4F14D10-8420-4382-A044-8BF8188F457B")]
internal sealed class SqlExchange : CodabixExchange<SqlExchangeChannel>
{
    /// <summary>
    /// Gets the databases.
    /// </summary>
    [CodabixEntity(Name = nameof(Channels), DisplayName = "Databases", Description = "Defines the different databases associated with the SQL Exchange.", KeyType = CodabixEntityKeyType.Name)]
    public override CodabixModuleChannelCollection<SqlExchangeChannel> Channels
    {
        // The collection comes from the entity's stored values, and each channel in it is a
        // SqlExchangeChannel.
        get { return GetValue<CodabixModuleChannelCollection<SqlExchangeChannel>>(); }
    }

    /// <summary>
    /// Saves the entity.
    /// </summary>
    /// <param name="saveSettings">The save settings.</param>
    protected override void SaveCore(CodabixEntitySaveSettings saveSettings)
    {
        base.SaveCore(saveSettings);

        // This runs after the base save, so the configuration is attached once the module itself
        // has been saved.
        Channels.SetAttachedItemConfiguration("Codabix.SqlExchangePlugin.MSSQL.Database.CodabixConfiguration", CodabixNodePath.EntityHierarchy);
    }

    /// <summary>
    /// Starts this module.
    /// </summary>
    protected override bool StartCore()
    {
        // If the base start fails, this returns false before any status update, so a failed start
        // never shows 100 percent.
        if (!base.StartCore())
        {
            return false;
        }

        // The module reports itself as complete here, while each channel later sets its own
        // "Connecting..." status when it starts.
        Status.Update(percentCompleted: 100, message: ("SQL Exchange started."));

        return true;
    }
}
