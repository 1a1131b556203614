// Stand-in for the IPS7Lnk.Advanced SDK (the maker's S7 SDK, served by no registry): the values and objects (data blocks) a
// device of a PLC project declares, each with a type that names its address, and the parsing of a project file into its
// devices. The stand-in reads the XML project files of the IPS7Lnk toolkit (IPS7Lnk.Advanced.Toolkit, XmlProjectStore: Project/Devices/Device
// with Name, Type, Communication and an EndPoint with Address, Rack, Slot); STEP 7 projects (.s7p) and IPS7 projects
// (.ipsproj) are the vendor's formats, which it does not read.
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace IPS7Lnk.Advanced
{
    public enum PlcTypeCode
    {
        Unknown = 0,
        Boolean,
        Byte,
        Char,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Real,
        Double,
        Date,
        Time,
        TimeOfDay,
        S5Time,
        DateTime,
        String,
        Object,
    }

    public class PlcType
    {
        public PlcType(string name, PlcTypeCode typeCode, PlcAddress? address, int length = -1)
        {
            this.Name = name;
            this.TypeCode = typeCode;
            this.Address = address;
            this.Length = length;
        }

        public string Name { get; }

        public PlcTypeCode TypeCode { get; }

        public PlcAddress? Address { get; }

        /// <summary>The number of elements of an array or the characters of a string; -1 where the type has none.</summary>
        public int Length { get; }

        public int Identity { get; set; }

        public Type FrameworkType { get; set; } = typeof(object);

        /// <summary>The type this type is an alias or array of; null for a type of its own.</summary>
        public PlcType? RelativeType { get; set; }

        public string? Description { get; set; }

        public IPlcMemberInfo[] Members { get; set; } = Array.Empty<IPlcMemberInfo>();

        public PlcTypeLayout Layout { get; set; } = PlcTypeLayout.Default;

        public bool IsPrimitive => this.RelativeType == null && this.Members.Length == 0;
    }

    public enum PlcTypeLayoutKind
    {
        Sequential,
        Explicit,
        QualifiedName,
    }

    public sealed class PlcTypeLayout : IEquatable<PlcTypeLayout>
    {
        public static readonly PlcTypeLayout Default = new PlcTypeLayout(PlcTypeLayoutKind.Sequential, 2);

        public PlcTypeLayout(PlcTypeLayoutKind kind)
            : this(kind, 2)
        {
        }

        public PlcTypeLayout(PlcTypeLayoutKind kind, int pack)
        {
            this.Kind = kind;
            this.Pack = pack;
        }

        public PlcTypeLayoutKind Kind { get; }

        public int Pack { get; }

        public bool Equals(PlcTypeLayout? other) => other is not null && other.Kind == this.Kind && other.Pack == this.Pack;

        public override bool Equals(object? obj) => this.Equals(obj as PlcTypeLayout);

        public override int GetHashCode() => HashCode.Combine(this.Kind, this.Pack);

        public static bool operator ==(PlcTypeLayout? left, PlcTypeLayout? right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(PlcTypeLayout? left, PlcTypeLayout? right) => !(left == right);
    }

    public interface IPlcMemberInfo
    {
        string Name { get; }

        PlcType Type { get; }
    }

    public interface IPlcValueInfo : IPlcMemberInfo
    {
        object? InitialValue { get; }
    }

    public class PlcMemberInfo : IPlcValueInfo
    {
        public PlcMemberInfo(string name, PlcType type, object? initialValue = null)
        {
            this.Name = name;
            this.Type = type;
            this.InitialValue = initialValue;
        }

        public string Name { get; }

        public PlcType Type { get; }

        public object? InitialValue { get; }
    }

    public class PlcTypeCollection : Collection<PlcType>
    {
        public bool Contains(string name) => this.Any(type => type.Name == name);
    }

    public class PlcBlockInfo
    {
        public PlcBlockInfo(PlcOperand operand)
        {
            this.Operand = operand;
        }

        public PlcOperand Operand { get; }
    }

    public class PlcBlockInfoCollection : Collection<PlcBlockInfo>
    {
        public bool Contains(PlcOperand operand) => this.Any(block => block.Operand == operand);
    }

    public interface IPlcValue
    {
        string Name { get; }

        PlcType Type { get; }

        string? Description { get; set; }
    }

    public class PlcObject : IPlcValue
    {
        public PlcObject(string name, PlcType type)
        {
            this.Name = name;
            this.Type = type;
        }

        public string Name { get; }

        public PlcType Type { get; }

        public string? Description { get; set; }
    }

    // an object of a device's own (a data block), not one that belongs to another
    public class PlcObjectRoot : PlcObject
    {
        public PlcObjectRoot(string name, PlcType type)
            : base(name, type)
        {
        }
    }

    public class PlcObjectCollection : Collection<PlcObject>
    {
    }

    public class PlcValueCollection : Collection<IPlcValue>
    {
        public bool Contains(string name) => this.Any(value => value.Name == name);
    }

    public static class IPS7LnkComm
    {
        public static Task<PlcDeviceCollection> ParseProjectFileAsync(string path)
        {
            return Task.Run(() =>
            {
                if (!string.Equals(Path.GetExtension(path), ".xml", StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException($"The project file \"{Path.GetFileName(path)}\" is not an XML project file (this build reads no STEP 7 or IPS7 projects).");
                }

                var devices = new PlcDeviceCollection();
                XElement project = XDocument.Load(path).Root ?? throw new FormatException("The project file is empty.");
                foreach (XElement element in project.Elements("Devices").Elements("Device"))
                {
                    XElement? endPoint = element.Element("EndPoint");
                    var device = new SimaticDevice(
                        new IPDeviceEndPoint(
                            (string?)endPoint?.Attribute("Address") ?? string.Empty,
                            (int?)endPoint?.Attribute("Rack") ?? 0,
                            (int?)endPoint?.Attribute("Slot") ?? 2),
                        Enum.TryParse((((string?)element.Attribute("Type")) ?? string.Empty).Replace("_", string.Empty), true, out SimaticDeviceType type) ? type : SimaticDeviceType.S7300);
                    device.ChannelType = Enum.TryParse((string?)element.Attribute("Communication"), true, out SimaticChannelType channelType) ? channelType : SimaticChannelType.Default;
                    device.Name = (string?)element.Attribute("Name") ?? device.Name;
                    devices.Add(device);
                }
                return devices;
            });
        }
    }
}
