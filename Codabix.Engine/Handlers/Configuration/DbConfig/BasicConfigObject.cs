/*
 * Base for attribute-mapped configuration records: a nullable long id, virtual and hidden property
 * lists, and a per-instance list of fields skipped on update.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Codabix.Handlers.Configuration.DbConfig
{
    internal abstract class BasicConfigObject : IAttributedConfigObject
    {
        public const string JsonPropertyNameID = "id";

        [Metadata(Name = JsonPropertyNameID, DataType = "long", IsPrimaryKey = false)]
        public virtual long? id { get; set; }

        /// <summary>
        /// Reads and writes through the virtual id, so an override of id also governs ID.
        /// </summary>
        public virtual long? ID { get => id; set => id = value; }

        public IList<NamedValueKey> VirtualProperties { get; set; }

        public IList<string> HiddenNativeProperties { get; set; }

        private IList<string> fieldsToIgnoreUpdate = new List<string>();

        public IList<string> GetFieldsToIgnoreUpdate()
        {
            return fieldsToIgnoreUpdate;
        }

        public virtual void Validate()
        {
        }
    }
}
