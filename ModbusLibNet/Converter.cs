using System;
using System.Collections;

namespace ModbusLibNet
{
    /// <summary>
    /// Converts Modbus data types.
    /// </summary>
    internal class Converter
    {
        private readonly EndiannessSettings endiannessSetting;
        public Converter(EndiannessSettings settings)
        {
            if (settings.ByteOrder == Endianness.Default) settings.ByteOrder = Endianness.LittleEndian;
            if (settings.WordOrder == Endianness.Default) settings.WordOrder = Endianness.LittleEndian;
            if (settings.DwordOrder == Endianness.Default) settings.DwordOrder = Endianness.LittleEndian;
            endiannessSetting = settings;
        }
        public Converter(Endianness byteOrder, Endianness wordOrder, Endianness dwordOrder)
            : this(new EndiannessSettings(byteOrder, wordOrder, dwordOrder))
        {
        }
        public EndiannessSettings EndiannessSetting
        {
            get
            {
                return endiannessSetting;
            }
        }

        /// <summary>
        /// Byte Order Endianness.
        /// </summary>
        public Endianness ByteOrder
        {
            get
            {
                return EndiannessSetting.ByteOrder;
            }
        }

        /// <summary>
        /// Word Order Endianness.
        /// </summary>
        public Endianness WordOrder
        {
            get
            {
                return EndiannessSetting.WordOrder;
            }
        }

        /// <summary>
        /// DWord Order Endianness.
        /// </summary>
        public Endianness DWordOrder
        {
            get
            {
                return EndiannessSetting.DwordOrder;
            }
        }

        /// <summary>
        /// Convert object to bool[]
        /// </summary>
        /// <param name="value">The object value.</param>
        public bool[] ToBoolArray(object value)
        {
            Array values;
            var type = value.GetType();
            try
            {
                if (!(value.GetType().IsArray))
                {
                    var array = Array.CreateInstance(type, 1);
                    array.SetValue(value, 0);
                    values = array;
                }
                else
                {
                    values = (Array)value;
                }

                Type elementType = values.GetType().GetElementType();

                if (elementType == typeof(bool))
                    return (bool[])values;
                else if (elementType == typeof(byte))
                    return ToBoolArray((byte[])values);
                else if (elementType == typeof(sbyte))
                    return ToBoolArray((sbyte[])values);
                else if (elementType == typeof(ushort))
                    return ToBoolArray((ushort[])values);
                else if (elementType == typeof(short))
                    return ToBoolArray((short[])values);
                else if (elementType == typeof(uint))
                    return ToBoolArray((uint[])values);
                else if (elementType == typeof(int))
                    return ToBoolArray((int[])values);
                else if (elementType == typeof(ulong))
                    return ToBoolArray((ulong[])values);
                else if (elementType == typeof(long))
                    return ToBoolArray((long[])values);
                else if (elementType == typeof(float))
                    return ToBoolArray((float[])values);
                else if (elementType == typeof(double))
                    return ToBoolArray((double[])values);
                else
                    throw new NotImplementedException($"Unknown Array type {elementType}.");
            }
            catch (Exception ex)
            {
                throw ExceptionWrapper.Convert(ex);
            }
        }

        /// <summary>
        /// Convert object to Uint16[]
        /// </summary>
        /// <param name="value">The object value.</param>
        public ushort[] ToUInt16Array(object value)
        {
            Array values;
            var type = value.GetType();
            try
            {
                if (!(value.GetType().IsArray))
                {
                    var array = Array.CreateInstance(type, 1);
                    array.SetValue(value, 0);
                    values = array;
                }
                else
                {
                    values = (Array)value;
                }

                Type elementType = values.GetType().GetElementType();
                
                if (elementType == typeof(bool))
                    return ToUInt16Array((bool[])values);
                else if (elementType == typeof(byte))
                    return ToUInt16Array((byte[])values);
                else if (elementType == typeof(sbyte))
                    return ToUInt16Array((sbyte[])values);
                else if (elementType == typeof(ushort))
                    return ToUInt16Array((ushort[])values);
                else if (elementType == typeof(short))
                    return ToUInt16Array((short[])values);
                else if (elementType == typeof(uint))
                    return ToUInt16Array((uint[])values);
                else if (elementType == typeof(int))
                    return ToUInt16Array((int[])values);
                else if (elementType == typeof(ulong))
                    return ToUInt16Array((ulong[])values);
                else if (elementType == typeof(long))
                    return ToUInt16Array((long[])values);
                else if (elementType == typeof(float))
                    return ToUInt16Array((float[])values);
                else if (elementType == typeof(double))
                    return ToUInt16Array((double[])values);
                else
                    throw new NotImplementedException($"Unknown Array type {elementType}.");
            }
            catch (Exception ex)
            {
                throw ExceptionWrapper.Convert(ex);
            }
        }

        #region To Bool
        /// <summary>
        /// Convert a byte[] to a bool[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public bool[] ToBoolArray(byte[] value)
        {
            bool[] ret = new bool[value.Length * 8];
            BitArray bits = new BitArray(value);
            bits.CopyTo(ret, 0);
            return ret;
        }

        /// <summary>
        /// Convert a sbyte[] to a bool[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public bool[] ToBoolArray(sbyte[] value)
        {
            return ToBoolArray((byte[])(object)value);
        }

        /// <summary>
        /// Convert a ushort[] to a bool[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public bool[] ToBoolArray(ushort[] value)
        {
            byte[] bytes = ToByteArray(value);
            bool[] buffer = new bool[value.Length * 2 * 8];
            BitArray bits = new BitArray(bytes);
            bits.CopyTo(buffer, 0);
            return buffer;
        }

        /// <summary>
        /// Convert a short[] to a bool[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public bool[] ToBoolArray(short[] value)
        {
            return ToBoolArray((ushort[])(object)value);
        }

        /// <summary>
        /// Convert a int[] to a bool[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public bool[] ToBoolArray(int[] value)
        {
            return ToBoolArray((uint[])(object)value);
        }

        /// <summary>
        /// Convert a uint[] to a bool[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public bool[] ToBoolArray(uint[] value)
        {
            value = EndiannessWrapper(value);
            ushort[] buffer = new ushort[value.Length * 4 / 2];
            Buffer.BlockCopy(value, 0, buffer, 0, value.Length * 4);
            return ToBoolArray(buffer);
        }

        /// <summary>
        /// Convert a float[] to a bool[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public bool[] ToBoolArray(float[] value)
        {
            ushort[] buffer = ToUInt16Array(value);
            buffer = EndiannessWrapper(buffer);
            return ToBoolArray(buffer);
        }

        /// <summary>
        /// Convert a double[] to a bool[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public bool[] ToBoolArray(double[] value)
        {
            ushort[] buffer = ToUInt16Array(value);
            buffer = EndiannessWrapper(buffer);
            return ToBoolArray(buffer);
        }

        /// <summary>
        /// Convert a long[] to a bool[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public bool[] ToBoolArray(long[] value)
        {
            return ToBoolArray((ulong[])(object)value);
        }

        /// <summary>
        /// Convert a ulong[] to a bool[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public bool[] ToBoolArray(ulong[] value)
        {
            value = EndiannessWrapper(value);
            uint[] buffer = new uint[value.Length * 8 / 4];
            Buffer.BlockCopy(value, 0, buffer, 0, value.Length * 8);
            return ToBoolArray(buffer);
        }
        #endregion

        #region To Byte
        /// <summary>
        /// Convert a bool[] to a byte[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public byte[] ToByteArray(bool[] value)
        {
            BitArray bits = new BitArray(value);
            int byteCount = bits.Length / 8;
            if (bits.Length % 8 > 0)
            {
                byteCount += 1;
            }

            byte[] ret = new byte[byteCount];
            bits.CopyTo(ret, 0);
            return ret;
        }

        /// <summary>
        /// Convert a ushort[] to a byte[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public byte[] ToByteArray(ushort[] value)
        {
            value = EndiannessWrapper(value);
            byte[] buffer = new byte[value.Length * 2];
            Buffer.BlockCopy(value, 0, buffer, 0, value.Length * 2);
            return buffer;
        }
        #endregion

        #region To SByte
        /// <summary>
        /// Convert a bool[] to a sbyte[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public sbyte[] ToSByteArray(bool[] value)
        {
            return System.Runtime.InteropServices.MemoryMarshal.Cast<byte, sbyte>(ToByteArray(value)).ToArray();
        }

        /// <summary>
        /// Convert a ushort[] to a sbyte[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public sbyte[] ToSByteArray(ushort[] value)
        {
            return System.Runtime.InteropServices.MemoryMarshal.Cast<byte, sbyte>(ToByteArray(value)).ToArray();
        }
        #endregion

        #region To UInt16
        /// <summary>
        /// Convert a bool[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(bool[] value)
        {
            byte[] bytes = ToByteArray(value);
            return ToUInt16Array(bytes);
        }

        /// <summary>
        /// Convert a byte[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(byte[] value)
        {
            int count = value.Length / 2;
            if (value.Length % 2 > 0)
            {
                count++;
            }
            ushort[] ret = new ushort[count];
            Buffer.BlockCopy(value, 0, ret, 0, value.Length);
            return EndiannessWrapper(ret);
        }

        /// <summary>
        /// Convert a sbyte[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(sbyte[] value)
        {
            return ToUInt16Array((byte[])(object)value);
        }

        /// <summary>
        /// Convert a bool[] to a short[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public short[] ToInt16Array(bool[] value)
        {
            return System.Runtime.InteropServices.MemoryMarshal.Cast<ushort, short>(ToUInt16Array(value)).ToArray();
        }

        /// <summary>
        /// Convert a ushort[] to a short[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public short[] ToInt16Array(ushort[] value)
        {
            return System.Runtime.InteropServices.MemoryMarshal.Cast<ushort, short>(EndiannessWrapper(value)).ToArray();
        }

        /// <summary>
        /// Convert a int[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(int[] value)
        {
            return ToUInt16Array((uint[])(object)value);
        }

        /// <summary>
        /// Convert a uint[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(uint[] value)
        {
            value = EndiannessWrapper(value);
            ushort[] buffer = new ushort[value.Length * 4 / 2];
            Buffer.BlockCopy(value, 0, buffer, 0, value.Length * 4);
            return EndiannessWrapper(buffer);
        }

        /// <summary>
        /// Convert a ushort[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(ushort[] value)
        {
            return EndiannessWrapper(value);
        }

        /// <summary>
        /// Convert a short[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(short[] value)
        {
            return ToUInt16Array((ushort[])(object)value);
        }

        /// <summary>
        /// Convert a ulong[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(ulong[] value)
        {
            value = EndiannessWrapper(value);
            uint[] buffer = new uint[value.Length * 8 / 4];
            Buffer.BlockCopy(value, 0, buffer, 0, value.Length * 8);
            return ToUInt16Array(buffer);
        }

        /// <summary>
        /// Convert a float[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(float[] value)
        {
            uint[] buffer = new uint[value.Length * 4 / 4];
            Buffer.BlockCopy(value, 0, buffer, 0, value.Length * 4);
            return ToUInt16Array(buffer);
        }

        /// <summary>
        /// Convert a double[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(double[] value)
        {
            ulong[] buffer = new ulong[value.Length * 8 / 8];
            Buffer.BlockCopy(value, 0, buffer, 0, value.Length * 8);
            return ToUInt16Array(buffer);
        }

        /// <summary>
        /// Convert a long[] to a ushort[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ushort[] ToUInt16Array(long[] value)
        {
            return ToUInt16Array((ulong[])(object)value);
        }
        #endregion

        #region To UInt32
        /// <summary>
        /// Convert a bool[] to a uint[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public uint[] ToUInt32Array(bool[] value)
        {
            ushort[] buffer = ToUInt16Array(value);
            uint[] ret = new uint[(buffer.Length * 2 + 3) / 4];
            Buffer.BlockCopy(buffer, 0, ret, 0, buffer.Length * 2);
            ret = EndiannessWrapper(ret);
            return ret;
        }

        /// <summary>
        /// Convert a bool[] to a int[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public int[] ToInt32Array(bool[] value)
        {
            return System.Runtime.InteropServices.MemoryMarshal.Cast<uint, int>(ToUInt32Array(value)).ToArray();
        }

        /// <summary>
        /// Convert a ushort[] to a int[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public int[] ToInt32Array(ushort[] value)
        {
            return System.Runtime.InteropServices.MemoryMarshal.Cast<uint, int>(ToUInt32Array(value)).ToArray();
        }

        /// <summary>
        /// Convert a ushort[] to a uint[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public uint[] ToUInt32Array(ushort[] value)
        {
            value = EndiannessWrapper(value);
            uint[] ret = new uint[value.Length * 2 / 4];
            Buffer.BlockCopy(value, 0, ret, 0, value.Length * 2);
            return EndiannessWrapper(ret);
        }
        #endregion

        #region To UInt64
        /// <summary>
        /// Convert a bool[] to a ulong[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ulong[] ToUInt64Array(bool[] value)
        {
            uint[] buffer = ToUInt32Array(value);
            ulong[] ret = new ulong[(buffer.Length * 4 + 7) / 8];
            Buffer.BlockCopy(buffer, 0, ret, 0, buffer.Length * 4);
            return EndiannessWrapper(ret);
        }

        /// <summary>
        /// Convert a bool[] to a long[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public long[] ToInt64Array(bool[] value)
        {
            return System.Runtime.InteropServices.MemoryMarshal.Cast<ulong, long>(ToUInt64Array(value)).ToArray();
        }

        /// <summary>
        /// Convert a ushort[] to a long[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public long[] ToInt64Array(ushort[] value)
        {
            return System.Runtime.InteropServices.MemoryMarshal.Cast<ulong, long>(ToUInt64Array(value)).ToArray();
        }

        /// <summary>
        /// Convert a ushort[] to a ulong[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ulong[] ToUInt64Array(ushort[] value)
        {
            uint[] buffer = ToUInt32Array(value);
            return ToUInt64Array(buffer);
        }

        /// <summary>
        /// Convert a uint[] to a ulong[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public ulong[] ToUInt64Array(uint[] value)
        {
            ulong[] ret = new ulong[value.Length * 4 / 8];
            Buffer.BlockCopy(value, 0, ret, 0, value.Length * 4);
            ret = EndiannessWrapper(ret);
            return ret;
        }
        #endregion

        #region To Float
        /// <summary>
        /// Convert a bool[] to a float[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public float[] ToFloatArray(bool[] value)
        {
            ushort[] buffer = ToUInt16Array(value);
            buffer = EndiannessWrapper(buffer);
            return ToFloatArray(buffer);
        }

        /// <summary>
        /// Convert a ushort[] to a float[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public float[] ToFloatArray(ushort[] value)
        {
            byte[] buffer = ToByteArray(value);
            var count = buffer.Length / 4;
            float[] ret = new float[count];

            for (int i = 0; i < count; i++)
            {
                ret[i] = System.BitConverter.ToSingle(buffer, i * 4);
            }

            ret = EndiannessWrapper(ret);
            return ret;
        }
        #endregion

        #region To Double
        /// <summary>
        /// Convert a ushort[] to a double[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public double[] ToDoubleArray(ushort[] value)
        {
            byte[] buffer = ToByteArray(value);
            uint[] ubuffer = new uint[value.Length * 2 / 4];

            Buffer.BlockCopy(buffer, 0, ubuffer, 0, value.Length * 2);
            ubuffer = EndiannessWrapper(ubuffer);
            Buffer.BlockCopy(ubuffer, 0, buffer, 0, buffer.Length);

            var count = buffer.Length / 8;
            double[] ret = new double[count];

            for (int i = 0; i < count; i++)
            {
                ret[i] = System.BitConverter.ToDouble(buffer, i * 8);
            }

            return EndiannessWrapper(ret);
        }

        /// <summary>
        /// Convert a bool[] to a double[].
        /// </summary>
        /// <param name="value">Value to convert.</param>
        public double[] ToDoubleArray(bool[] value)
        {
            ushort[] buffer = ToUInt16Array(value);
            buffer = EndiannessWrapper(buffer);
            return ToDoubleArray(buffer);
        }
        #endregion

        public Converter GetOverride(EndiannessSettings settings)
        {
            if (settings == null) return this;
            return new Converter(EndiannessSetting.Override(settings));
        }

        #region override endianness
        private short[] EndiannessWrapper(short[] value)
        {
            short[] ret = new short[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                ret[i] = (EndiannessWrapper(value[i]));
            }
            return ret;
        }
        private ushort[] EndiannessWrapper(ushort[] value)
        {
            ushort[] ret = new ushort[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                ret[i] = (EndiannessWrapper(value[i]));
            }
            return ret;
        }
        private int[] EndiannessWrapper(int[] value)
        {
            int[] ret = new int[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                ret[i] = (EndiannessWrapper(value[i]));
            }
            return ret;
        }
        private uint[] EndiannessWrapper(uint[] value)
        {
            uint[] ret = new uint[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                ret[i] = (EndiannessWrapper(value[i]));
            }
            return ret;
        }
        private float[] EndiannessWrapper(float[] value)
        {
            float[] ret = new float[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                ret[i] = (EndiannessWrapper(value[i]));
            }
            return ret;
        }
        private long[] EndiannessWrapper(long[] value)
        {
            long[] ret = new long[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                ret[i] = (EndiannessWrapper(value[i]));
            }
            return ret;
        }
        private ulong[] EndiannessWrapper(ulong[] value)
        {
            ulong[] ret = new ulong[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                ret[i] = (EndiannessWrapper(value[i]));
            }
            return ret;
        }
        private double[] EndiannessWrapper(double[] value)
        {
            double[] ret = new double[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                ret[i] = (EndiannessWrapper(value[i]));
            }
            return ret;
        }

        private short EndiannessWrapper(short value)
        {
            short ret;
            if (BitConverter.IsLittleEndian)
            {
                if (ByteOrder == Endianness.LittleEndian)
                    ret = value;
                else
                    ret = Reverse(value);
            }
            else
            {
                if (ByteOrder == Endianness.LittleEndian)
                    ret = Reverse(value);
                else
                    ret = value;
            }
            return ret;
        }

        private ushort EndiannessWrapper(ushort value)
        {
            ushort ret;
            if (BitConverter.IsLittleEndian)
            {
                if (ByteOrder == Endianness.LittleEndian)
                    ret = value;
                else
                    ret = Reverse(value);
            }
            else
            {
                if (ByteOrder == Endianness.LittleEndian)
                    ret = Reverse(value);
                else
                    ret = value;
            }
            return ret;
        }

        private int EndiannessWrapper(int value)
        {
            int ret;
            if (BitConverter.IsLittleEndian)
            {
                if (WordOrder == Endianness.LittleEndian)
                    ret = value;
                else
                    ret = Reverse(value);
            }
            else
            {
                if (WordOrder == Endianness.LittleEndian)
                    ret = Reverse(value);
                else
                    ret = value;
            }
            return ret;
        }

        private uint EndiannessWrapper(uint value)
        {
            uint ret;
            if (BitConverter.IsLittleEndian)
            {
                if (WordOrder == Endianness.LittleEndian)
                    ret = value;
                else
                    ret = Reverse(value);
            }
            else
            {
                if (WordOrder == Endianness.LittleEndian)
                    ret = Reverse(value);
                else
                    ret = value;
            }
            return ret;
        }

        private float EndiannessWrapper(float value)
        {
            float ret;
            if (BitConverter.IsLittleEndian)
            {
                if (WordOrder == Endianness.LittleEndian)
                    ret = value;
                else
                    ret = Reverse(value);
            }
            else
            {
                if (WordOrder == Endianness.LittleEndian)
                    ret = Reverse(value);
                else
                    ret = value;
            }
            return ret;
        }

        private long EndiannessWrapper(long value)
        {
            long ret;
            if (BitConverter.IsLittleEndian)
            {
                if (DWordOrder == Endianness.LittleEndian)
                    ret = value;
                else
                    ret = Reverse(value);
            }
            else
            {
                if (DWordOrder == Endianness.LittleEndian)
                    ret = Reverse(value);
                else
                    ret = value;
            }
            return ret;
        }

        private ulong EndiannessWrapper(ulong value)
        {
            ulong ret;
            if (BitConverter.IsLittleEndian)
            {
                if (DWordOrder == Endianness.LittleEndian)
                    ret = value;
                else
                    ret = Reverse(value);
            }
            else
            {
                if (DWordOrder == Endianness.LittleEndian)
                    ret = Reverse(value);
                else
                    ret = value;
            }
            return ret;
        }

        private double EndiannessWrapper(double value)
        {
            double ret;
            if (BitConverter.IsLittleEndian)
            {
                if (DWordOrder == Endianness.LittleEndian)
                    ret = value;
                else
                    ret = Reverse(value);
            }
            else
            {
                if (DWordOrder == Endianness.LittleEndian)
                    ret = Reverse(value);
                else
                    ret = value;
            }
            return ret;
        }

        /// <summary>
        /// Reverse order of the bytes in a short.
        /// </summary>
        /// <param name="value">Value to flip byte order.</param>
        private static short Reverse(short value)
        {
            return (short)(((value & 0xFF) << 8) | ((value & 0xFF00) >> 8));
        }

        /// <summary>
        /// Reverse order of the bytes in a ushort.
        /// </summary>
        /// <param name="value">Value to flip byte order.</param>
        private static ushort Reverse(ushort value)
        {
            return (ushort)(((value & 0xFF) << 8) | ((value & 0xFF00) >> 8));
        }

        /// <summary>
        /// Reverse order of the words in a int.
        /// </summary>
        /// <param name="value">Value to flip word order.</param>
        private static int Reverse(int value)
        {
            return (int)(((value & 0xFFFF) << 16) | ((value & 0xFFFF0000) >> 16));
        }

        /// <summary>
        /// Reverse order of the words in a float.
        /// </summary>
        /// <param name="value">Value to flip word order.</param>
        private static float Reverse(float value)
        {
            int u = BitConverter.SingleToInt32Bits(value);
            uint h = (uint)(u & 0xFFFF);
            uint l = (uint)(u & 0xFFFF0000);
            return BitConverter.Int32BitsToSingle((int)(h << 16 | l >> 16));
        }

        /// <summary>
        /// Reverse order of the words in a uint.
        /// </summary>
        /// <param name="value">Value to flip word order.</param>
        private static uint Reverse(uint value)
        {
            return ((value & 0xFFFF) << 16) | ((value & 0xFFFF0000) >> 16);
        }

        /// <summary>
        /// Reverse order of the double words in a ulong.
        /// </summary>
        /// <param name="value">Value to flip double word order.</param>
        private static ulong Reverse(ulong value)
        {
            return ((value & 0xFFFFFFFF) << 32) | ((value & 0xFFFFFFFF00000000) >> 32);
        }

        /// <summary>
        /// Reverse order of the double words in a long.
        /// </summary>
        /// <param name="value">Value to flip double word order.</param>
        private static long Reverse(long value)
        {
            return ((value & 0xFFFFFFFF) << 32) | (long)(((ulong)value & 0xFFFFFFFF00000000) >> 32);
        }

        /// <summary>
        /// Reverse order of the double words in a double.
        /// </summary>
        /// <param name="value">Value to flip double word order.</param>
        private static double Reverse(double value)
        {
            long u = BitConverter.DoubleToInt64Bits(value);
            ulong h = (ulong)(u & 0xFFFFFFFF);
            ulong l = (ulong)u & 0xFFFFFFFF00000000;
            return BitConverter.Int64BitsToDouble((long)(h << 32 | l >> 32));
        }
        #endregion
    }
}
