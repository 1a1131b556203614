/*
 * Holds the fixed settings of a history service catalog entry: a name, a path, a callback, a
 * license context, an opaque state object and an enabled flag, all checked and assigned once in
 * the private constructor.
 */
using System;

internal sealed partial class HistoryServiceCatalog : CodabixServiceProviderBase
{
    private readonly string path;
    private readonly string name;
    private readonly Action callback;
    private readonly LicenseManager context;
    private readonly object state;
    private readonly bool isEnabled;

    private HistoryServiceCatalog(string name, string path, Action callback, LicenseManager context, object state, bool isEnabled)
    {
        // Name and path must be non-empty and context non-null; callback and state are stored
        // without checks and may be null.
        Lorvirix.Guard.DenyNullOrEmpty(name, StringTable.GetString2(-1202380777));
        Lorvirix.Guard.DenyNullOrEmpty(path, StringTable.GetString2(-1202380759));
        Lorvirix.Guard.DenyNull(context, StringTable.GetString2(-1202380605), false);

        this.name = name;
        this.path = path;
        this.callback = callback;
        this.context = context;
        this.state = state;
        this.isEnabled = isEnabled;
    }
}
