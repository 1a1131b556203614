// The Modbus device plugin's namespace, which Enums.cs imports; the plugin's classes are not in the first commit.
namespace Codabix.Plugin.ModbusDevice
{
}
