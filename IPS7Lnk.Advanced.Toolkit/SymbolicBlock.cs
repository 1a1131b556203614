/// <summary>
/// Represents a block with a symbolic name.
/// </summary>
internal sealed partial class SymbolicBlock : AbstractBlock
{
    #region 私有字段

    private LogEntryCollection items;
    /// <summary>
    /// Receives this block as its owner, unlike otherItems, which is created with no owner.
    /// </summary>
    private OwnedItemCollection ownedItems;
    private int size;
    private string name;
    private TableEntryCollection tableEntries;
    /// <summary>
    /// Not set by the constructor, so it stays null until other code assigns it; components is the
    /// same.
    /// </summary>
    private SymbolicBlock parent;
    private IProjectComponents components;
    private TagCollection tags;
    private OwnedItemCollection otherItems;
    private NamedValueCollection entries;
    private int offset;
    private int length;
    private int number;
    private PlcDeviceType subType;

    #endregion

    #region 构造函数

    /// <summary>
    /// The size, offset and length are stored as given, with no range checks.
    /// </summary>
    public SymbolicBlock(int id, PlcDeviceType type, int number, PlcDeviceType subType, string name, int size, int offset, int length)
        : base(id, type)
    {
        this.number = number;
        this.subType = subType;
        this.name = name;
        this.size = size;
        this.offset = offset;
        this.length = length;
        ownedItems = new OwnedItemCollection(this);
        tags = new TagCollection();
        otherItems = new OwnedItemCollection();
        items = new LogEntryCollection();
        entries = new NamedValueCollection();
        // Each block gets its own empty collections, so none are null and none are shared between
        // blocks.
        tableEntries = new TableEntryCollection();
    }

    #endregion

    #region 公开方法

    public override string ToString()
    {
        // Shows the symbolic name and the number from the base class's GetNumber, not the number
        // field.
        return string.Format(ResourceStrings.GetString(-1055692118), name, GetNumber());
    }

    #endregion
}
