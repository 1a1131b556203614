/*
 * Base for named actions: Evaluate produces a string from an EvaluationContext, and the name must
 * be non-empty.
 */
using Lorvirix;

internal abstract partial class ActionBase
{
    private readonly string m_name;

    public abstract string Evaluate(EvaluationContext context);

    protected ActionBase(string name)
    {
        Guard.DenyNullOrEmpty(name, nameof(name));

        this.m_name = name;
    }
}
