internal sealed partial class ConditionRequest : BaseRequest
{
    private readonly ConditionalValue condition;

    /// <summary>
    /// Each overload validates the name in the base constructor first. It then builds a condition
    /// with no selector, with a selector, or with a selector and a pattern.
    /// </summary>
    public ConditionRequest(string name) : base(name) => this.condition = new ConditionalValue();
    public ConditionRequest(string name, Selector selector) : base(name) => this.condition = new ConditionalValue(selector);
    public ConditionRequest(string name, Selector selector, string pattern) : base(name) => this.condition = new ConditionalValue(selector, pattern);
}
