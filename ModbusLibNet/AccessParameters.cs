/*
 * Describes where and how to read a block of Modbus data: unit id, data location, start address,
 * bit offset, length, data type, one-based addressing and byte, word and dword order. Values come
 * either as arguments or as comma-separated text such as
 * "unit=1,start=100,obj=hreg:3,len=2,fmt=float,bosn=small". The string constructor picks that text
 * apart with one regex and passes typed values on. Both constructors end in Constructor, which
 * fills defaults. The StartAddress getter turns a one-based address into a zero-based one, and
 * Equals and GetHashCode read through the properties, so they compare that converted form.
 */
using System;
using System.Text.RegularExpressions;

namespace ModbusLibNet
{
  public class AccessParameters
  {
    /// <summary>
    /// Stays null when no unit id is given.
    /// </summary>
    private ushort? mUnitId;
    /// <summary>
    /// Stored as given, so it is one-based while mUseOneBasedAddressing is set.
    /// </summary>
    private ushort mStartAddress;
    private ushort mOffset;
    private DataType.Enum mDataType;
    private bool mUseOneBasedAddressing;
    private EndiannessSettings mEndianness;
    private DataLocation.Enum mLocation = DataLocation.Coil;
    private ushort mLength = 1;
    /// <summary>
    /// Each alternative matches one key=value item at the string start or after a comma, where obj
    /// takes a location name or a number with an optional :offset. Because Match searches rather
    /// than anchors, text that fits no alternative is passed over, and only a string with no item
    /// at all fails.
    /// </summary>
    private static readonly string mPattern = "(?:^|,)(?:unit=(?'unit'\\d{1,4}))|(?:^|,)(?:start=(?'start'\\d{1,5}))|(?:^|,)(?:obj=(?'obj'(-?\\d{1,5}|hreg|ireg|coil|di))+(?::(?'offset'\\d{1,5}))?)|(?:(?:^|,)len=(?'len'\\d{1,5}))|(?:^|,)(?:bosn=(?'bosn'(big|small)))|(?:^|,)(?:wosn=(?'wosn'(big|small)))|(?:^|,)(?:dosn=(?'dosn'(big|small)))|(?:^|,)(?:fmt=(?'fmt'(bit|bool|byte|sbyte|word|short|ushort|Int16|uint16|dword|Int|Int32|int32|uint|uint32|long|ulong|longlong|Int64|LongLong|int64|float|Single|double|Double))+)";
    /// <summary>
    /// IgnoreCase lets keys and values such as "HREG" or "Float" match.
    /// </summary>
    private static readonly Regex mRegex = new Regex(mPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public AccessParameters(ushort? unitId, DataLocation.Enum? location, ushort startAddress, ushort? offset, ushort? length, DataType.Enum? dataType, bool? useOneBasedAddressing = null, Endianness byteOrder = Endianness.Default, Endianness wordOrder = Endianness.Default, Endianness dwordOrder = Endianness.Default)
    {
      Constructor(unitId, location, startAddress, offset, length, dataType, useOneBasedAddressing, byteOrder, wordOrder, dwordOrder);
    }

    public AccessParameters(string parameters, bool? useOneBasedAddressing)
    {
      // Match yields only the first item; GetGroupString walks on from it to find each key.
      var matches = mRegex.Match(parameters);

      if (!matches.Success)
        throw new ArgumentException("Invalid AccessParameters format.");

      ushort? parmUnitId = null;
      string capUnitId = GetGroupString(matches, "unit");
      if (capUnitId != null)
        parmUnitId = Convert.ToUInt16(capUnitId);

      // A missing start key gives null, which Convert.ToUInt16 turns into 0; a five-digit value
      // above 65535, such as 99999, throws OverflowException.
      ushort parmStartAddress = Convert.ToUInt16(GetGroupString(matches, "start"));

      ushort? parmOffset = null;
      string capOffset = GetGroupString(matches, "offset");
      if (capOffset != null)
        parmOffset = Convert.ToUInt16(capOffset);

      ushort? parmLength = null;
      string capLength = GetGroupString(matches, "len");
      if (capLength != null)
        parmLength = Convert.ToUInt16(capLength);

      DataLocation.Enum? parmLocation = null;
      // The regex also lets a number such as "-1" through here, and DataLocation.Parse maps that
      // to Undefined.
      string capLocation = GetGroupString(matches, "obj");
      if (capLocation != null)
        parmLocation = DataLocation.Parse(capLocation);

      DataType.Enum? parmDataType = null;
      if (GetGroupString(matches, "fmt") != null)
        parmDataType = DataType.Parse((GetGroupString(matches, "fmt")));

      Endianness parmByteOrder = Endianness.Default;
      Endianness parmWordOrder = Endianness.Default;
      Endianness parmDwordOrder = Endianness.Default;

      // "small" means little-endian and the only other value the regex allows is "big"; an absent
      // key leaves Default.
      string capByteOrder = GetGroupString(matches, "bosn");
      if (capByteOrder != null)
      {
        if (capByteOrder.Equals("small", StringComparison.InvariantCultureIgnoreCase))
          parmByteOrder = Endianness.LittleEndian;
        else
          parmByteOrder = Endianness.BigEndian;
      }

      string capWordOrder = GetGroupString(matches, "wosn");
      if (capWordOrder != null)
      {
        if (capWordOrder.Equals("small", StringComparison.InvariantCultureIgnoreCase))
          parmWordOrder = Endianness.LittleEndian;
        else
          parmWordOrder = Endianness.BigEndian;
      }

      string capDwordOrder = GetGroupString(matches, "dosn");
      if (capDwordOrder != null)
      {
        if (capDwordOrder.Equals("small", StringComparison.InvariantCultureIgnoreCase))
          parmDwordOrder = Endianness.LittleEndian;
        else
          parmDwordOrder = Endianness.BigEndian;
      }

      Constructor(parmUnitId, parmLocation, parmStartAddress, parmOffset, parmLength, parmDataType, useOneBasedAddressing, parmByteOrder, parmWordOrder, parmDwordOrder);
    }

    public ushort? UnitId
    {
      get
      {
        return mUnitId;
      }
    }

    public DataLocation.Enum Location
    {
      get
      {
        return mLocation;
      }
    }

    /// <summary>
    /// Reads back zero-based: a stored 40 with one-based addressing returns 39, and a value written
    /// through the setter also reads back one less in that mode.
    /// </summary>
    public ushort StartAddress
    {
      get
      {
        ushort value = mStartAddress;

        if (mUseOneBasedAddressing)
          value--;

        return value;
      }
      set
      {
        if (value == 0 && mUseOneBasedAddressing)
          throw new ArgumentException("The modbus address specified cannot be smaller than 1 when One Based Addressing is used.");
        mStartAddress = value;
      }
    }

    public ushort Offset
    {
      get
      {
        return mOffset;
      }
    }

    public ushort Length
    {
      get
      {
        return mLength;
      }
    }

    public DataType.Enum Type
    {
      get
      {
        return mDataType;
      }
    }

    public bool UseOneBasedAddressing
    {
      get
      {
        return mUseOneBasedAddressing;
      }
      // The flag is stored before the check, so a throw here leaves it set.
      set
      {
        mUseOneBasedAddressing = value;

        if (mUseOneBasedAddressing)
        {
          if (mStartAddress == 0)
            throw new ArgumentException("The modbus address specified cannot be smaller than 1 when One Based Addressing is used.");
        }
      }
    }

    public EndiannessSettings EndiannessSetting
    {
      get
      {
        return mEndianness;
      }
      set
      {
        mEndianness = value;
      }
    }

    public override bool Equals(Object obj)
    {

      // If parameter is null return false.
      if (ReferenceEquals(this, obj)) return true;
      // Rejects null and objects that are not AccessParameters before the cast.
      if ((obj == null) || !(obj is AccessParameters))
        return false;
      else
      {
        AccessParameters accessInfo = (AccessParameters)obj;

        if (UnitId != accessInfo.UnitId)
          return false;
        // Compares the converted address, so a stored 5 in one-based mode equals a stored 4 in
        // zero-based mode, and UseOneBasedAddressing itself is not compared.
        if (StartAddress != accessInfo.StartAddress)
          return false;
        if (Offset != accessInfo.Offset)
          return false;
        if (Length != accessInfo.Length)
          return false;
        if (Location != accessInfo.Location)
          return false;
        if (Type != accessInfo.Type)
          return false;
        if (!EndiannessSetting.Equals(accessInfo.EndiannessSetting))
          return false;

        return true;
      }
    }

    /// <summary>
    /// Hashes a subset of the fields Equals compares and leaves out endianness, so equal objects
    /// still hash alike; a null UnitId contributes 0.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 17;
        hash = hash * 31 + UnitId.GetHashCode();
        hash = hash * 31 + StartAddress.GetHashCode();
        hash = hash * 31 + Offset.GetHashCode();
        hash = hash * 31 + Length.GetHashCode();
        hash = hash * 31 + Location.GetHashCode();
        hash = hash * 31 + Type.GetHashCode();
        return hash;
      }
    }

    /// <summary>
    /// Hands this object's endianness settings to the given converter's GetOverride and returns
    /// what that gives back.
    /// </summary>
    internal Converter GetConverter(Converter converter)
    {
      return converter.GetOverride(EndiannessSetting);
    }

    /// <summary>
    /// Shared by both constructors; a null argument keeps the default, giving no unit id, offset 0,
    /// length 1 and location Coil.
    /// </summary>
    protected void Constructor(ushort? unitId, DataLocation.Enum? location, ushort startAddress, ushort? offset, ushort? length, DataType.Enum? dataType, bool? useOneBasedAddressing, Endianness byteOrder = Endianness.Default, Endianness wordOrder = Endianness.Default, Endianness dwordOrder = Endianness.Default)
    {
      if (unitId.HasValue)
        mUnitId = unitId.Value;

      mStartAddress = startAddress;

      if (offset.HasValue)
        mOffset = offset.Value;

      if (length.HasValue)
        mLength = length.Value;

      if (location.HasValue)
        mLocation = location.Value;
      else
        mLocation = DataLocation.Coil;

      // Must run after the location is set because it reads Location: obj=hreg without fmt gives
      // Word, obj=hreg:3 gives Bit as an offset implies a single bit, and coil gives Bit.
      if (dataType.HasValue)
        mDataType = dataType.Value;
      else if (offset.HasValue)
        mDataType = DataType.Enum.Bit;
      else if (Location == DataLocation.InputRegister || Location == DataLocation.HoldingRegister)
        mDataType = DataType.Enum.Word;
      else
        mDataType = DataType.Enum.Bit;

      // Set after mStartAddress so the setter checks the real address: start 0 with one-based
      // addressing throws ArgumentException.
      if (useOneBasedAddressing.HasValue)
        UseOneBasedAddressing = useOneBasedAddressing.Value;

      // Replaces any earlier settings with the three orders given, Default when none were passed.
      EndiannessSetting = new EndiannessSettings(byteOrder, wordOrder, dwordOrder);
    }

    /// <summary>
    /// The loop only moves the local copy, so each call starts again at the first item; the first
    /// item carrying the group wins, so "len=2,len=5" gives 2, and null means no item had it.
    /// </summary>
    private static string GetGroupString(Match match, string group)
    {
      for (; match.Success; match = match.NextMatch())
        if (match.Groups[group].Success)
          return match.Groups[group].Value;
      return null;
    }

    public class DataLocation
    {
      public enum Enum
      {
        Coil,
        DiscreteInput,
        HoldingRegister,
        InputRegister,
        Undefined
      }

      public static readonly Enum Coil = Enum.Coil;
      public static readonly Enum DiscreteInput = Enum.DiscreteInput;
      public static readonly Enum HoldingRegister = Enum.HoldingRegister;
      public static readonly Enum InputRegister = Enum.InputRegister;
      public static readonly Enum Undefined = Enum.Undefined;

      /// <summary>
      /// Accepts only the short names the address syntax uses; anything else gives Undefined
      /// instead of throwing.
      /// </summary>
      public static Enum Parse(string str)
      {
        if (str.Equals("coil", StringComparison.OrdinalIgnoreCase))
          return Coil;
        if (str.Equals("di", StringComparison.OrdinalIgnoreCase))
          return DiscreteInput;
        if (str.Equals("hreg", StringComparison.OrdinalIgnoreCase))
          return HoldingRegister;
        if (str.Equals("ireg", StringComparison.OrdinalIgnoreCase))
          return InputRegister;
        return Undefined;
      }
    }

    public class DataType
    {
      /// <summary>
      /// Each alias shares the value of the member it names, so Bool and Bit, or Single and Float,
      /// cannot be told apart once stored.
      /// </summary>
      public enum Enum
      {
        Bit,
        Bool = Bit,
        Byte,
        UInt8 = Byte,
        SByte,
        Int8 = SByte,
        Word,
        UInt16 = Word,
        Int16,
        DWord,
        UInt32 = DWord,
        Int32,
        ULong,
        UInt64 = ULong,
        Long,
        Int64 = Long,
        Float,
        Single = Float,
        Double,
        Undefined, //Invalid / Not Defined
        // the other names the address syntax accepts (fmt=)
        Short = Int16,
        UShort = Word,
        Int = Int32,
        UInt = DWord,
        LongLong = Long
      }

      public const Enum Bool = Enum.Bit;
      public const Enum Byte = Enum.Byte;
      public const Enum SByte = Enum.SByte;
      public const Enum UInt16 = Enum.Word;
      public const Enum Int16 = Enum.Int16;
      public const Enum UInt32 = Enum.DWord;
      public const Enum Int32 = Enum.Int32;
      public const Enum UInt64 = Enum.ULong;
      public const Enum Int64 = Enum.Long;
      public const Enum Single = Enum.Float;
      public const Enum Double = Enum.Double;
      public const Enum Undefined = Enum.Undefined;

      /// <summary>
      /// Enum.TryParse ignoring case accepts any member name, aliases included, so "single" gives
      /// Float and "longlong" gives Long; unknown text gives Undefined.
      /// </summary>
      public static Enum Parse(string str)
      {
        Enum val;
        if (System.Enum.TryParse(str, true, out val))
          return val;

        return Undefined;
      }
    }
  }
}
