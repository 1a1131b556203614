/// <summary>
/// Describes a typed value of a device, as a <see cref="DeviceDescriptor"/> lists them.
/// </summary>
internal sealed class PlcTypeDescriptor
{
}
