/*
 * Declares the alarm channel's EventType setting, a string that limits capture to one alarm type
 * unless it is -1 or empty.
 */
using System;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;

internal sealed class AlarmChannelSettings : CodabixModuleChannelSettings
{
    [CodabixEntity(
        DefaultValue = "",
        Description = "If not -1 or empty, only alarms of the specified type will be captured.",
        Order = 10
    )]
    public String? EventType
        => GetValue<String?>(nameof(EventType), null);
}
