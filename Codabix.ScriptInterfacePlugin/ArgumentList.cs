/*
 * Wraps a script call's raw argument array and rejects a null array when constructed.
 */
using System;

internal partial struct ArgumentList
{
    private readonly object[] arguments;

    public ArgumentList(object[] values)
    {
        arguments = values ?? throw new ArgumentNullException(StringLookup.beb(2120455154));
    }
}
