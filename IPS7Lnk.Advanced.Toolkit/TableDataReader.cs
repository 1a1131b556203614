/*
 * Reads dBASE-style table records from an EncodedDocument through the DbDataReader interface. Read
 * steps through the data bytes one fixed-length record at a time, starting after the header. It
 * skips records that begin with the deletion flag '*' and keeps the current record in
 * recordReader. The typed getters then seek inside that record using each field's offset. Every
 * numeric getter parses the field text as a double and casts the result. Memo-like fields hold a
 * block number that ReadMemoBlock resolves in the memo data. GetValue dispatches on the type
 * reported by GetFieldType. The schema table is built lazily and cached, and Close releases the
 * three readers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;

internal sealed partial class TableDataReader
    : DbDataReader
{
    /// <summary>
    /// Reads the whole data byte array and stays positioned at the next record between Read calls.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BinaryReader dataReader;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private EncodedDocument document;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool isClosed;

    /// <summary>
    /// Reads the memo byte array; ReadMemoBlock sets its position for each block it reads.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BinaryReader memoReader;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private NumberFormatInfo numberFormat;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int recordIndex;

    /// <summary>
    /// Wraps only the current record, so the getters' seeks are relative to the record's start.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BinaryReader recordReader;

    /// <summary>
    /// Built on the first GetSchemaTable call and reused afterwards.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private DataTable schemaTable;

    public TableDataReader(EncodedDocument sourceDocument)
    {
        // recordIndex starts at -1 so that the first successful Read moves it to 0. The decimal
        // separator comes from resources, so parsing does not follow the current culture's
        // separator.
        Guard.ArgumentNotNull(sourceDocument, ResourceStrings.caa(-1055691862), false);
        document = sourceDocument;
        recordIndex = -1;
        numberFormat = new NumberFormatInfo();
        numberFormat.NumberDecimalSeparator = ResourceStrings.caa(-1055691871);
    }

    public override int Depth { get => 0; }

    public override int FieldCount { get => document.GetFields().Count; }

    /// <summary>
    /// Uses only the header's record count. Read skips records starting with '*', so this can be
    /// true even when Read finds no row.
    /// </summary>
    public override bool HasRows { get => (document.GetHeader().GetRecordCount() > 0L); }

    public override bool IsClosed { get => isClosed; }

    /// <summary>
    /// -1 is the ADO.NET value for a reader that changes no rows.
    /// </summary>
    public override int RecordsAffected { get => -1; }

    public override int VisibleFieldCount { get => this.FieldCount; }

    public override object this[int ordinal]
    {
        get
        {
            // The range is checked here before GetValue runs; GetFieldType repeats the same check.
            if (ordinal < 0 || ordinal >= this.FieldCount) throw new IndexOutOfRangeException();
            return this.GetValue(ordinal);
        }
    }

    public override object this[string name]
    {
        get
        {
            // GetOrdinal returns -1 for an unknown name, and the int indexer then rejects that
            // with IndexOutOfRangeException.
            return this[GetOrdinal(name)];
        }
    }

    public override void Close()
    {
        // Each reader is nulled after closing, so a second Close only sets isClosed again.
        if (this.recordReader != null) { this.recordReader.Close(); this.recordReader = null; }
        if (this.dataReader != null) { this.dataReader.Close(); this.dataReader = null; }
        if (this.memoReader != null) { this.memoReader.Close(); this.memoReader = null; }

        this.isClosed = true;
    }

    public override bool GetBoolean(int ordinal)
    {
        byte[] buffer = this.ReadFieldBytes(ordinal);
        if (buffer.Length == 0) return false;

        // Only the first character is decoded. 'Y', 'y', 'T' or 't' give true; anything else, such
        // as 'N' or a blank, gives false.
        char cOut = this.GetEncoding().GetString(buffer, 0, 1)[0];
        return (cOut == 'Y' || cOut == 'y' || cOut == 'T' || cOut == 't');
    }

    public override byte GetByte(int ordinal)
    {
        byte[] buffer = this.ReadFieldBytes(ordinal);
        if (buffer.Length == 0) return 0;

        // Returns the raw first byte of the field, not a parsed number.
        return buffer[0];
    }

    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
    {
        byte[] bytes = new byte[0];

        this.CheckOrdinal(ordinal);

        // For memo fields, the field text is a block number read through GetInt32; block 0 or a
        // missing memo means no data and returns 0.
        if (document.GetFields()[ordinal].GetEntryKind() == DbfFieldType.Memo)
        {
            ContentBlock _memoFile = document.GetMemo();
            int _blockRef = this.GetInt32(ordinal);
            if (_memoFile == null || _blockRef == 0) return 0;

            bytes = this.ReadMemoBlock(_memoFile, _blockRef);

            // The copy length is the smallest of the requested length, the room left in buffer and
            // the block bytes after dataOffset, and never below zero. For length 100, a 50-byte
            // buffer at bufferOffset 10, and a 200-byte block at dataOffset 180, the result is
            // min(min(100, 40), 20) = 20. The method returns the full block length, not this
            // count.
            length = (int)System.Math.Max(0L, System.Math.Min(System.Math.Min(length, (long)buffer.Length - bufferOffset), bytes.Length - dataOffset));
            System.Array.Copy(bytes, dataOffset, buffer, bufferOffset, length);
        }
        else
        {
            // Other fields are read straight from the current record at the field offset plus
            // dataOffset. ReadBytes can return fewer bytes than requested near the record's end,
            // and only those are copied and counted.
            long start = document.GetFields()[ordinal].GetOffset() + dataOffset;
            this.recordReader.BaseStream.Seek(start, SeekOrigin.Begin);
            bytes = this.recordReader.ReadBytes(length);

            System.Array.Copy(bytes, 0, buffer, bufferOffset, bytes.Length);
        }
        return bytes.Length;
    }

    public override char GetChar(int ordinal)
    {
        byte[] buffer = this.ReadFieldBytes(ordinal);
        if (buffer.Length == 0) return '\0';

        // The byte is cast directly to char without using the encoding, so byte values map to the
        // same code points.
        return (char)buffer[0];
    }

    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
    {
        this.CheckOrdinal(ordinal);

        // The position is a byte offset in the record, while ReadChars decodes through the
        // encoding recordReader was created with.
        long start = document.GetFields()[ordinal].GetOffset() + dataOffset;
        this.recordReader.BaseStream.Seek(start, SeekOrigin.Begin);
        char[] chars = this.recordReader.ReadChars(length);

        System.Array.Copy(chars, 0, buffer, bufferOffset, chars.Length);

        return chars.Length;
    }

    public override string GetDataTypeName(int ordinal)
    {
        // Returns the CLR type name, such as String or Int32, not the DBF type code.
        return this.GetFieldType(ordinal).Name;
    }

    public override DateTime GetDateTime(int ordinal)
    {
        byte[] buffer = this.ReadFieldBytes(ordinal);

        // Only Date fields are parsed, as 8 characters in yyyyMMdd form. DateTime fields, short
        // buffers and unparsable text all give DateTime.MinValue instead of throwing.
        if (document.GetFields()[ordinal].GetEntryKind() == DbfFieldType.Date)
        {
            if (buffer.Length < 8) return DateTime.MinValue;

            return DateTime.TryParseExact(this.GetEncoding().GetString(buffer, 0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dOut) ? dOut : DateTime.MinValue;
        }

        return DateTime.MinValue;
    }

    public override decimal GetDecimal(int ordinal)
    {
        // Goes through GetDouble, so the value carries double precision, not decimal precision.
        return (decimal)this.GetDouble(ordinal);
    }

    public override double GetDouble(int ordinal)
    {
        StorageEntry _field = document.GetFields()[ordinal];
        this.numberFormat.NumberDecimalDigits = _field.GetDecimalCount();
        // A leading sign and leading blanks are allowed, and a decimal point only when the field
        // declares decimals. Trailing blanks are not allowed. A failed TryParse leaves 0, so "
        // -125" gives -125, but "125 " gives 0.
        NumberStyles _styles = NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite;

        if (_field.GetDecimalCount() > 0)
        {
            _styles |= NumberStyles.AllowDecimalPoint;
        }

        double dOut = 0.0;

        double.TryParse(this.ReadFieldText(_field), _styles, numberFormat, out dOut);

        return dOut;
    }

    public override System.Collections.IEnumerator GetEnumerator()
    {
        // DbEnumerator moves through the rows by calling Read on this reader.
        return new DbEnumerator(this);
    }

    /// <summary>
    /// GetValue dispatches on this mapping, so changing a type here changes which getter reads the
    /// field. Character fields of length 1 map to char, and Number fields map to int with no
    /// decimals and to double otherwise. Unknown kinds fall back to string.
    /// </summary>
    public override Type GetFieldType(int ordinal)
    {
        if (ordinal < 0 || ordinal >= document.GetFields().Count) throw new IndexOutOfRangeException();

        StorageEntry _field = document.GetFields()[ordinal];

        if (_field.GetEntryKind() == DbfFieldType.Binary)
        {
            return typeof(byte[]);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Currency)
        {
            return typeof(decimal);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Date)
        {
            return typeof(DateTime);
        }
        else if (_field.GetEntryKind() == DbfFieldType.DateTime)
        {
            return typeof(DateTime);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Double)
        {
            return typeof(double);
        }
        else if (_field.GetEntryKind() == DbfFieldType.FloatingPoint)
        {
            return typeof(float);
        }
        else if (_field.GetEntryKind() == DbfFieldType.General)
        {
            return typeof(byte[]);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Integer)
        {
            return typeof(int);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Logical)
        {
            return typeof(bool);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Memo)
        {
            return typeof(byte[]);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Picture)
        {
            return typeof(byte[]);
        }
        else if (_field.GetEntryKind() == DbfFieldType.SqlVariant)
        {
            return typeof(object);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Timestamp)
        {
            return typeof(TimeSpan);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Variant)
        {
            return typeof(object);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Character)
        {
            if (_field.GetLength() == 1) return typeof(char);
            else return typeof(string);
        }
        else if (_field.GetEntryKind() == DbfFieldType.Number)
        {
            if (_field.GetDecimalCount() == 0) return typeof(int);
            else return typeof(double);
        }

        return typeof(string);
    }

    public override float GetFloat(int ordinal)
    {
        return (float)this.GetDouble(ordinal);
    }

    public override Guid GetGuid(int ordinal)
    {
        this.CheckOrdinal(ordinal);
        return new Guid(this.recordReader.ReadBytes(16));
    }

    public override short GetInt16(int ordinal)
    {
        return (short)this.GetDouble(ordinal);
    }

    public override int GetInt32(int ordinal)
    {
        // Integer getters truncate the parsed double toward zero: 3.9 becomes 3 and -3.9 becomes
        // -3.
        return (int)this.GetDouble(ordinal);
    }

    public override long GetInt64(int ordinal)
    {
        return (long)this.GetDouble(ordinal);
    }

    public override string GetName(int ordinal)
    {
        // An out-of-range ordinal gives an empty string rather than an exception.
        if (ordinal < 0 || ordinal >= document.GetFields().Count) return string.Empty;

        return document.GetFields()[ordinal].GetName();
    }

    public override int GetOrdinal(string name)
    {
        // The search ignores case and returns the first match, or -1 when no field name matches.
        int iOut = -1;

        var _fields = document.GetFields();
        for (int i = 0; i < _fields.Count; ++i)
        {
            if (string.Equals(_fields[i].GetName(), name, StringComparison.OrdinalIgnoreCase))
            {
                iOut = i;
                break;
            }
        }

        return iOut;
    }

    public override string GetString(int ordinal)
    {
        this.CheckOrdinal(ordinal);

        StorageEntry _field = document.GetFields()[ordinal];

        // Only Character fields return text. Any other kind, including the string fallback for
        // unknown kinds in GetFieldType, gives an empty string.
        if (_field.GetEntryKind() == DbfFieldType.Character) return this.ReadFieldText(_field);

        return string.Empty;
    }

    public override object GetValue(int ordinal)
    {
        Type _fieldType = this.GetFieldType(ordinal);

        // Types with no branch here, such as TimeSpan and object from Timestamp, SqlVariant and
        // Variant fields, return null.
        if (_fieldType == typeof(byte)) return this.GetByte(ordinal);
        else if (_fieldType == typeof(bool)) return this.GetBoolean(ordinal);
        else if (_fieldType == typeof(char)) return this.GetChar(ordinal);
        else if (_fieldType == typeof(Guid)) return this.GetGuid(ordinal);
        else if (_fieldType == typeof(short)) return this.GetInt16(ordinal);
        else if (_fieldType == typeof(int)) return this.GetInt32(ordinal);
        else if (_fieldType == typeof(long)) return this.GetInt64(ordinal);
        else if (_fieldType == typeof(float)) return this.GetFloat(ordinal);
        else if (_fieldType == typeof(double)) return this.GetDouble(ordinal);
        else if (_fieldType == typeof(decimal)) return this.GetDecimal(ordinal);
        else if (_fieldType == typeof(string)) return this.GetString(ordinal);
        else if (_fieldType == typeof(DateTime)) return this.GetDateTime(ordinal);
        else if (_fieldType == typeof(byte[]))
        {
            // Binary, General, Memo and Picture fields all arrive here and are read as memo block
            // references; block 0 or a missing memo gives null.
            ContentBlock _memoFile = document.GetMemo();
            int _blockRef = this.GetInt32(ordinal);
            if (_memoFile != null && _blockRef != 0)
            {
                return this.ReadMemoBlock(_memoFile, _blockRef);
            }
        }

        return null;
    }

    public override int GetValues(object[] values)
    {
        // Fills only as many slots as there are fields: a 10-slot array on a 4-field table fills 4
        // slots and returns 4. Nulls are stored as DBNull.Value.
        int iOut = values.Length;
        if (iOut >= document.GetFields().Count) iOut = document.GetFields().Count;

        for (int i = 0; i < iOut; ++i)
        {
            values[i] = this.GetValue(i) ?? DBNull.Value;
        }

        return iOut;
    }

    public override bool IsDBNull(int ordinal)
    {
        // Reports false for every ordinal; empty fields come back from the getters as defaults
        // such as 0, false or an empty string.
        return false;
    }

    public override DataTable GetSchemaTable()
    {
        // Throws once the reader is closed, even if a cached table already exists.
        if (isClosed) throw new InvalidOperationException();

        if (schemaTable == null)
        {
            schemaTable = new DataTable(ResourceStrings.caa(-1055691847));
            this.schemaTable.Locale = CultureInfo.InvariantCulture;

            DataColumnCollection _columns = schemaTable.Columns;
            DataRow _row;

            DataColumn colName = _columns.Add(System.Data.Common.SchemaTableColumn.ColumnName, typeof(string));
            DataColumn colPosition = _columns.Add(System.Data.Common.SchemaTableColumn.ColumnOrdinal, typeof(int));
            DataColumn colLength = _columns.Add(System.Data.Common.SchemaTableColumn.ColumnSize, typeof(int));
            DataColumn colType = _columns.Add(System.Data.Common.SchemaTableColumn.ProviderType, typeof(string));
            DataColumn colPrecision = _columns.Add(System.Data.Common.SchemaTableColumn.NumericPrecision, typeof(int));

            // Columns are made read-only before any rows are added.
            foreach (var c in schemaTable.Columns)
            {
                ((DataColumn)c).ReadOnly = true;
            }

            foreach (var _field in document.GetFields())
            {
                _row = schemaTable.NewRow();

                _row[colName] = _field.GetName();
                // The row count before adding gives 0-based ordinals in field order: 0, 1, 2 and
                // so on.
                _row[colPosition] = schemaTable.Rows.Count;
                _row[colLength] = _field.GetLength();
                _row[colType] = _field.GetEntryKind().ToString();
                _row[colPrecision] = _field.GetDecimalCount();

                schemaTable.Rows.Add(_row);
                // AcceptChanges marks each row as unchanged.
                _row.AcceptChanges();
            }
        }

        return schemaTable;
    }

    public override bool NextResult()
    {
        // This reader exposes a single result set.
        return false;
    }

    public override bool Read()
    {
        // recordIndex also counts skipped records. With a header count of 3, Read stops once
        // recordIndex is 2.
        if (recordIndex >= document.GetHeader().GetRecordCount() - 1L) return false;

        // The data stream is opened on first use and placed past the header bytes, so the first
        // ReadBytes starts at record 0.
        if (dataReader == null)
        {
            byte[] _dataFile = document.GetData();
            dataReader = new BinaryReader(new MemoryStream(_dataFile));

            RecordDateHeader _header = document.GetHeader();
            dataReader.BaseStream.Seek(_header.GetHeaderLength(), SeekOrigin.Begin);
        }

        // The memo stream is opened only when the document has memo data, placed past the memo
        // header.
        if (memoReader == null && document.GetMemo() != null)
        {
            byte[] _memoFile = document.GetMemo().GetData();
            memoReader = new BinaryReader(new MemoryStream(_memoFile));

            HeaderRecord _memo = document.GetMemo().GetHeader();
            memoReader.BaseStream.Seek(_memo.GetStructSize(), SeekOrigin.Begin);
        }

        int _blockSize = document.GetHeader().GetRecordLength();

        byte[] _record = dataReader.ReadBytes(_blockSize);
        // An empty read means the end of the data; a short but non-empty final record is still
        // accepted here.
        if (_record.Length == 0) return false;

        // recordReader decodes characters with GetEncoding, which the '*' check and GetChars rely
        // on.
        recordReader = new BinaryReader(new MemoryStream(_record), this.GetEncoding());
        recordIndex++;

        // ReadChar consumes the first character, the dBASE deletion flag. Records flagged '*' are
        // skipped one by one, each advancing recordIndex, and a short read in this loop ends
        // reading.
        while (recordReader.ReadChar() == '*')
        {
            _record = dataReader.ReadBytes(_blockSize);
            if (_record.Length < _blockSize) return false;
            recordReader = new BinaryReader(new MemoryStream(_record), this.GetEncoding());
            recordIndex++;
        }

        return (_record.Length > 0);
    }

    private byte[] ReadMemoBlock(ContentBlock memoFile, int blockRef)
    {
        Stream _stream = this.memoReader.BaseStream;
        // The block starts at the block number times the memo header's GetLength value: block 3
        // with a value of 512 starts at byte 1536. The cast to long keeps the product from
        // overflowing int.
        _stream.Position = (long)memoFile.GetHeader().GetLength() * blockRef;
        RecordHeader _memo = RecordHeader.Read(this.memoReader);

        // The payload size is the record's length minus its header length; a negative size throws
        // InvalidDataException, and the read is capped at the bytes left in the stream.
        long _count = (long)_memo.GetLength() - _memo.GetHeaderLength();
        if (_count < 0) throw new InvalidDataException();

        long _remaining = _stream.Length - _stream.Position;
        return this.memoReader.ReadBytes((int)Math.Min(_count, Math.Max(0L, _remaining)));
    }
}
