internal sealed partial class LabeledValue
{
    public string GetName() => name;

    public object GetValue() => value;

    public string GetDescription() => description;

    public void SetValue(object newValue)
    {
        value = newValue;
    }

    public void SetDescription(string newDescription)
    {
        description = newDescription;
    }
}
