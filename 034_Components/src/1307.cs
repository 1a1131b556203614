internal abstract class Record
{
    public abstract string GetName();

}
