/// <summary>
/// Represents a data block of a program.
/// </summary>
internal sealed partial class ProgramDataBlock : AbstractBlock
{
    #region 私有字段

    /// <summary>
    /// A new, empty collection is created for each data block in the constructor.
    /// </summary>
    private PlcItemCollection items;
    private int parentId;
    private string name;
    private int type;
    private int flags;
    private int offset;
    private int length;
    private int start;
    private int end;
    private int count;
    private int size;
    private int extra;
    private int checksum;

    #endregion

    #region 构造函数

    /// <summary>
    /// All twelve integers after the id are stored without range checks, so any relation between
    /// start, end, offset and length has to be enforced by the caller.
    /// </summary>
    public ProgramDataBlock(int id, int parentId, string name, int type, int flags, int offset, int length, int start, int end, int count, int size, int extra, int checksum)
        : base(id)
    {
        this.parentId = parentId;
        this.name = name;
        this.type = type;
        this.flags = flags;
        this.offset = offset;
        this.length = length;
        this.start = start;
        this.end = end;
        this.count = count;
        this.size = size;
        this.extra = extra;
        this.checksum = checksum;
        // Created after the other fields are set, so the collection is never null on a constructed
        // block.
        items = new PlcItemCollection();
    }

    #endregion

    #region 公开方法

    public override string ToString()
    {
        // Uses the same resource format key as SymbolicBlock.ToString: the name, then the number
        // from the base class's GetNumber.
        return string.Format(ResourceStrings.GetString(-1055692118), name, GetNumber());
    }

    #endregion
}
