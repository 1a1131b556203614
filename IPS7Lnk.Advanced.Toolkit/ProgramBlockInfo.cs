/*
 * Holds the metadata of one stored program block: id, owner, block type, number, name, author,
 * version, creation and modification times, and three byte arrays of block data. Every value is
 * taken from the constructor unchanged. ToString shows only the block type and the number returned
 * by GetBlockNumber.
 */
using System;

/// <summary>
/// Describes a program block stored in a project.
/// </summary>
internal sealed partial class ProgramBlockInfo
{
    #region 私有字段

    /// <summary>
    /// The three byte arrays keep the caller's array references, so changes the caller makes later
    /// show up here.
    /// </summary>
    private byte[] rawData;
    private string author;
    private byte[] localData;
    private ProjectOwner owner;
    private DateTime created;
    private DateTime modified;
    private byte[] interfaceData;
    private string name;
    private int number;
    private int id;
    private BlockType blockType;
    private Version version;

    #endregion

    #region 构造函数

    /// <summary>
    /// No argument is checked; nulls for the name, author, version or arrays are stored as given.
    /// </summary>
    public ProgramBlockInfo(int id, ProjectOwner owner, BlockType blockType, int number, string name, string author, Version version, DateTime created, DateTime modified, byte[] rawData, byte[] interfaceData, byte[] localData)
    {
        this.id = id;
        this.owner = owner;
        this.blockType = blockType;
        this.number = number;
        this.name = name;
        this.author = author;
        this.version = version;
        this.created = created;
        this.modified = modified;
        this.rawData = rawData;
        this.interfaceData = interfaceData;
        this.localData = localData;
    }

    #endregion

    #region 公开方法

    public override string ToString()
    {
        // Uses GetBlockNumber rather than the number field directly.
        return string.Format(ResourceStrings.GetString(-1055692289), blockType, GetBlockNumber());
    }

    #endregion
}
