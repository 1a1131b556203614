internal sealed partial class Handler : OutcomeSource<BindingDescriptor>
{
    string text; 
    sealed class Entry
    {
        public string Label;
    }
}
