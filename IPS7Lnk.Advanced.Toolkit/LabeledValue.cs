/// <summary>
/// Represents a named value with an optional description.
/// </summary>
internal sealed partial class LabeledValue
{
    #region 私有字段

    private string description;
    private string name;
    private object value;

    #endregion

    #region 构造函数

    public LabeledValue(string name)
    {
        // Only the name is set here; value and description stay null unless a longer overload sets
        // them.
        this.name = name;
    }

    public LabeledValue(string name, object value)
        : this(name)
    {
        SetValue(value);
    }

    public LabeledValue(string name, object value, string description)
        : this(name, value)
    {
        SetDescription(description);
    }

    #endregion

    #region 公开方法

    public override string ToString()
    {
        // Stays null for a null value, which string.Format renders as an empty argument.
        string valueText = null;
        if (value != null)
        {
            valueText = value.ToString();
        }

        string format = ResourceStrings.GetString(-1055688498);
        // A string value gets its own format, chosen by runtime type; every other type, including
        // null, uses the default format.
        if (value is string)
        {
            format = ResourceStrings.GetString(-1055688512);
        }

        // A non-null description appends one more resource segment to the format that was chosen;
        // otherwise the third argument is passed but not used.
        if (description != null)
        {
            format += ResourceStrings.GetString(-1055688496);
        }

        return string.Format(format, name, valueText, description);
    }

    #endregion
}
