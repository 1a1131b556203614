namespace Codabix.Web
{
    using System;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Request to create a new node (insert a node) in the configuration database
    /// </summary>
    public class CreateNodeStructure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateNodeStructure"/> class.
        /// </summary>
        public CreateNodeStructure()
        {
            NodeStructure = new CodabixNodeStructure();
        }

        /// <summary>
        /// The kind of node to create
        /// </summary>
        [Required]
        public CodabixNodeType? Type
        {
            get
            {
                return NodeStructure.TypeIsSet ? NodeStructure.Type : null;
            }
            set
            {
                if (value is not null) NodeStructure.Type = (CodabixNodeType)value;
            }
        }

        /// <summary>
        /// The name of the node
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Name
        {
            get
            {
                return NodeStructure?.Name;
            }
            set
            {
                NodeStructure.Name = value;
            }
        }

        /// <summary>
        /// The id of the parent node
        /// </summary>
        [Required]
        public CodabixNodeQueryIdentifier ParentId
        {
            get
            {
                return NodeStructure?.ParentIdentifier;
            }
            set
            {
                NodeStructure.ParentIdentifier = value;
            }
        }

        /// <summary>
        /// The type of the represented entity in the configuration database.
        /// </summary>
        public CodabixType PathType
        {
            get
            {
                return NodeStructure?.PathType;
            }
            set
            {
                NodeStructure.PathType = value;
            }
        }

        /// <summary>
        /// The id of the referenced entity in the configuration database.
        /// </summary>
        public int LinkDestination { get; set; }

        /// <summary>
        /// The display name of the node
        /// </summary>
        [MaxLength(250)]
        public string DisplayName
        {
            get
            {
                return NodeStructure?.DisplayName;
            }
            set
            {
                NodeStructure.DisplayName = value;
            }
        }

        /// <summary>
        /// Optional description text for the node
        /// </summary>
        [MaxLength(500)]
        public string Description
        {
            get
            {
                return NodeStructure?.Description;
            }
            set
            {
                NodeStructure.Description = value;
            }
        }

        /// <summary>
        /// The path of the node
        /// </summary>
        [MaxLength(2000)]
        public object Path
        {
            get
            {
                return NodeStructure?.Path;
            }
            set
            {
                NodeStructure.Path = value;
            }
        }


        /// <summary>
        /// The type of the node value
        /// </summary>
        [OperatorValidation("Type", CodabixNodeType.Code)]
        public CodabixType ValueType
        {
            get
            {
                return NodeStructure?.ValueType;
            }
            set
            {
                NodeStructure.ValueType = value;
            }
        }

        /// <summary>
        /// The location of the node
        /// </summary>
        [MaxLength(200)]
        [OperatorValidation("Type", CodabixNodeType.Code)]
        public string Location
        {
            get
            {
                return NodeStructure?.Location;
            }
            set
            {
                NodeStructure.Location = value;
            }
        }

        /// <summary>
        /// Optional Minimum value of the value of the node
        /// </summary>
        [OperatorValidation("Type", CodabixNodeType.Code)]
        public double? MinValue
        {
            get
            {
                return NodeStructure?.MinValue;
            }
            set
            {
                NodeStructure.MinValue = value;
            }
        }

        /// <summary>
        /// Optional maximum value of the value of the node
        /// </summary>
        [OperatorValidation("Type", CodabixNodeType.Code)]
        public double? MaxValue
        {
            get
            {
                return NodeStructure?.MaxValue;
            }
            set
            {
                NodeStructure.MaxValue = value;
            }
        }

        /// <summary>
        /// Minimum value difference from the
        /// last historized value of this node and the new value
        /// where the difference counts for a new historized value.
        /// </summary>
        [OperatorValidation("Type", CodabixNodeType.Code)]
        public double? Hysteresis
        {
            get
            {
                return NodeStructure?.Hysteresis;
            }
            set
            {
                NodeStructure.Hysteresis = value;
            }
        }

        /// <summary>
        /// Scaling factor of software node value to physical value.
        /// </summary>
        [OperatorValidation("Type", CodabixNodeType.Code)]
        public double? ScalingFactor
        {
            get
            {
                return NodeStructure?.ScalingFactor;
            }
            set
            {
                NodeStructure.ScalingFactor = value;
            }
        }

        /// <summary>
        /// Scaling offset of software node value to physical value.
        /// </summary>
        [OperatorValidation("Type", CodabixNodeType.Code)]
        public double? ScalingOffset
        {
            get
            {
                return NodeStructure?.ScalingOffset;
            }
            set
            {
                NodeStructure.ScalingOffset = value;
            }
        }

        /// <summary>
        /// Unit of physical value.
        /// </summary>
        [OperatorValidation("Type", CodabixNodeType.Code)]
        public string Unit
        {
            get
            {
                return NodeStructure?.Unit;
            }
            set
            {
                NodeStructure.Unit = value;
            }
        }

        /// <summary>
        /// Optional value format of the node.
        /// </summary>
        [OperatorValidation("Type", CodabixNodeType.Code)]
        public string Precision
        {
            get
            {
                return NodeStructure?.Format;
            }
            set
            {
                NodeStructure.Format = value;
            }
        }

        /// <summary>
        /// Optional: The history interval of the node.
        /// </summary>
        [OperatorValidation("Type", CodabixNodeType.Code)]
        public int? HistoryInterval
        {
            get
            {
                return NodeStructure?.HistoryInterval;
            }
            set
            {
                NodeStructure.HistoryInterval = value;
            }
        }

        /// <summary>
        /// Returns the underlying <see cref="CodabixNodeStructure"/>.
        /// </summary>
        /// <returns><see cref="CodabixNodeStructure"/></returns>
        public CodabixNodeStructure GetCodabixNodeStructure()
        {
            return NodeStructure;
        }

        /// <summary>
        /// The node structure that holds the values of this request.
        /// </summary>
        protected CodabixNodeStructure NodeStructure;
    }
}
