using Oracle.ManagedDataAccess.Client;
using System.Collections.Specialized;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq.Expressions;
using MySqlConnector;
using Npgsql;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.Plugin;
using Microsoft.Data.SqlClient;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;
using Codabix.SqlExchangePlugin;

/// <summary>
/// Defines a collection of database columns.
/// </summary>
[CodabixEntity(Name = "Columns", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different columns associated with the table.")]
internal partial class ColumnCollection : CodabixEntityObjectCollection<ColumnEntity>, INotifyPropertyChangingRecursive, INotifyPropertyChanging, INotifyPropertyChangedRecursive, INotifyPropertyChanged, INotifyCollectionChangedRecursive, INotifyCollectionChanged
{
    /// <summary>
    /// Occurs when this collection or one of its items changed.
    /// </summary>
    public event NotifyCollectionChangedRecursiveEventHandler CollectionChangedRecursive;

    /// <summary>
    /// Occurs when a property of this collection or one of its items changed.
    /// </summary>
    public event PropertyChangedRecursiveEventHandler PropertyChangedRecursive;

    /// <summary>
    /// Occurs when a property of this collection or one of its items is changing.
    /// </summary>
    public event PropertyChangingRecursiveEventHandler PropertyChangingRecursive;

    /// <summary>
    /// The base event is raised first, so plain CollectionChanged subscribers hear of the change
    /// before recursive listeners do.
    /// </summary>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        base.OnCollectionChanged(e);
        NotifyCollectionChangedRecursiveEventArgs args = NotifyCollectionChangedRecursiveEventArgs.From(this, e);
        RaiseRecursiveEvent(args);
    }

    /// <summary>
    /// Same order as collection changes: the base PropertyChanged event first, then the recursive
    /// one.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        PropertyChangedRecursiveEventArgs args = PropertyChangedRecursiveEventArgs.From(this, e);
        RaiseRecursiveEvent(args);
    }

    /// <summary>
    /// Here the order is reversed. Recursive listeners are told of the pending change before plain
    /// PropertyChanging subscribers, and both hear it before the change takes effect.
    /// </summary>
    protected override void OnPropertyChanging(PropertyChangingEventArgs e)
    {
        PropertyChangingRecursiveEventArgs args = PropertyChangingRecursiveEventArgs.From(this, e);
        RaiseRecursiveEvent(args);
        base.OnPropertyChanging(e);
    }
}
