/// <summary>
/// A base class for conditions that combine other conditions.
/// </summary>
internal abstract class CompositeExpression : IMatchable
{
    #region 私有字段

    private ItemCollection items;
    private bool negated;

    #endregion

    #region 构造函数

    protected CompositeExpression(params IMatchable[] expressions)
    {
        items = new ItemCollection();
        // Expressions keep the order given; no arguments leave the collection empty, and a null
        // array throws here.
        foreach (IMatchable expression in expressions)
        {
            items.Add(expression);
        }
    }

    #endregion

    #region 公开方法

    public abstract bool IsMatch(object value);

    #endregion
}
