using System;
using System.Collections;
using System.Collections.Generic;
using Codabix;
using Codabix.EntityModel;

/// <summary>
/// The plugin's entity resources (display names come from the entity attributes).
/// </summary>
internal static class Resources
{
}

/// <summary>
/// Cells of a sheet or a range; a cell entity is itself the collection of its sub cells.
/// </summary>
[CodabixEntity(KeyType = CodabixEntityKeyType.Name)]
internal class CellCollection : CodabixEntityObjectCollection<CellEntity>
{
    public CellCollection()
    {
    }

    protected CellCollection(Guid id) : base(id)
    {
    }
}

[CodabixEntity(KeyType = CodabixEntityKeyType.Name)]
internal sealed class ExcelSheetCollection : CodabixEntityObjectCollection<ExcelSheetEntity>
{
}

[CodabixEntity(KeyType = CodabixEntityKeyType.Name)]
internal sealed class MergedRegionCollection : CodabixEntityObjectCollection<ExcelRangeEntity>
{
}

/// <summary>
/// Whether a range's cells are read from or written to the workbook.
/// </summary>
[CodabixType(Name = "ExcelRangeType", DisplayName = "Excel Range Type")]
internal enum ValueKind
{
    [CodabixTypeValue(Name = "Read", DisplayName = "Read")]
    Read,
    [CodabixTypeValue(Name = "Write", DisplayName = "Write")]
    Write
}

internal enum WriteMode
{
    Read,
    Write
}

/// <summary>
/// The export's state: the workbook last loaded and the file it came from.
/// </summary>
internal sealed class ExportState
{
    public string? FileName;
}

/// <summary>
/// Converts between column letters and column numbers.
/// </summary>
internal static class ExcelConverter
{
    /// <summary>
    /// The zero-based index of the column letters ("A" = 0, "AA" = 26).
    /// </summary>
    public static long GetColumnIndex(string letters)
    {
        long index = 0;
        foreach (char c in letters.ToUpperInvariant())
        {
            index = index * 26 + (c - 'A' + 1);
        }
        return index - 1;
    }

    /// <summary>
    /// The letters of the one-based column number (1 = "A").
    /// </summary>
    public static string GetColumnLetter(long number)
    {
        string letters = string.Empty;
        while (number > 0)
        {
            long rest = (number - 1) % 26;
            letters = (char)('A' + rest) + letters;
            number = (number - 1) / 26;
        }
        return letters;
    }
}

internal static class EntityHelper
{
    /// <summary>
    /// Loads the collection and each of its entities.
    /// </summary>
    public static void LoadAll(IEnumerable entities)
    {
        (entities as CodabixEntity)?.Load();
        foreach (CodabixEntity entity in entities)
        {
            entity.Load();
        }
    }
}

/// <summary>
/// The assembly's string table: the argument names of the guards and the members of a range the readers and writers load.
/// </summary>
internal static class StringCache
{
    public static string Get(int id) => id switch
    {
        417939760 => "nodeService",
        417939750 => "provider",
        417939724 => "exporter",
        417939907 => "WriteIndex",
        417939850 => "ReadIndex",
        417939962 => "ColumnOffset",
        417939945 => "RowOffset",
        417939929 => "Type",
        417939924 => "Area",
        _ => throw new ArgumentOutOfRangeException(nameof(id))
    };
}

internal sealed partial class ExcelRangeEntity
{
    /// <summary>
    /// Keeps the cell nodes in the order of the area (they are created in that order).
    /// </summary>
    private static void Order(List<ICodabixNode> nodes, ICodabixNodeLock locked)
    {
        for (int i = nodes.Count - 2; i >= 0; i--)
        {
            locked.MoveNodes(new[] { nodes[i] }, nodes[i + 1]);
        }
    }
}
