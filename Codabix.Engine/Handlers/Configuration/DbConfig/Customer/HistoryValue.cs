/*
 * Describes a custom, non-system data source named HistoryValue whose records carry a status,
 * creation and receive timestamps, and a value, each mapped to a stored field through its Metadata
 * attribute.
 */
using System.Data.SQLite;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Timers;


namespace Codabix.Handlers.Configuration.DbConfig.Customer
{
    [Datasource(null, DatasourceName, IsSystem = false, IsCustom = true)]
    internal class HistoryValue : BasicConfigObject
    {
        public const string DatasourceName = "HistoryValue";

        [Metadata(Name = "status", DataType = "string", FriendlyName = "Status", FriendlyType = FieldKind.UnknownType, IsPrimaryKey = false, Options = new string[] { null }, DisplayWidth = 15)]
        public string Status { get; set; }

        /// <summary>
        /// Held as a DateTime in code, while its metadata declares the stored type as long and the
        /// display kind as time.
        /// </summary>
        [Metadata(Name = "creationtimestamp", DataType = "long", FriendlyName = "Creation Timestamp", FriendlyType = FieldKind.Time, IsPrimaryKey = false, Options = new string[] { null }, DisplayWidth = 30)]
        public DateTime CreationTimestamp { get; set; }

        [Metadata(Name = "receivetimestamp", DataType = "long", FriendlyName = "Receive Timestamp", FriendlyType = FieldKind.Time, IsPrimaryKey = false, Options = new string[] { null }, DisplayWidth = 35)]
        public DateTime ReceiveTimestamp { get; set; }

        /// <summary>
        /// Unlike the other fields, its metadata names no DataType, sets a DisplayWidth of 0 and
        /// marks the kind as Any.
        /// </summary>
        [Metadata(Name = "value", FriendlyName = "Value", FriendlyType = FieldKind.Any, IsPrimaryKey = false, Options = new string[] { null }, DisplayWidth = 0)]
        public string Value { get; set; }
    }
}
