/*
 * Device channel settings for one report: a writable effective report name and generated file
 * name, both excluded from the Get operation, plus a nested condition and schedule that are
 * read-only.
 */
#nullable enable
using System;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;

internal sealed class ReportSettings : CodabixDeviceChannelSettings
{
    /// <summary>
    /// Both name settings have setters, so code can store the computed report name and file name
    /// back into the entity.
    /// </summary>
    [CodabixEntity(
        DefaultValue = "",
        Description = "The effective report name.",
        Order = 10)]
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Get)]
    public String? ReportName
    {
        get => GetValue<String?>(nameof(ReportName), default);
        set => SetValue(nameof(ReportName), value);
    }

    [CodabixEntity(
        DefaultValue = "",
        Description = "The generated report file name.",
        Order = 20)]
    [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Get)]
    public String? ReportFileName
    {
        get => GetValue<String?>(nameof(ReportFileName), default);
        set => SetValue(nameof(ReportFileName), value);
    }

    /// <summary>
    /// Condition and Schedule have no DefaultValue and may be null.
    /// </summary>
    [CodabixEntity(
        Description = "The report condition.",
        Order = 30)]
    public Condition? Condition
        => GetValue<Condition?>(nameof(Condition), default);

    [CodabixEntity(
        Description = "The report Schedule.",
        Order = 40)]
    public ScheduleConfig? Schedule
        => GetValue<ScheduleConfig?>(nameof(Schedule), default);
}
