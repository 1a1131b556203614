internal struct BoundParameter
{
    private readonly object nonNullValue;
    private readonly string filePath;
    private readonly long? ticks;
    private readonly bool dummy;

    public BoundParameter(object obj, string filePath)
    {
        this.nonNullValue = obj;
        this.filePath = filePath;
        this.ticks = null;
        this.dummy = false;
    }

    public BoundParameter(object obj, string filePath, long? ticks) : this(obj, filePath)
    {
        this.dummy = true;
        this.ticks = ticks;
    }

    /// <summary>Gets the value of the option.</summary>
    public object GetValue() => this.nonNullValue;

    /// <summary>Gets the display text of the option.</summary>
    public string GetText() => this.filePath;

    /// <summary>Returns whether the option carries a condition (made with the three-argument constructor).</summary>
    public bool HasCondition() => this.dummy;

    /// <summary>Gets the condition of the option.</summary>
    public long? GetCondition() => this.ticks;
}
