using Lorvirix;

/// <summary>
/// Holds a list of names.
/// </summary>
internal sealed partial class NameList
{
    private readonly string[] names;

    public NameList(params string[] names)
    {
        Guard.DenyNull(names, nameof(names));

        this.names = names;
    }
}
