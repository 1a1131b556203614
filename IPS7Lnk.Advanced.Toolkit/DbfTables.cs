using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IPS7Lnk.Advanced.ProjectModel;

// The dBase tables of a STEP 7 project (a .dbf file, its memo file beside it): the parts TableDataReader reads with.
internal sealed partial class EncodedDocument
{
    // the records of the table, its fields, its header, its memo file and text encoding
    public byte[] GetData() => data;

    public System.Collections.ObjectModel.ReadOnlyCollection<StorageEntry> GetFields() => entries;

    public RecordDateHeader GetHeader() => header;

    public ContentBlock GetMemo() => content;

    public Encoding GetEncoding() => encoding;

    public static EncodedDocument Read(byte[] data, byte[] memo, Encoding encoding)
    {
        using BinaryReader reader = new BinaryReader(new MemoryStream(data));
        RecordDateHeader header = RecordDateHeader.Read(reader);
        if (header == null)
        {
            throw new InvalidDataException();
        }
        List<StorageEntry> entries = new List<StorageEntry>();
        // the field descriptors follow the header up to the terminator (0x0D) before the records
        while (reader.BaseStream.Position + 32 <= header.GetHeaderLength() && data[reader.BaseStream.Position] != 0x0D)
        {
            entries.Add(StorageEntry.Read(reader));
        }
        EncodedDocument document = new EncodedDocument(data, encoding, header, entries);
        if (memo != null)
        {
            document.content = ContentBlock.Read(memo, encoding);
        }
        return document;
    }
}

internal sealed partial class ContentBlock
{
    public byte[] GetData() => data;

    public HeaderRecord GetHeader() => header;

    public static ContentBlock Read(byte[] data, Encoding encoding)
    {
        return new ContentBlock(data, encoding, HeaderRecord.Read(data));
    }
}

// The header of a memo file: its block size (dBase III files have blocks of 512 bytes; FoxPro files name their own,
// big-endian, at bytes 6-7) and the size of the header itself (the first block).
internal sealed class HeaderRecord
{
    private readonly int blockLength;

    private HeaderRecord(int blockLength)
    {
        this.blockLength = blockLength;
    }

    public int GetLength() => blockLength;

    public int GetStructSize() => blockLength;

    public static HeaderRecord Read(byte[] data)
    {
        int length = data.Length >= 8 ? (data[6] << 8) | data[7] : 0;
        return new HeaderRecord(length > 0 ? length : 512);
    }
}

internal sealed partial class TableDataReader
{
    private Encoding GetEncoding() => document.GetEncoding();

    // the text of a field in the current record
    private string ReadFieldText(StorageEntry field)
    {
        return GetEncoding().GetString(ReadField(field)).Trim();
    }

    // the bytes of a field in the current record
    private byte[] ReadFieldBytes(int ordinal)
    {
        CheckOrdinal(ordinal);
        return ReadField(document.GetFields()[ordinal]);
    }

    // checks the ordinal and the current record
    private void CheckOrdinal(int ordinal)
    {
        if (ordinal < 0 || ordinal >= FieldCount)
        {
            throw new IndexOutOfRangeException();
        }
        if (recordReader == null)
        {
            throw new InvalidOperationException();
        }
    }

    private byte[] ReadField(StorageEntry field)
    {
        recordReader.BaseStream.Seek(field.GetOffset(), SeekOrigin.Begin);
        return recordReader.ReadBytes(field.GetLength());
    }
}

internal abstract partial class SiemensStoreFileBase : SiemensProjectStoreFile
{
    protected SiemensStoreFileBase(ProjectStoreDirectoryBase directory, string name, PlcProjectFormat format)
        : base(directory, name, format)
    {
    }

    public virtual void Unload()
    {
    }

    // the file as a dBase table (its memo file, a .dbt beside it, when there is one)
    protected bool TryReadTable(out TableDataReader reader)
    {
        reader = null;
        if (Storage == null || !Storage.TryOpen(IPS7Lnk.Advanced.ProjectModel.Storage.PlcProjectStorageMode.Read, out Stream stream))
        {
            return false;
        }
        byte[] data = ReadAll(stream);
        byte[] memo = null;
        var memoStorage = Directory?.Storage?.Item(Path.ChangeExtension(Name, ResourceStrings.GetString(-1055691532)), IPS7Lnk.Advanced.ProjectModel.Storage.PlcProjectStorageType.File);
        if (memoStorage != null && memoStorage.Exists && memoStorage.TryOpen(IPS7Lnk.Advanced.ProjectModel.Storage.PlcProjectStorageMode.Read, out Stream memoStream))
        {
            memo = ReadAll(memoStream);
        }
        reader = new TableDataReader(EncodedDocument.Read(data, memo, Encoding));
        return true;
    }

    protected bool TryOpenReader(out TableDataReader reader) => TryReadTable(out reader);

    private static byte[] ReadAll(Stream stream)
    {
        using (stream)
        using (MemoryStream buffer = new MemoryStream())
        {
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }
    }
}
