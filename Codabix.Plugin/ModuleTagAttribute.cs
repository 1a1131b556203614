/// <summary>
/// Attribute carrying one integer, used at most once per module.
/// </summary>
[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class ModuleTagAttribute : Attribute
{
  public readonly int Value;

  public ModuleTagAttribute(int value)
  {
    this.Value = value;
  }
}
