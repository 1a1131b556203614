/*
 * Exposes the value-node fields of a create request as properties that read and write through to
 * the NodeStructure object inherited from CreateNode. Getters other than HistoryOptions return
 * null when NodeStructure is null. Setters write straight through, so NodeStructure must already
 * exist before any property is assigned, for example during deserialization.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Codabix.Web
{
    public partial class CreateValueNode : CreateNode
    {
        /// <summary>
        /// Newtonsoft rejects JSON that omits this property; the second attribute's arguments tie
        /// its requiredness to the Type property holding CodabixNodeType.Value.
        /// </summary>
        [JsonRequired]
        [RequiredIfDependent("Type", CodabixNodeType.Value, typeof(CodabixNodeType))]
        public CodabixType ValueType
        {
            get { return NodeStructure == null ? null : NodeStructure.ValueType; }
            set { NodeStructure.ValueType = value; }
        }

        /// <summary>
        /// Validation rejects a Location longer than 200 characters.
        /// </summary>
        [MaxLength(200)]
        public string Location
        {
            get { return NodeStructure == null ? null : NodeStructure.Location; }
            set { NodeStructure.Location = value; }
        }

        public double? MinValue
        {
            get { return NodeStructure == null ? null : NodeStructure.MinValue; }
            set { NodeStructure.MinValue = value; }
        }

        public double? MaxValue
        {
            get { return NodeStructure == null ? null : NodeStructure.MaxValue; }
            set { NodeStructure.MaxValue = value; }
        }

        public double? Hysteresis
        {
            get { return NodeStructure == null ? null : NodeStructure.Hysteresis; }
            set { NodeStructure.Hysteresis = value; }
        }

        public double? ScalingFactor
        {
            get { return NodeStructure == null ? null : NodeStructure.ScalingFactor; }
            set { NodeStructure.ScalingFactor = value; }
        }

        public double? ScalingOffset
        {
            get { return NodeStructure == null ? null : NodeStructure.ScalingOffset; }
            set { NodeStructure.ScalingOffset = value; }
        }

        public string Unit
        {
            get { return NodeStructure == null ? null : NodeStructure.Unit; }
            set { NodeStructure.Unit = value; }
        }

        public string Format
        {
            get { return NodeStructure == null ? null : NodeStructure.Format; }
            set { NodeStructure.Format = value; }
        }

        public CodabixNodeHistoryOptions? HistoryOptions
        {
            // Reads the HistoryOptionsIsSet flag instead of checking for null, so an option that
            // was never set reads as null rather than the enum's default value.
            get { return NodeStructure.HistoryOptionsIsSet ? NodeStructure.HistoryOptions : null; }
            set
            {
                // A null assignment is ignored, so this setter cannot clear a value that was set
                // earlier.
                if (value.HasValue)
                {
                    NodeStructure.HistoryOptions = value.Value;
                }
            }
        }

        public int? HistoryInterval
        {
            get { return NodeStructure == null ? null : NodeStructure.HistoryInterval; }
            set { NodeStructure.HistoryInterval = value; }
        }
    }
}
