using System;
using System.Collections.Generic;
using Codabix.EntityModel;
using Lorvirix;

namespace Codabix.Plugin
{
  public abstract partial class CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection>
  {
    /// <summary>
    /// Called in the worker thread before each round (force = true at start and every <see cref="ConnectionCheckInterval"/>)
    /// to (re)connect to the device and report the result with <see cref="UpdateChannelStatus"/>.
    /// A connection error is kept in <see cref="ConnectionState.ConnectionErrorState"/>; while it is set, reads and writes fail with it.
    /// </summary>
    protected virtual void CheckConnectionAndUpdateStatus(ConnectionState connectionState, bool force)
    {
    }

    /// <summary>
    /// Closes the device connection held in <see cref="ConnectionState.Connection"/>.
    /// </summary>
    protected abstract void CloseConnectionCore(ConnectionState connectionState);

    /// <summary>
    /// Reads the given nodes from the device; returns the values to write to Codabix.
    /// </summary>
    protected abstract IReadOnlyList<CodabixWriteNodeValueTuple> ReadValuesFromDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixType type, CodabixNodeValue? value)> nodesToRead, object? readWriteNodeActionTag);

    /// <summary>
    /// Writes the given values to the device; returns one status per value (null or bad: not written).
    /// </summary>
    protected abstract IReadOnlyList<CodabixNodeValueStatus?> WriteValuesToDevice(ConnectionState connectionState, IReadOnlyList<(ICodabixNode node, object? variable, object? target, CodabixNodeValue value, object? tag)> writeValueEntries, object? readWriteNodeActionTag);

    /// <summary>
    /// Closes the device connection and forgets it and its error, so that the next check connects again.
    /// </summary>
    protected void CloseConnection(ConnectionState connectionState)
    {
      try {
        CloseConnectionCore(connectionState);
      }
      catch (Exception ex) when (ex.CanCatch()) {
        Log("Exception while closing the connection: " + ex.Message, CodabixRuntimeLogCategory.Warning);
      }

      connectionState.Connection = default!;
      connectionState.ConnectionErrorState = null;
    }

    /// <summary>
    /// Sets the status of the channel (code &lt; 0: error, 1: connected).
    /// </summary>
    protected void UpdateChannelStatus(int code, string text)
    {
      try {
        channel.Status.Update(code, text);
      }
      catch (Exception ex) when (ex.CanCatch()) {
        Log("Cannot update the channel status: " + ex.Message, CodabixRuntimeLogCategory.Warning);
      }
    }

    protected partial class ConnectionState
    {
      /// <summary>
      /// The device connection the worker opened.
      /// </summary>
      public TConnection Connection {
        get => connection;
        set => connection = value;
      }

      private TConnection connection = default!;
    }
  }
}
