/*
 * Action named NameAction carrying a text that must not be null or empty.
 */
using Lorvirix;

internal sealed partial class NameAction : ActionBase
{
    private readonly string m_text;

    public NameAction(string text)
        : base("NameAction")
    {
        Guard.DenyNullOrEmpty(text, nameof(text));

        this.m_text = text;
    }
}
