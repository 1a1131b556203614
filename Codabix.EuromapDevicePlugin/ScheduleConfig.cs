/*
 * Unkeyed entity named Schedule that groups the cyclic settings with the start and stop conditions
 * of a report, each read through GetValue in attribute order.
 */
using Codabix.EntityModel;

[CodabixEntity(Name = "Schedule", KeyType = CodabixEntityKeyType.None)]
internal sealed class ScheduleConfig : CodabixEntityObject
{
    [CodabixEntity(Description = "Defines the cyclic settings.", Order = 10)]
    public CyclicSettings Cyclic
    {
        get { return this.GetValue<CyclicSettings>(); }
    }

    [CodabixEntity(Description = "Defines when the report should be started.", Order = 20)]
    public StartCondition Start
    {
        get { return this.GetValue<StartCondition>(); }
    }

    [CodabixEntity(Description = "Defines when the report should be stopped.", Order = 30)]
    public StopCondition Stop
    {
        get { return this.GetValue<StopCondition>(); }
    }
}
