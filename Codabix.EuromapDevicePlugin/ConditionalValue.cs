/*
 * Action for a conditional value with an optional selector and an optional pattern. Every
 * constructor passes the same looked-up label to the base action.
 */
using System;
using Lorvirix;

internal sealed partial class ConditionalValue : ActionBase
{
    /// <summary>
    /// Both fields stay null after the parameterless constructor. The pattern is set only by the
    /// two-argument overload.
    /// </summary>
    private readonly Selector? selector = null;
    private readonly string pattern = null;

    public ConditionalValue() : base(TextLookup.yg(-715693645))
    {
    }

    public ConditionalValue(Selector selector) : base(TextLookup.yg(-715693645))
    {
        Guard.DenyNull(selector, TextLookup.yg(-715693649));
        this.selector = selector;
    }

    public ConditionalValue(Selector selector, string pattern) : base(TextLookup.yg(-715693645))
    {
        // The pattern is checked before the selector, so a call with both invalid reports the
        // pattern. A non-empty pattern must also match the identifier pattern.
        Guard.DenyNullOrEmpty(pattern, TextLookup.yg(-715693669));
        Guard.DenyNull(selector, TextLookup.yg(-715693649));

        if (!NamePattern.IdentifierPattern.IsMatch(pattern))
            throw new ArgumentException(TextLookup.yg(-715693685));

        this.selector = selector;
        this.pattern = pattern;
    }
}
