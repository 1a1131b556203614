#nullable enable
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data.Common;
using System.Data.Odbc;
using System.Diagnostics;
using System.Linq.Expressions;
using MySqlConnector;
using Npgsql;
using System.Threading.Tasks;
using System.ComponentModel;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;
using Codabix.Plugin;
using Microsoft.Data.SqlClient;
using System.ComponentModel.DataAnnotations;
using Codabix;
using Codabix.SqlExchangePlugin;

/// <summary>
/// SQL database channel
/// </summary>
internal sealed class SqlExchangeChannel : CodabixExchangeChannel
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private volatile NodeCommandHost? _channel;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixPluginLicenseVolumeResourceManager? _licenseResourceManager;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _freeLicenseResources;

    /// <summary>
    /// Gets the settings.
    /// </summary>
    [CodabixEntityType(typeof(SqlChannelSettings))]
    public override CodabixModuleChannelSettings Settings
    {
        get { return base.Settings; }
    }

    /// <summary>
    /// Gets the tables.
    /// </summary>
    [CodabixEntity]
    public TableCollection Tables
    {
        get { return GetValue<TableCollection>(); }
    }

    /// <summary>
    /// Gets the procedures.
    /// </summary>
    [CodabixEntity]
    public ProcedureCollection Procedures
    {
        get { return GetValue<ProcedureCollection>(); }
    }

    /// <summary>
    /// Gets the functions.
    /// </summary>
    [CodabixEntity]
    public FunctionCollection Functions
    {
        get { return GetValue<FunctionCollection>(); }
    }

    /// <summary>
    /// Gets the worker of this channel.
    /// </summary>
    public NodeCommandHost? Worker
    {
        get { return _channel; }
    }

    /// <summary>
    /// Browses the tables of the database.
    /// </summary>
    /// <returns>A task that represents the operation.</returns>
    [CodabixEntity(DisplayName = "Browse Tables")]
    public Task Browse()
    {
        NodeCommandHost? channel = _channel;
        if (channel == null)
        {
            throw new InvalidOperationException("Not Connected.");
        }

        return channel.RunOperationAsync(ChannelOperation.BrowseTables, default, null);
    }

    /// <summary>
    /// Browses the procedures of the database.
    /// </summary>
    /// <returns>A task that represents the operation.</returns>
    [CodabixEntity(DisplayName = "Browse Procedures")]
    public Task BrowseProcedures()
    {
        NodeCommandHost? channel = _channel;
        if (channel == null)
        {
            throw new InvalidOperationException("Not Connected.");
        }

        return channel.RunOperationAsync(ChannelOperation.BrowseProcedures, default, null);
    }

    /// <summary>
    /// Saves the entity.
    /// </summary>
    /// <param name="saveSettings">The save settings.</param>
    protected override void SaveCore(CodabixEntitySaveSettings saveSettings)
    {
        base.SaveCore(saveSettings);

        Tables.SetAttachedItemConfiguration("Codabix.SqlExchangePlugin.SqlTable", CodabixNodePath.EntityHierarchy);
    }

    /// <summary>
    /// Starts this module.
    /// </summary>
    protected override bool StartCore()
    {
        if (!base.StartCore())
        {
            return false;
        }

        if (Binding.Service == null)
        {
            return false;
        }

        Status.Update(percentCompleted: 0, message: "Connecting...");

        // Acquire resources.
        _licenseResourceManager = SqlPlugin.Instance.GetLicenseVolumeResourceManager();
        var result = _licenseResourceManager.TryAcquireVolumeResource(1);
        long resultCount = result.Item1;
        long remainingResourceCount = result.Item2;

        // Check acquired resource count.
        _freeLicenseResources = resultCount > 0;

        // Create channel.
        _channel = new NodeCommandHost(this, _freeLicenseResources ? null : remainingResourceCount);

        // Start.
        _channel.Start();

        return true;
    }

    /// <summary>
    /// Prepares the stop of this module.
    /// </summary>
    protected override void PrepareStopCore()
    {
        _channel!.PrepareStop();

        base.PrepareStopCore();
    }

    /// <summary>
    /// Stops this module.
    /// </summary>
    protected override bool StopCore()
    {
        // Dispose channel.
        _channel!.Dispose();

        _channel = null;

        if (_freeLicenseResources)
        {
            // Release resources.
            _licenseResourceManager!.ReleaseVolumeResource(1);
        }

        Status.Update(percentCompleted: 100, message: "Ready.");

        return base.StopCore();
    }
}
