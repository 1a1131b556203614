internal sealed partial class NamedFault : ActionBase
{
    private readonly string name;

    public NamedFault(string name) : base(TextLookup.yg(-715686420))
    {
        // The name must be non-null and non-empty. Unlike request names, it is not matched against
        // the identifier pattern.
        Lorvirix.Guard.DenyNullOrEmpty(name, TextLookup.yg(-715686440));
        this.name = name;
    }
}
