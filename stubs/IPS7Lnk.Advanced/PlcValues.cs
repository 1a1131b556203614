// Stand-in for the IPS7Lnk.Advanced SDK (the maker's S7 SDK, served by no registry): the typed values a project declares
// for a device (a value of each PLC type, with its type of name and address), the members of object types (data blocks
// and user defined types) and the names STEP 7 gives its types. Plain holders: no value is read from a PLC here.
namespace IPS7Lnk.Advanced
{
    /// <summary>The state of a value last read from a device (its status code and when it was read).</summary>
    public sealed class PlcStatus
    {
        public PlcStatus(int code, DateTime timeStamp)
        {
            this.Code = code;
            this.TimeStamp = timeStamp;
        }

        public int Code { get; }

        public DateTime TimeStamp { get; }
    }

    public abstract class PlcValue : IPlcValue
    {
        protected PlcValue(PlcType type)
        {
            this.Type = type ?? throw new ArgumentNullException(nameof(type));
        }

        public string Name => this.Type.Name;

        public PlcType Type { get; }

        public string? Description { get; set; }
    }

    public sealed class PlcBooleanType : PlcType
    {
        private PlcBooleanType(string name, PlcAddress address)
            : base(name, PlcTypeCode.Boolean, address)
        {
            this.FrameworkType = typeof(bool);
        }

        public static PlcBooleanType Of(PlcAddress address, string name) => new PlcBooleanType(name, address);
    }

    public sealed class PlcBoolean : PlcValue
    {
        public PlcBoolean(PlcBooleanType type)
            : base(type)
        {
        }
    }

    public sealed class PlcByteType : PlcType
    {
        private PlcByteType(string name, PlcAddress address)
            : base(name, PlcTypeCode.Byte, address)
        {
            this.FrameworkType = typeof(byte);
        }

        public static PlcByteType Of(PlcAddress address, string name) => new PlcByteType(name, address);
    }

    public sealed class PlcByte : PlcValue
    {
        public PlcByte(PlcByteType type)
            : base(type)
        {
        }
    }

    public sealed class PlcCharType : PlcType
    {
        private PlcCharType(string name, PlcAddress address)
            : base(name, PlcTypeCode.Char, address)
        {
            this.FrameworkType = typeof(char);
        }

        public static PlcCharType Of(PlcAddress address, string name) => new PlcCharType(name, address);
    }

    public sealed class PlcChar : PlcValue
    {
        public PlcChar(PlcCharType type)
            : base(type)
        {
        }
    }

    public sealed class PlcDateType : PlcType
    {
        private PlcDateType(string name, PlcAddress address)
            : base(name, PlcTypeCode.Date, address)
        {
            this.FrameworkType = typeof(DateTime);
        }

        public static PlcDateType Of(PlcAddress address, string name) => new PlcDateType(name, address);
    }

    public sealed class PlcDate : PlcValue
    {
        public PlcDate(PlcDateType type)
            : base(type)
        {
        }
    }

    public sealed class PlcDateTimeType : PlcType
    {
        private PlcDateTimeType(string name, PlcAddress address)
            : base(name, PlcTypeCode.DateTime, address)
        {
            this.FrameworkType = typeof(DateTime);
        }

        public static PlcDateTimeType Of(PlcAddress address, string name) => new PlcDateTimeType(name, address);
    }

    public sealed class PlcDateTime : PlcValue
    {
        public PlcDateTime(PlcDateTimeType type)
            : base(type)
        {
        }
    }

    public sealed class PlcInt32Type : PlcType
    {
        private PlcInt32Type(string name, PlcAddress address)
            : base(name, PlcTypeCode.Int32, address)
        {
            this.FrameworkType = typeof(int);
        }

        public static PlcInt32Type Of(PlcAddress address, string name) => new PlcInt32Type(name, address);
    }

    public sealed class PlcInt32 : PlcValue
    {
        public PlcInt32(PlcInt32Type type)
            : base(type)
        {
        }
    }

    public sealed class PlcDoubleType : PlcType
    {
        private PlcDoubleType(string name, PlcAddress address)
            : base(name, PlcTypeCode.Double, address)
        {
            this.FrameworkType = typeof(double);
        }

        public static PlcDoubleType Of(PlcAddress address, string name) => new PlcDoubleType(name, address);
    }

    public sealed class PlcDouble : PlcValue
    {
        public PlcDouble(PlcDoubleType type)
            : base(type)
        {
        }
    }

    public sealed class PlcUInt32Type : PlcType
    {
        private PlcUInt32Type(string name, PlcAddress address)
            : base(name, PlcTypeCode.UInt32, address)
        {
            this.FrameworkType = typeof(uint);
        }

        public static PlcUInt32Type Of(PlcAddress address, string name) => new PlcUInt32Type(name, address);
    }

    public sealed class PlcUInt32 : PlcValue
    {
        public PlcUInt32(PlcUInt32Type type)
            : base(type)
        {
        }
    }

    public sealed class PlcInt16Type : PlcType
    {
        private PlcInt16Type(string name, PlcAddress address)
            : base(name, PlcTypeCode.Int16, address)
        {
            this.FrameworkType = typeof(short);
        }

        public static PlcInt16Type Of(PlcAddress address, string name) => new PlcInt16Type(name, address);
    }

    public sealed class PlcInt16 : PlcValue
    {
        public PlcInt16(PlcInt16Type type)
            : base(type)
        {
        }
    }

    public sealed class PlcRealType : PlcType
    {
        private PlcRealType(string name, PlcAddress address)
            : base(name, PlcTypeCode.Real, address)
        {
            this.FrameworkType = typeof(float);
        }

        public static PlcRealType Of(PlcAddress address, string name) => new PlcRealType(name, address);
    }

    public sealed class PlcReal : PlcValue
    {
        public PlcReal(PlcRealType type)
            : base(type)
        {
        }
    }

    public sealed class PlcS5TimeType : PlcType
    {
        private PlcS5TimeType(string name, PlcAddress address)
            : base(name, PlcTypeCode.S5Time, address)
        {
            this.FrameworkType = typeof(TimeSpan);
        }

        public static PlcS5TimeType Of(PlcAddress address, string name) => new PlcS5TimeType(name, address);
    }

    public sealed class PlcS5Time : PlcValue
    {
        public PlcS5Time(PlcS5TimeType type)
            : base(type)
        {
        }
    }

    public sealed class PlcStringType : PlcType
    {
        private PlcStringType(string name, PlcAddress address, int length)
            : base(name, PlcTypeCode.String, address, length)
        {
            this.FrameworkType = typeof(string);
        }

        public static PlcStringType Of(PlcAddress address, string name, int length) => new PlcStringType(name, address, length);
    }

    public sealed class PlcString : PlcValue
    {
        public PlcString(PlcStringType type)
            : base(type)
        {
        }
    }

    public sealed class PlcTimeType : PlcType
    {
        private PlcTimeType(string name, PlcAddress address)
            : base(name, PlcTypeCode.Time, address)
        {
            this.FrameworkType = typeof(TimeSpan);
        }

        public static PlcTimeType Of(PlcAddress address, string name) => new PlcTimeType(name, address);
    }

    public sealed class PlcTime : PlcValue
    {
        public PlcTime(PlcTimeType type)
            : base(type)
        {
        }
    }

    public sealed class PlcTimeOfDayType : PlcType
    {
        private PlcTimeOfDayType(string name, PlcAddress address)
            : base(name, PlcTypeCode.TimeOfDay, address)
        {
            this.FrameworkType = typeof(TimeSpan);
        }

        public static PlcTimeOfDayType Of(PlcAddress address, string name) => new PlcTimeOfDayType(name, address);
    }

    public sealed class PlcTimeOfDay : PlcValue
    {
        public PlcTimeOfDay(PlcTimeOfDayType type)
            : base(type)
        {
        }
    }

    public sealed class PlcUInt16Type : PlcType
    {
        private PlcUInt16Type(string name, PlcAddress address)
            : base(name, PlcTypeCode.UInt16, address)
        {
            this.FrameworkType = typeof(ushort);
        }

        public static PlcUInt16Type Of(PlcAddress address, string name) => new PlcUInt16Type(name, address);
    }

    public sealed class PlcUInt16 : PlcValue
    {
        public PlcUInt16(PlcUInt16Type type)
            : base(type)
        {
        }
    }

    public sealed class PlcBooleanInfo : PlcMemberInfo
    {
        public PlcBooleanInfo(string name)
            : base(name, new PlcType(name, PlcTypeCode.Boolean, null))
        {
        }
    }

    public sealed class PlcByteInfo : PlcMemberInfo
    {
        public PlcByteInfo(string name)
            : base(name, new PlcType(name, PlcTypeCode.Byte, null))
        {
        }
    }

    public sealed class PlcCharInfo : PlcMemberInfo
    {
        public PlcCharInfo(string name)
            : base(name, new PlcType(name, PlcTypeCode.Char, null))
        {
        }
    }

    public sealed class PlcInt16Info : PlcMemberInfo
    {
        public PlcInt16Info(string name)
            : base(name, new PlcType(name, PlcTypeCode.Int16, null))
        {
        }
    }

    public sealed class PlcInt32Info : PlcMemberInfo
    {
        public PlcInt32Info(string name)
            : base(name, new PlcType(name, PlcTypeCode.Int32, null))
        {
        }
    }

    public sealed class PlcUInt16Info : PlcMemberInfo
    {
        public PlcUInt16Info(string name)
            : base(name, new PlcType(name, PlcTypeCode.UInt16, null))
        {
        }
    }

    public sealed class PlcUInt32Info : PlcMemberInfo
    {
        public PlcUInt32Info(string name)
            : base(name, new PlcType(name, PlcTypeCode.UInt32, null))
        {
        }
    }

    public sealed class PlcRealInfo : PlcMemberInfo
    {
        public PlcRealInfo(string name)
            : base(name, new PlcType(name, PlcTypeCode.Real, null))
        {
        }
    }

    public sealed class PlcDoubleInfo : PlcMemberInfo
    {
        public PlcDoubleInfo(string name)
            : base(name, new PlcType(name, PlcTypeCode.Double, null))
        {
        }
    }

    public sealed class PlcDateInfo : PlcMemberInfo
    {
        public PlcDateInfo(string name)
            : base(name, new PlcType(name, PlcTypeCode.Date, null))
        {
        }
    }

    public sealed class PlcDateTimeInfo : PlcMemberInfo
    {
        public PlcDateTimeInfo(string name)
            : base(name, new PlcType(name, PlcTypeCode.DateTime, null))
        {
        }
    }

    public sealed class PlcS5TimeInfo : PlcMemberInfo
    {
        public PlcS5TimeInfo(string name)
            : base(name, new PlcType(name, PlcTypeCode.S5Time, null))
        {
        }
    }

    public sealed class PlcTimeInfo : PlcMemberInfo
    {
        public PlcTimeInfo(string name)
            : base(name, new PlcType(name, PlcTypeCode.Time, null))
        {
        }
    }

    public sealed class PlcTimeOfDayInfo : PlcMemberInfo
    {
        public PlcTimeOfDayInfo(string name)
            : base(name, new PlcType(name, PlcTypeCode.TimeOfDay, null))
        {
        }
    }

    public sealed class PlcBooleanArrayInfo : PlcMemberInfo
    {
        public PlcBooleanArrayInfo(string name, int length)
            : base(name, new PlcType(name, PlcTypeCode.Boolean, null, length))
        {
        }
    }

    public sealed class PlcByteArrayInfo : PlcMemberInfo
    {
        public PlcByteArrayInfo(string name, int length)
            : base(name, new PlcType(name, PlcTypeCode.Byte, null, length))
        {
        }
    }

    public sealed class PlcCharArrayInfo : PlcMemberInfo
    {
        public PlcCharArrayInfo(string name, int length)
            : base(name, new PlcType(name, PlcTypeCode.Char, null, length))
        {
        }
    }

    public sealed class PlcInt16ArrayInfo : PlcMemberInfo
    {
        public PlcInt16ArrayInfo(string name, int length)
            : base(name, new PlcType(name, PlcTypeCode.Int16, null, length))
        {
        }
    }

    public sealed class PlcInt32ArrayInfo : PlcMemberInfo
    {
        public PlcInt32ArrayInfo(string name, int length)
            : base(name, new PlcType(name, PlcTypeCode.Int32, null, length))
        {
        }
    }

    public sealed class PlcUInt16ArrayInfo : PlcMemberInfo
    {
        public PlcUInt16ArrayInfo(string name, int length)
            : base(name, new PlcType(name, PlcTypeCode.UInt16, null, length))
        {
        }
    }

    public sealed class PlcUInt32ArrayInfo : PlcMemberInfo
    {
        public PlcUInt32ArrayInfo(string name, int length)
            : base(name, new PlcType(name, PlcTypeCode.UInt32, null, length))
        {
        }
    }

    public sealed class PlcRealArrayInfo : PlcMemberInfo
    {
        public PlcRealArrayInfo(string name, int length)
            : base(name, new PlcType(name, PlcTypeCode.Real, null, length))
        {
        }
    }

    public sealed class PlcDoubleArrayInfo : PlcMemberInfo
    {
        public PlcDoubleArrayInfo(string name, int length)
            : base(name, new PlcType(name, PlcTypeCode.Double, null, length))
        {
        }
    }

    public sealed class PlcStringInfo : PlcMemberInfo
    {
        public PlcStringInfo(string name, int length)
            : base(name, new PlcType(name, PlcTypeCode.String, null, length))
        {
        }
    }

    /// <summary>A member of an object type whose type is an object type (a structure or a user defined type).</summary>
    public sealed class PlcObjectInfo : PlcMemberInfo
    {
        public PlcObjectInfo(string name, PlcObjectType type)
            : base(name, type)
        {
        }
    }

    /// <summary>The type of a data block or user defined type: its members, laid out as the layout says.</summary>
    public sealed class PlcObjectType : PlcType
    {
        private PlcObjectType(string name, PlcAddress? address, PlcTypeLayout layout, IEnumerable<IPlcMemberInfo> members)
            : base(name, PlcTypeCode.Object, address)
        {
            this.Layout = layout;
            this.Members = members.ToArray();
        }

        public PlcOperand? Operand { get; private set; }

        public static PlcObjectType Of(PlcTypeLayout layout, IEnumerable<IPlcMemberInfo> members)
        {
            return new PlcObjectType(string.Empty, null, layout, members);
        }

        public static PlcObjectType Of(PlcOperand operand, string name, PlcTypeLayout layout, IEnumerable<IPlcMemberInfo> members)
        {
            PlcAddress address = new PlcAddress(operand, operand.Number, PlcRawType.Byte, 0, 0);
            return new PlcObjectType(name, address, layout, members) { Operand = operand };
        }

        public object CreateEntity() => new PlcObjectRoot(this.Name, this);
    }

    /// <summary>A block of a Siemens device (a data block or user defined type).</summary>
    public sealed class SimaticBlockInfo : PlcBlockInfo
    {
        public SimaticBlockInfo(IPlcDevice device, PlcOperand operand)
            : base(operand)
        {
            this.Device = device;
        }

        public IPlcDevice Device { get; }
    }

    /// <summary>A word address of an operand (a timer or counter), by its number.</summary>
    public sealed class PlcWordAddress : PlcAddress
    {
        public PlcWordAddress(PlcOperand operand, int number)
            : base(operand, operand.Number, PlcRawType.Word, number, 0)
        {
        }
    }

    /// <summary>The STEP 7 names of the PLC types (BOOL, INT, REAL, ...) and of the operand types (TIMER, COUNTER).</summary>
    public static class PlcTypeNames
    {
        private static readonly Dictionary<string, PlcTypeCode> TypeCodes = new Dictionary<string, PlcTypeCode>(StringComparer.OrdinalIgnoreCase)
        {
            ["BOOL"] = PlcTypeCode.Boolean,
            ["BYTE"] = PlcTypeCode.Byte,
            ["CHAR"] = PlcTypeCode.Char,
            ["DATE"] = PlcTypeCode.Date,
            ["DATE_AND_TIME"] = PlcTypeCode.DateTime,
            ["DINT"] = PlcTypeCode.Int32,
            ["LREAL"] = PlcTypeCode.Double,
            ["DWORD"] = PlcTypeCode.UInt32,
            ["INT"] = PlcTypeCode.Int16,
            ["REAL"] = PlcTypeCode.Real,
            ["S5TIME"] = PlcTypeCode.S5Time,
            ["STRING"] = PlcTypeCode.String,
            ["TIME"] = PlcTypeCode.Time,
            ["TIME_OF_DAY"] = PlcTypeCode.TimeOfDay,
            ["WORD"] = PlcTypeCode.UInt16,
        };

        private static readonly Dictionary<string, PlcOperandType> OperandTypes = new Dictionary<string, PlcOperandType>(StringComparer.OrdinalIgnoreCase)
        {
            ["TIMER"] = PlcOperandType.Timer,
            ["COUNTER"] = PlcOperandType.Counter,
        };

        public static bool TryGetTypeCode(string? name, out PlcTypeCode? typeCode)
        {
            typeCode = name != null && TypeCodes.TryGetValue(name.Trim(), out PlcTypeCode code) ? code : null;
            return typeCode != null;
        }

        public static bool TryGetOperandType(string? name, out PlcOperandType? operandType)
        {
            operandType = name != null && OperandTypes.TryGetValue(name.Trim(), out PlcOperandType type) ? type : null;
            return operandType != null;
        }
    }
}
