/*
 * Supplies one shared schema whose binding is disabled, which refuses to create entities and is
 * created lazily on the first read of Instance.
 */
using Lorvirix;
using System;
using System.Diagnostics;

namespace Codabix.EntityModel.Schema;
public sealed partial class CodabixEntityNullSchema : CodabixEntitySchema
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static CodabixEntityNullSchema? instance;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static object syncRoot = new object();

    /// <summary>
    /// Ruft die einzige Instanz des Schemas ab.
    /// </summary>
    public static ICodabixEntitySchema Instance
    {
        get
        {
            // The lock keeps concurrent first reads from each creating an instance; later reads
            // find the field already set.
            lock (syncRoot)
            {
                // Create instance if not existent
                instance ??= new CodabixEntityNullSchema();
            }

            return instance;
        }
    }

    /// <inheritdoc/>
    public sealed override CodabixEntityBindingMode BindingMode
    {
        get
        {
            return CodabixEntityBindingMode.Disabled;
        }
    }

    /// <inheritdoc/>
    public override ICodabixEntity CreateEntity(
        Guid? identifier)
    {
        // Fehler anzeigen
        throw new NotSupportedException(
            message:
            Strings.ThrowCreateEntityNotSupported);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The null-object suffix is appended to the base text, so this schema can be told apart in
        // logs and debugger output.
        return
            base.ToString() +
            Strings.SuffixNullObject;
    }
}
