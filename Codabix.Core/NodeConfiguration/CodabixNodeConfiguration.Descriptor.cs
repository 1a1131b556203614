using Codabix.EntityModel.Schema;

#nullable enable

namespace Codabix.NodeConfiguration
{
    public static partial class CodabixNodeConfiguration
    {
        private sealed partial class CodabixNodeConfigurationDescriptor
        {
            // The [CodabixNodeConfiguration] attribute of the member wins over what the member's schema says.
            private CodabixType? GetValueType()
            {
                return _descriptor?.ValueType ?? (_schema as ICodabixEntityValueMemberSchema)?.ValueType;
            }

            private object? GetDefaultValue()
            {
                return _descriptor?.DefaultValue ?? (_schema as ICodabixEntityValueMemberSchema)?.DefaultValue;
            }
        }
    }
}
