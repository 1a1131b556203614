/*
 * Entity for cyclic recording settings: an enable flag, a period given as a time or as a shot
 * count, samples per period, and a limit on sessions. Each value is read from the entity store.
 */
using System;
using Codabix.EntityModel;

[CodabixEntity(Name = "Cyclic", KeyType=CodabixEntityKeyType.NonEmptyString)]
internal sealed class CyclicSettings : CodabixEntityObject
{
    [CodabixEntity(DefaultValue = false, Description = "Whether the cyclic parameters are to be used.", Order = 10)]
    public bool Enabled => base.GetValue(TextLookup.yg(-715692389), false);

    [CodabixEntity(Description = "The time interval on which the data is recorded, if Shots is 0.", Order = 20)]
    public TimeSpan Time => GetValue<TimeSpan>(TextLookup.yg(-715692733));

    [CodabixEntity(Description = "The shot count interval on which the data is recorded, if Time is 00:00:00.", Order = 30)]
    public int Shots => base.GetValue(TextLookup.yg(-715693577), 0);

    [CodabixEntity(Description = "The number of successive samples to be recorded in each cyclic period.", Order = 40)]
    public int Samples => base.GetValue(TextLookup.yg(-715693597), 0);

    [CodabixEntity(Description = "A limit of the total number of recording sessions.", Order = 50)]
    public int Sessions => base.GetValue(TextLookup.yg(-715693603), 0);
}
