internal interface INodeObserver
{
    void Notify(MetadataAttribute attribute);
}
