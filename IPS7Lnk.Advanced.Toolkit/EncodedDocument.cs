/*
 * Holds the raw bytes of a document with the encoding, header and storage entries that belong to
 * it. The constructor is private, so instances can only be made from inside the class. Every
 * argument is checked for null before any field is set. The content field is not set here and
 * stays null until other code assigns it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

/// <summary>
/// Represents an encoded document together with its header and storage entries.
/// </summary>
internal sealed partial class EncodedDocument
{
    #region 私有字段

    private readonly ReadOnlyCollection<StorageEntry> entries;
    /// <summary>
    /// The caller's array is stored as a reference, so later changes to that array show through
    /// this field.
    /// </summary>
    private readonly byte[] data;
    private readonly Encoding encoding;
    private readonly RecordDateHeader header;
    private ContentBlock content;

    #endregion

    #region 构造函数

    private EncodedDocument(byte[] data, Encoding encoding, RecordDateHeader header, IList<StorageEntry> entries)
    {
        Guard.ArgumentNotNull(data, ResourceStrings.GetString(-1055687355), false);
        Guard.ArgumentNotNull(encoding, ResourceStrings.GetString(-1055691565), false);
        Guard.ArgumentNotNull(header, ResourceStrings.GetString(-1055691998), false);
        Guard.ArgumentNotNull(entries, ResourceStrings.GetString(-1055691977), false);

        this.data = data;
        this.encoding = encoding;
        this.header = header;
        // ReadOnlyCollection wraps the caller's list without copying it, so the caller can still
        // change it, but code using this field cannot.
        this.entries = new ReadOnlyCollection<StorageEntry>(entries);
    }

    #endregion
}
