/*
 * Describes one S7 variable of the channel. It holds a PLC address, an optional length and an S7
 * data type, and maps S7 data types to Codabix type codes and back. Name, Description and the node
 * path, node type and value type are read and written through the entity model's GetValue and
 * SetValue under fixed string keys. A case-insensitive regex recognises S7 type keywords in text.
 */
using System.Text.RegularExpressions;
using Codabix.EntityModel;
using Codabix.Plugin;
using IPS7Lnk.Advanced;
using System;
using System.Collections.Generic;


namespace Codabix.S7DevicePlugin
{
    internal sealed partial class S7Variable : CodabixBasicModuleVariable<S7Variable>
    {

        #region Statics

        /// <summary>
        /// Several S7 types share one code, so this map cannot simply be inverted: Char, String and
        /// S5String all become String, Double and LReal become Double, the three date types become
        /// DateTime, and the three time types become TimeSpan.
        /// </summary>
        internal static readonly IReadOnlyDictionary<S7DeviceVariableType, CodabixTypeCode> TypeCodes =
            new Dictionary<S7DeviceVariableType, CodabixTypeCode>
            {
                { S7DeviceVariableType.Bool, CodabixTypeCode.Boolean },

                { S7DeviceVariableType.Byte, CodabixTypeCode.Byte },
                { S7DeviceVariableType.Char, CodabixTypeCode.String },

                { S7DeviceVariableType.Int, CodabixTypeCode.Int16 },
                { S7DeviceVariableType.DInt, CodabixTypeCode.Int32 },
                { S7DeviceVariableType.LInt, CodabixTypeCode.Int64 },

                { S7DeviceVariableType.Word, CodabixTypeCode.UInt16 },
                { S7DeviceVariableType.DWord, CodabixTypeCode.UInt32 },
                { S7DeviceVariableType.LWord, CodabixTypeCode.UInt64 },

                { S7DeviceVariableType.Real, CodabixTypeCode.Single },
                { S7DeviceVariableType.Double, CodabixTypeCode.Double },
                { S7DeviceVariableType.LReal, CodabixTypeCode.Double },
                
                
                { S7DeviceVariableType.String, CodabixTypeCode.String },
                { S7DeviceVariableType.S5String, CodabixTypeCode.String },

                { S7DeviceVariableType.Date, CodabixTypeCode.DateTime },
                { S7DeviceVariableType.DateTime, CodabixTypeCode.DateTime},
                { S7DeviceVariableType.DateTimeLong, CodabixTypeCode.DateTime },

                { S7DeviceVariableType.Time, CodabixTypeCode.TimeSpan },
                { S7DeviceVariableType.TimeOfDay, CodabixTypeCode.TimeSpan},
                { S7DeviceVariableType.S5Time, CodabixTypeCode.TimeSpan },
                
            };

        /// <summary>
        /// IgnoreCase makes "DInt" and "dint" match alike. \B demands a word character right after
        /// the keyword, so "int" matches inside "int32", but a text that ends in "int" gives no
        /// match at that point. Alternatives are tried left to right.
        /// </summary>
        private static readonly Regex DataTypeRegex = new Regex(
            @"(bit|byte|char|int(16)?|dint|lint|word|dword|lword|real|double|lreal|date|string|s5string|dt|dtl|timeofday|time|s5time)\B",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Picks one S7 type for each code, so a round trip can change the type. For example, S7
        /// Double goes to Codabix Double and comes back as LReal, and Char comes back as String.
        /// </summary>
        private static readonly IReadOnlyDictionary<CodabixTypeCode, S7DeviceVariableType> CodabixCodeToS7TypeMap =
            new Dictionary<CodabixTypeCode, S7DeviceVariableType>
            {
                { CodabixTypeCode.Boolean, S7DeviceVariableType.Bool },

                { CodabixTypeCode.Byte, S7DeviceVariableType.Byte },
                { CodabixTypeCode.String, S7DeviceVariableType.String },

                { CodabixTypeCode.Int16, S7DeviceVariableType.Int },
                { CodabixTypeCode.Int32, S7DeviceVariableType.DInt },
                { CodabixTypeCode.Int64, S7DeviceVariableType.LInt },

                { CodabixTypeCode.UInt16, S7DeviceVariableType.Word },
                { CodabixTypeCode.UInt32, S7DeviceVariableType.DWord },
                { CodabixTypeCode.UInt64, S7DeviceVariableType.LWord },

                { CodabixTypeCode.Single, S7DeviceVariableType.Real },
                { CodabixTypeCode.Double, S7DeviceVariableType.LReal },

                { CodabixTypeCode.DateTime, S7DeviceVariableType.DateTime},
                { CodabixTypeCode.TimeSpan, S7DeviceVariableType.Time },
                
            };

        #endregion
        private PlcAddress address;
        private int? length;
        private S7DeviceVariableType type;

        #region Properties

        public PlcAddress Address => this.address;

        public int? Length => this.length;

        /// <summary>
        /// Stored under the key "name"; the fallback "Variable" matches the declared default.
        /// </summary>
        [CodabixEntity(DefaultValue = "Variable")]
        public string Name => this.GetValue<string>("name", "Variable");

        [CodabixEntity(DefaultValue = "")]
        public string Description => this.GetValue<string>("description", string.Empty);

        public S7DeviceVariableType Type => this.type;


        /// <inheritdoc />
        protected override CodabixEntityType EntityType => base.GetEntityTypeDirectly();

        /// <summary>
        /// These private entity properties are exposed under the names Path, Type and ValueType,
        /// but are stored under the keys "nodePath", "nodeType" and "itemValueType". Changing a key
        /// string changes which value is read and written.
        /// </summary>
        [CodabixEntity(Name = "Path")]
        private object BasePath
        {
            get => this.GetValue<object>("nodePath", null);
            set => this.SetValue<object>("nodePath", value);
        }

        [CodabixEntity(Name = "Type")]
        private CodabixNodeType BaseType
        {
            get => this.GetValue<CodabixNodeType>("nodeType");
            set => this.SetValue<CodabixNodeType>("nodeType", value);
        }

        [CodabixEntity(Name = "ValueType")]
        private CodabixType BaseValueType
        {
            get => this.GetValue<CodabixType>("itemValueType", null);
            set => this.SetValue<CodabixType>("itemValueType", value);
        }

        #endregion

        /// <summary>
        /// The doubled braces produce literal braces, so a variable with the default name prints as
        /// {Name: Variable}.
        /// </summary>
        public override string ToString() => $"{{Name: {this.Name}}}";
    }
}
