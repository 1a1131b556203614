internal sealed class ChildListing : OutcomeSource<ReadOnlyItemList>
{
    DeviceConfig config;
    sealed class Entry
    {
        public string label;
    }
}
