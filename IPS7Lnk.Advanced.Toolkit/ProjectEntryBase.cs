/*
 * Abstract base for project store entries. Subclasses supply the size, name, hidden, locked and
 * deleted flags, modification time, string table and content as a sequence of byte chunks. The
 * base holds a private lock object, a property dictionary and two event handler fields for every
 * instance.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A base class for entries of a project store.
/// </summary>
[System.Reflection.Preserve]
internal abstract partial class ProjectEntryBase
{
    #region 私有字段

    /// <summary>
    /// Typed as IReadOnlyDictionary, so code cannot add entries through this field without casting
    /// back to Dictionary.
    /// </summary>
    private readonly IReadOnlyDictionary<string, object> properties;
    private readonly object syncRoot;
    private EventHandler changedHandler;
    private EventHandler removedHandler;

    #endregion

    #region 构造函数

    protected ProjectEntryBase()
    {
        // A private object gives each entry its own lock that outside code cannot also lock on.
        syncRoot = new object();
        properties = new Dictionary<string, object>();
    }

    #endregion

    #region 公开方法

    public abstract long GetSize();

    public abstract bool IsHidden();

    public abstract bool IsLocked();

    public abstract string GetName();

    public abstract DateTime GetModified();

    public abstract StringTable GetStringTable();

    public abstract IEnumerable<byte[]> GetChunks();

    public abstract bool IsDeleted();

    #endregion
}
