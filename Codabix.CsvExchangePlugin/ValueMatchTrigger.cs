using Codabix;
using System.Collections.Generic;

/// <summary>
/// Provides an active trigger that is bound to a value representing a command.
/// </summary>
internal sealed partial class ValueMatchTrigger : NodeSubscriber
{
    private readonly string Subject;

    private bool matched;

    public ValueMatchTrigger(ICodabixNode subjectNode, string subject, List<(CsvExchangeActionTime Time, ICodabixNode Node, object Value)> actions)
        : base(subjectNode, actions)
    {
        Subject = subject;
    }
}
