/*
 * Base for named requests. The constructor validates the name. Subclasses supply a name pattern
 * and an Execute step that takes an item list and an execution context, while the base keeps an
 * optional item factory, a completion action, a source and a result.
 */
using System;

internal abstract partial class BaseRequest
{
    private Func<ReadOnlyItemList2> itemsFactory = null;
    private Action completed = null;

    private readonly string name = null;

    private CsvSource source = null;
    private OperationResult result = null;

    protected internal abstract NamePattern GetNamePattern();
    protected internal abstract void Execute(ReadOnlyItemList2 items, ExecutionContext context);

    public BaseRequest(string name)
    {
        Lorvirix.Guard.DenyNullOrEmpty(name, TextLookup.yg(-715693788));

        // The guard rejects a null or empty name first. Any other name must also match the
        // identifier pattern, or ArgumentException is thrown.
        if (!NamePattern.IdentifierPattern.IsMatch(name))
            throw new ArgumentException(TextLookup.yg(-715686837));

        this.name = name;
    }
}
