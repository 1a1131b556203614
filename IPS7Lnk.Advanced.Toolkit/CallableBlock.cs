/// <summary>
/// Represents a block that can be called by other blocks.
/// </summary>
internal sealed partial class CallableBlock : AbstractBlock
{
    #region 私有字段

    private StoreItemCollection items;
    /// <summary>
    /// Kept as the raw integer given to the constructor, with no check or decoding.
    /// </summary>
    private int attributes;
    private ModuleInfoCollection modules;
    private BlockType blockType;

    #endregion

    #region 构造函数

    public CallableBlock(int id, BlockType blockType, int attributes)
        : base(id)
    {
        this.blockType = blockType;
        this.attributes = attributes;
        // Each block gets its own empty item and module collections; none are shared between
        // instances.
        items = new StoreItemCollection();
        modules = new ModuleInfoCollection();
    }

    #endregion

    #region 公开方法

    public override string ToString()
    {
        // Combines the stored block type with GetNumber and GetSize from the base class in one
        // resource format string.
        return string.Format(ResourceStrings.GetString(-1055692165), blockType, GetNumber(), GetSize());
    }

    #endregion
}
