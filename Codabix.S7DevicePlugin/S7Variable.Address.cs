using System;
using Codabix.EntityModel;
using IPS7Lnk.Advanced;

namespace Codabix.S7DevicePlugin
{
    internal sealed partial class S7Variable
    {
        /// <summary>
        /// The S7 type that holds a value of a node's value type (Byte where the map has none).
        /// </summary>
        internal static S7DeviceVariableType GetS7Type(CodabixType? valueType)
        {
            return valueType != null && CodabixCodeToS7TypeMap.TryGetValue(valueType.TypeCode, out S7DeviceVariableType type) ? type : S7DeviceVariableType.Byte;
        }

        /// <summary>
        /// Takes the variable's PLC address from its path and its S7 type from its node's value type (the worker registers it).
        /// </summary>
        internal void Initialize()
        {
            this.address = PlcAddress.TryParse(this.Path, out PlcAddress? parsed) ? parsed! : PlcAddress.None;
            this.type = GetS7Type(this.Binding.Node?.ValueType);
            this.length = this.type == S7DeviceVariableType.String ? 254 : null;
        }
    }
}
