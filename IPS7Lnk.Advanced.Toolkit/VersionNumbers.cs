/// <summary>
/// Represents a version made of three numbers.
/// </summary>
internal sealed partial class VersionNumbers
{
    #region 私有字段

    /// <summary>
    /// Declared in a different order from the constructor arguments, which take major, minor,
    /// revision.
    /// </summary>
    private int minor;
    private int major;
    private int revision;

    #endregion

    #region 构造函数

    public VersionNumbers(int major, int minor, int revision)
    {
        this.major = major;
        this.minor = minor;
        this.revision = revision;
    }

    #endregion

    #region 公开方法

    public override string ToString()
    {
        // Passes major, minor and revision as arguments 0, 1 and 2 of the resource format string.
        return string.Format(ResourceStrings.GetString(-1055692725), major, minor, revision);
    }

    #endregion
}
