// Stand-in for the IPS7Lnk.Advanced SDK (the maker's S7 SDK, served by no registry): a Siemens device described by its
// end point (address, rack, slot), its type and channel type, and the connection to it. A connection reads and writes the
// device's data area, which this stand-in keeps in memory per device address (no S7 protocol is spoken).
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace IPS7Lnk.Advanced
{
    public enum SimaticDeviceType
    {
        Logo = 0,
        S7200 = 1,
        S7300 = 2,
        S7400 = 3,
        S71200 = 4,
        S71500 = 5,
        S7_300 = S7300,
        S7_400 = S7400,
    }

    public enum SimaticChannelType
    {
        Default = 0,
        OperationPanel = 1,
        ProgrammerDevice = 2,
        Other = 3,
    }

    [Flags]
    public enum SimaticDeviceOptions
    {
        None = 0,
        SolvePduIssue = 1,
    }

    public abstract class PlcDeviceEndPoint
    {
    }

    public sealed class IPDeviceEndPoint : PlcDeviceEndPoint
    {
        public IPDeviceEndPoint(System.Net.IPAddress address)
            : this(address.ToString(), 0, 2)
        {
        }

        public IPDeviceEndPoint(string address, int rack, int slot)
        {
            this.Address = address;
            this.Rack = rack;
            this.Slot = slot;
        }

        public string Address { get; }

        public int Rack { get; set; }

        public int Slot { get; set; }

        public override string ToString() => $"{this.Address},{this.Rack},{this.Slot}";
    }

    /// <summary>What a device tells about itself (its name and end point).</summary>
    public interface IPlcDeviceInfo
    {
        string Name { get; }

        PlcDeviceEndPoint EndPoint { get; }
    }

    public interface IPlcDevice
    {
        string Name { get; }

        PlcDeviceEndPoint EndPoint { get; set; }

        PlcDeviceConnection CreateConnection(bool asShared);

        PlcBlockInfo GetBlock(PlcOperand operand);

        IPlcDeviceInfo GetInfo();

        PlcObjectCollection Objects { get; }

        PlcValueCollection Values { get; }

        PlcTypeCollection Types { get; }
    }

    public class PlcDeviceCollection : Collection<IPlcDevice>
    {
    }

    public class SimaticDevice : IPlcDevice, IPlcDeviceInfo
    {
        public SimaticDevice()
        {
            this.Name = string.Empty;
            this.EndPoint = new IPDeviceEndPoint(string.Empty, 0, 2);
        }

        public SimaticDevice(PlcDeviceEndPoint endPoint, SimaticDeviceType type)
        {
            this.EndPoint = endPoint ?? throw new ArgumentNullException(nameof(endPoint));
            this.Type = type;
            this.Name = endPoint.ToString()!;
        }

        public string Name { get; set; }

        public PlcDeviceEndPoint EndPoint { get; set; }

        public SimaticDeviceType Type { get; set; }

        public SimaticChannelType ChannelType { get; set; }

        public SimaticDeviceOptions Options { get; set; }

        public PlcObjectCollection Objects { get; } = new PlcObjectCollection();

        public PlcValueCollection Values { get; } = new PlcValueCollection();

        public PlcTypeCollection Types { get; } = new PlcTypeCollection();

        public PlcBlockInfoCollection Blocks { get; } = new PlcBlockInfoCollection();

        public PlcDeviceConnection CreateConnection() => new PlcDeviceConnection(this);

        public PlcDeviceConnection CreateConnection(bool asShared) => this.CreateConnection();

        public PlcBlockInfo GetBlock(PlcOperand operand) => this.Blocks.FirstOrDefault(block => block.Operand == operand)!;

        public IPlcDeviceInfo GetInfo() => this;
    }

    public class PlcDeviceConnection : IDisposable
    {
        // the data areas of the devices, one per device address (host name or IP address)
        private static readonly ConcurrentDictionary<string, PlcMemory> Memories = new ConcurrentDictionary<string, PlcMemory>(StringComparer.OrdinalIgnoreCase);

        private PlcMemory? memory;

        public PlcDeviceConnection(IPlcDevice device)
        {
            this.Device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public IPlcDevice Device { get; }

        public bool IsOpen => this.memory != null;

        public int ConnectTimeout { get; set; } = 5000;

        public int ReceiveTimeout { get; set; } = 5000;

        public int TransmitTimeout { get; set; } = 5000;

        public void Open()
        {
            if (this.Device.EndPoint is not IPDeviceEndPoint endPoint || string.IsNullOrWhiteSpace(endPoint.Address))
            {
                throw new InvalidOperationException("The device has no address to connect to.");
            }
            this.memory = Memories.GetOrAdd(endPoint.Address.Trim(), _ => new PlcMemory());
        }

        public void Close() => this.memory = null;

        public void Dispose() => this.Close();

        public byte[] ReadBytes(PlcAddress address, int count)
        {
            byte[] result = new byte[count];
            this.Memory.Access(address, count, area => Array.Copy(area, address.ByteNumber, result, 0, count));
            return result;
        }

        public void WriteBytes(PlcAddress address, byte[] data)
        {
            this.Memory.Access(address, data.Length, area => Array.Copy(data, 0, area, address.ByteNumber, data.Length));
        }

        public bool ReadBoolean(PlcAddress address)
        {
            bool result = false;
            this.Memory.Access(address, 1, area => result = (area[address.ByteNumber] & (1 << address.BitNumber)) != 0);
            return result;
        }

        public void WriteBoolean(PlcAddress address, bool value)
        {
            this.Memory.Access(address, 1, area =>
            {
                int mask = 1 << address.BitNumber;
                area[address.ByteNumber] = (byte)(value ? area[address.ByteNumber] | mask : area[address.ByteNumber] & ~mask);
            });
        }

        private PlcMemory Memory => this.memory ?? throw new InvalidOperationException("The connection is not open.");

        private sealed class PlcMemory
        {
            private readonly Dictionary<(PlcOperand, int), byte[]> areas = new Dictionary<(PlcOperand, int), byte[]>();

            public void Access(PlcAddress address, int count, Action<byte[]> action)
            {
                if (address.Operand == PlcOperand.None)
                {
                    throw new ArgumentException("The address does not point into a data area.", nameof(address));
                }
                lock (this.areas)
                {
                    var key = (address.Operand, address.DataBlock);
                    this.areas.TryGetValue(key, out byte[]? area);
                    if (area == null || area.Length < address.ByteNumber + count)
                    {
                        Array.Resize(ref area, Math.Max(address.ByteNumber + count, 64));
                        this.areas[key] = area;
                    }
                    action(area);
                }
            }
        }
    }
}
