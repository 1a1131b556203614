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
}
