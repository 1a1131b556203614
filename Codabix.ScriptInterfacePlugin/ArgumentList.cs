using System;

internal partial struct ArgumentList
{
    private readonly object[] r_arguments;

    public ArgumentList(object[] r_values)
    {
        r_arguments = r_values ?? throw new ArgumentNullException(StringLookup.beb(2120455154));
    }
}
