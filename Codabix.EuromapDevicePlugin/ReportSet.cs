using System;
using System.Collections.Generic;
using System.Linq;

using Codabix;
using Codabix.EntityModel;
using Codabix.Plugin;
using Codabix.EuromapDevicePlugin;

/// <summary>
/// The parameters of the channel: each one a node whose path is the machine's parameter name.
/// </summary>
internal sealed class DeviceRequest : CodabixBasicModuleVariableCollection<DeviceVariable>
{
}

/// <summary>
/// The reports of a channel.
/// </summary>
[CodabixEntity(Name = "Reports", Description = "Defines the reports the machine records.", KeyType = CodabixEntityKeyType.Name)]
internal sealed class ReportSet : CodabixEntityObjectCollection<ReportDefinition>
{
}

/// <summary>
/// The parameters a report records: each one a node whose path is the machine's parameter name, and which gets the report's values.
/// </summary>
[CodabixEntity(Name = "Parameters", Description = "Defines the parameters recorded by the report.", KeyType = CodabixEntityKeyType.Name)]
internal sealed class ReportParameters : CodabixBasicModuleVariableCollection<DeviceVariable>
{
}

internal sealed partial class ReportDefinition
{
    // the report's node is named by its Name (the key of the Reports collection), as a channel's node by the channel's Name
    protected override string EntityName => string.IsNullOrEmpty(Name) ? base.EntityName : Name;

    protected override bool HasEntityName => !string.IsNullOrEmpty(Name) || base.HasEntityName;

    /// <summary>
    /// The report's REPORT job (made anew for each start) and the nodes that get its values.
    /// </summary>
    public (Func<ICodabixEntityService, ScheduledTask> expressionFactory, List<ICodabixNode> requiredNodes) PrepareExecution()
    {
        var settings = Settings;
        var reportName = string.IsNullOrEmpty(settings?.ReportName) ? Binding.Node.Name : settings.ReportName;
        reportName = System.Text.RegularExpressions.Regex.Replace(reportName, "[^A-Za-z0-9_]", "_");
        if (!NamePattern.IdentifierPattern.IsMatch(reportName))
            reportName = "R" + reportName;
        var fileName = string.IsNullOrEmpty(settings?.ReportFileName) ? null : settings.ReportFileName;

        var variables = Parameters?.Where(parameter => !string.IsNullOrWhiteSpace(parameter.Path)).ToList() ?? new List<DeviceVariable>();
        if (variables.Count == 0)
            throw new InvalidOperationException("The report has no parameters.");
        var names = variables.Select(parameter => parameter.Path).ToArray();
        var nodes = variables.Select(parameter => parameter.Binding.Node).ToList();

        var schedule = settings?.Schedule;
        var start = schedule?.Start;
        var stop = schedule?.Stop;
        var parameter = start == null || start.Condition == DeviceScheduleCondition.None ? new ValueParameter()
            : start.Condition == DeviceScheduleCondition.Time ? new ValueParameter(start.Time ?? DateTime.Now)
            : new ValueParameter(start.Parameter, (Kind)start.Operator, GetOperand(start.Operand));
        var entry = stop == null || stop.Condition == DeviceScheduleCondition.None ? new TimedEntry()
            : stop.Condition == DeviceScheduleCondition.Time ? new TimedEntry(stop.Time ?? DateTime.Now)
            : new TimedEntry(stop.Parameter, (Kind)stop.Operator, GetOperand(stop.Operand));

        var condition = settings?.Condition;
        ChannelOptions options = null;
        if (condition != null && condition.Enabled && !string.IsNullOrEmpty(condition.Parameter))
        {
            options = condition.ParameterChange
                ? new ChannelOptions(condition.Parameter, true, true)
                : new ChannelOptions(condition.Parameter, true, (Kind)condition.Operator, condition.Operand == null ? null
                    : condition.Operand.OperandType == DeviceConditionOperandType.Numeric ? condition.Operand.Number
                    : condition.Operand.OperandType == DeviceConditionOperandType.Boolean ? condition.Operand.Boolean : condition.Operand.String);
        }

        var cyclic = schedule?.Cyclic;
        RangeBase range = null;
        if (cyclic != null && cyclic.Enabled)
        {
            range = cyclic.Shots > 0 ? new NonNegativeLimit(cyclic.Shots) : new DailyTimeSpan(cyclic.Time);
            range.With(cyclic.Samples, cyclic.Sessions);
        }

        return (service => new ScheduledTask(reportName, reportName, DeviceSession.Default, fileName, parameter, entry, options, range, names), nodes);
    }

    private static object GetOperand(ScheduleOperand operand) => operand == null ? string.Empty
        : operand.OperandType == DeviceScheduleOperandType.Numeric ? operand.Number : (object)(operand.String ?? string.Empty);
}

/// <summary>
/// The local file system (the one instance of <see cref="EmptyBase"/>).
/// </summary>
internal sealed partial class SharedDefault
{
}
