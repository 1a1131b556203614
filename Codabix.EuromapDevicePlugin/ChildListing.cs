internal sealed partial class ChildListing : OutcomeSource<ReadOnlyItemList>
{
    DeviceConfig config;
    /// <summary>
    /// Nested holder type with a single public, mutable label field.
    /// </summary>
    sealed class Entry
    {
        public string label;
    }
}
