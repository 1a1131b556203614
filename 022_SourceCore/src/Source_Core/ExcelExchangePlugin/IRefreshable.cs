interface IRefreshable
{
    void Refresh();
}
