/// <summary>
/// Single-method contract for objects that can Refresh themselves.
/// </summary>
interface IRefreshable
{
    void Refresh();
}
