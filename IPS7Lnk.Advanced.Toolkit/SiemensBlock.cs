/// <summary>
/// Represents a program block of a SIMATIC PLC project.
/// </summary>
internal sealed partial class SiemensBlock : AbstractBlock, IProjectComponents
{
    #region 私有字段

    private ProgramDataBlock[] dataBlocks;
    private NamedValueBase owner;
    private NullEntry nullEntry;

    #endregion

    #region 构造函数

    public SiemensBlock(int id, NamedValueBase owner)
        : base(id, PlcDeviceType.Program)
    {
        // A null owner is rejected before anything is stored, so owner is never null on a
        // constructed block.
        Guard.ArgumentNotNull(owner, ResourceStrings.GetString(-1055692324), false);
        this.owner = owner;
    }

    #endregion

    #region 公开方法

    public override string ToString()
    {
        // Adds no formatting of its own and returns the base class text.
        return base.ToString();
    }

    #endregion
}
