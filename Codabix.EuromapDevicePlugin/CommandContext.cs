/*
 * Holds a RangeProducer, stored only after Guard.DenyNull has checked the argument.
 */
using Lorvirix;

internal sealed partial class CommandContext
{
    private readonly RangeProducer m_producer;

    public CommandContext(RangeProducer producer)
    {
        Guard.DenyNull(producer, nameof(producer));

        this.m_producer = producer;
    }
}
