/// <summary>
/// Represents a condition node that compares against a single value.
/// </summary>
internal sealed partial class OptionalValueNode : IMatchable
{
    #region 私有字段

    /// <summary>
    /// Chooses one of two resource prefixes in ToString.
    /// </summary>
    private bool negated;
    /// <summary>
    /// Chooses which opening resource string wraps the text; both choices end with the same closing
    /// string.
    /// </summary>
    private bool enclosed;
    private object value;

    #endregion

    #region 构造函数

    public OptionalValueNode(object value)
    {
        this.value = value;
    }

    #endregion

    #region 公开方法

    public override string ToString()
    {
        string text = null;
        if (negated)
        {
            text = ResourceStrings.GetString(-1055686922);
        }
        else
        {
            text = ResourceStrings.GetString(-1055686963);
        }

        if (value == null)
        {
            // A null value appends a fixed resource text instead of calling ToString on it.
            text += ResourceStrings.GetString(-1055687035);
        }
        else if (value is string)
        {
            // A string value gets the same resource string on both sides; other values are
            // appended as plain ToString output.
            text = text + ResourceStrings.GetString(-1055687016) + value.ToString() + ResourceStrings.GetString(-1055687016);
        }
        else
        {
            text += value.ToString();
        }

        if (enclosed)
        {
            return ResourceStrings.GetString(-1055686975) + text + ResourceStrings.GetString(-1055687082);
        }

        return ResourceStrings.GetString(-1055687074) + text + ResourceStrings.GetString(-1055687082);
    }

    #endregion
}
