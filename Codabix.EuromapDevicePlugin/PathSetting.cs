/*
 * A machine device value that stores a single Path string under the key "Path", hides the Get
 * operation and blocks writes to display name, description and default value. Its entity type
 * comes from GetEntityType.
 */
#nullable enable
using System;
using Codabix;
using Codabix.EntityModel;

[CodabixEntity]
[CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Get)]
[CodabixEntityWriteAccess(Exclude = CodabixNodePropertyAccess.DisplayName | CodabixNodePropertyAccess.Description | CodabixNodePropertyAccess.DefaultValue)]
internal sealed class PathSetting : CodabixMachineDeviceValue
{
    [CodabixEntity]
    public String Path
    {
        get => GetValue<String>("Path", default);
        set => SetValue("Path", value);
    }

    protected override CodabixEntityType EntityType => GetEntityType();
}
