/*
 * Defines the Excel sheet entity and the exchange module that owns the Excel file channels. A
 * sheet exposes its cells and merged regions as ordered child collections, and on save it
 * configures how region items are attached. The exchange exposes its channels under the name
 * "Files", configures them on save and reports a start status after the base start runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;

#pragma warning disable CS9098

#region Excel.Modules/ExcelSheetEntity.cs
[CodabixEntity]
[CodabixEntityOperationAccess(Include = (CodabixNodeOperationAccess)32)]
[CodabixEntityWriteAccess(Include = (CodabixNodePropertyAccess)17179869183, Exclude = (CodabixNodePropertyAccess)805309440)]
internal sealed class ExcelSheetEntity
    : CodabixEntityObject
{
    /// <summary>
    /// Initialized empty in the constructor; originalMergedRegions is not assigned there and stays
    /// null.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<MergedRegion> registeredMergedRegions;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<MergedRegion> originalMergedRegions;
    public ExcelSheetEntity(Guid guid)
        : base(guid)
    {
        this.registeredMergedRegions = new List<MergedRegion>();
    }
    /// <summary>
    /// Order 20 and 30 place Cells ahead of Regions among the entity's members.
    /// </summary>
    [CodabixEntity(Order = 20)]
    public CellCollection Cells
        => this.GetValue<CellCollection>(defaultValue: default!)!;
    [CodabixEntity(Order = 30)]
    public MergedRegionCollection Regions
        => this.GetValue<MergedRegionCollection>(defaultValue: default!)!;
    protected override CodabixEntityType EntityType
    {
        get
        {
            var binding = this.Binding;
            if (binding.IsBound)
            {
                var node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }
            return base.EntityType;
        }
    }
    /// <summary>
    /// Base saving finishes first, then Regions gets its attached-item configuration: the relative
    /// path "./ExcelMergedRegions" plus five region property paths.
    /// </summary>
    protected override void SaveCore(
        CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);
        this.Regions.SetAttachedItemConfiguration(@"./ExcelMergedRegions", "/Region/Name", "/Region/Expression", "/Region/LoadToProcess", "/Region/ProcessingOrder", "/Region/ProcessingState");
    }
}
#endregion
#region Excel.Modules/ExcelExchange.cs
[CodabixExchange("Excel Exchange")]
[CodabixEntity(Name = "Excel Exchange")]
[CodabixEntityIdentifier("9C14CF1C-C2EF-4C6D-8A2B-5A216AE61500")]
internal sealed class ExcelExchange
    : CodabixExchange<ExcelChannel>
{
    /// <summary>
    /// Represents all files.
    /// </summary>
    [CodabixEntity(Name = "Files", Description = "Defines the different files associated with the Excel Exchange.", KeyType = (CodabixEntityKeyType)1)]
    public override CodabixModuleChannelCollection<ExcelChannel> Channels
        => this.GetValue<CodabixModuleChannelCollection<ExcelChannel>>("Files", default!);
    protected override void SaveCore(
        CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);
        // Applied only after base.SaveCore, like the sheet's region configuration.
        this.Channels.SetAttachedItemConfiguration(@"/Output", @"./Template");
    }
    /// <summary>
    /// The base result is returned unchanged, but Status is set to 100 with "Start" even when the
    /// base returns false.
    /// </summary>
    protected override Boolean StartCore()
    {
        Boolean start = base.StartCore();
        this.Status.Update(100, "Start");
        return start;
    }
}
#endregion
