internal sealed partial class Handler : OutcomeSource<BindingDescriptor>
{
    string fileName; 
    /// <summary>
    /// Nested holder type whose only member is a public Label string.
    /// </summary>
    sealed class Entry
    {
        public string Label;
    }
}
