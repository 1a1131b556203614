/*
 * Codabix-typed enum of CSV trigger action kinds, with WriteNodeValue as its only member.
 */
using Codabix.EntityModel;

namespace Codabix.CsvExchangePlugin
{
    [CodabixType(Name = "CsvTriggerActionType", DisplayName = "CSV Trigger Action Type")]
    enum TriggerActionType
    {
        [CodabixTypeValue(Name = "WriteNodeValue", DisplayName = "Write Node Value")]
        WriteNodeValue
    }
}
