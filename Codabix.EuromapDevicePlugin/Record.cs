internal abstract partial class Record
{
    /// <summary>
    /// Each subclass supplies its own name through this single abstract member.
    /// </summary>
    public abstract string GetName();

}
