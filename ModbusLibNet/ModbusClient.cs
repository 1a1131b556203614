/*
 * Implements an abstract Modbus master client on top of an NModbus IModbusMaster that a subclass
 * supplies through the Master property. It turns typed read and write requests into coil, discrete
 * input, input register and holding register operations. Requests arrive in one of two ways: as
 * raw addresses through the public ReadX and WriteX methods, or as AccessParameters (parsed from a
 * string or passed in ready-made) that the Read and Write dispatchers route by location and data
 * type. Values pass through a shared Converter built from the client's EndiannessSettings, and
 * single calls can swap it out through GetOverride. Each Modbus request sent to Master sits in a
 * try/catch that rethrows whatever ExceptionWrapper.Convert returns for the failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using NModbus;
using NModbus.Device;

using static ModbusLibNet.AccessParameters;

namespace ModbusLibNet;

/// <summary>
/// Subclasses must provide Connect and the Master instance; the transport is not touched until a
/// request is made, and disposing the client disposes that master.
/// </summary>
public abstract class ModbusClient : IDisposable
{
    /// <summary>
    /// These defaults are applied in the constructor through the virtual timeout setters, so a
    /// subclass override sees them at construction time.
    /// </summary>
    private const int DefaultReceiveTimeout = 2000;
    private const int DefaultTransmitTimeout = 2000;
    private const int DefaultConnectTimeout = 5000;

    /// <summary>
    /// Shared by every call that passes no endianness override; GetOverride derives a per-call
    /// converter from it.
    /// </summary>
    private readonly Converter converter;

    /// <summary>
    /// Stored as a byte, so the UnitId setter's 0–255 check is what keeps the int property and this
    /// field in step.
    /// </summary>
    private byte unitId;

    /// <summary>
    /// Backing stores for the virtual timeout properties; the base class only holds the values and
    /// does nothing else with them.
    /// </summary>
    private int ConnectTimeoutBacking;

    private int ReceiveTimeoutBacking;

    private int TransmitTimeoutBacking;

    /// <summary>
    /// Readonly, so the settings object chosen at construction cannot be replaced later; the
    /// converter is built from this same instance.
    /// </summary>
    private readonly EndiannessSettings endiannessSettings;

    /// <summary>
    /// The unitId argument goes through the UnitId setter, so a value outside 0–255 throws
    /// ArgumentOutOfRangeException from the constructor. All three orders default to little endian.
    /// </summary>
    private protected ModbusClient(int unitId = 0, Endianness byteOrder = Endianness.LittleEndian, Endianness wordOrder = Endianness.LittleEndian, Endianness dwordOrder = Endianness.LittleEndian)
    {
        // These are virtual setters, so a subclass override runs from this base constructor before
        // the subclass constructor body has run; such an override cannot rely on state that body
        // sets up.
        this.ConnectTimeout = DefaultConnectTimeout;
        this.TransmitTimeout = DefaultTransmitTimeout;
        this.ReceiveTimeout = DefaultReceiveTimeout;
        this.UnitId = unitId;

        endiannessSettings = new EndiannessSettings(byteOrder, wordOrder, dwordOrder);

        // Must come after the settings assignment above: EndiannessSetting reads
        // endiannessSettings, which would still be null if the Converter were created first.
        converter = new Converter(this.EndiannessSetting);
    }

    /// <summary>
    /// Every Modbus request in this class goes through this master. Dispose(true) disposes it, so a
    /// subclass must keep returning the same instance for that to release it.
    /// </summary>
    private protected abstract IModbusMaster Master { get; }

    /// <summary>
    /// Virtual so a subclass can forward the value to its transport; the base setter only stores
    /// it, with no range check, so zero or negative values are kept as given.
    /// </summary>
    public virtual int ConnectTimeout
    {
        get => this.ConnectTimeoutBacking;

        set
        {
            this.ConnectTimeoutBacking = value;
        }
    }

    public virtual int ReceiveTimeout
    {
        get => this.ReceiveTimeoutBacking;

        set
        {
            this.ReceiveTimeoutBacking = value;
        }
    }

    public virtual int TransmitTimeout
    {
        get => this.TransmitTimeoutBacking;

        set
        {
            this.TransmitTimeoutBacking = value;
        }
    }

    /// <summary>
    ///     Gets or sets the unit ID (slave ID).
    /// </summary>
    /// <value>
    ///     The unit ID.
    /// </value>
    public int UnitId
    {
        get => this.unitId;

        set
        {
            // Rejects anything that does not fit in a byte: 255 is stored, 256 or -1 throws, and
            // the stored value stays unchanged on failure.
            if (value is > 255 or < 0)
            {
                var name = nameof(this.UnitId);
                var message = $"{nameof(this.UnitId)} must be greater than or equal to {byte.MinValue} and less than or equal to {byte.MaxValue}";

                throw new ArgumentOutOfRangeException(paramName: name, message: message);
            }

            this.unitId = (byte)value;
        }
    }

    /// <summary>
    /// ByteOrder, WordOrder and DwordOrder below read through to this object rather than holding
    /// their own copies.
    /// </summary>
    public EndiannessSettings EndiannessSetting => this.endiannessSettings;

    public Endianness ByteOrder => this.EndiannessSetting.ByteOrder;

    public Endianness WordOrder => this.EndiannessSetting.WordOrder;

    public Endianness DwordOrder => this.EndiannessSetting.DwordOrder;

    /// <summary>
    ///     Closes this connection.
    /// </summary>
    public void Close() => this.Dispose();

    /// <summary>
    /// Closes the current connection.
    /// </summary>
    public void Dispose()
    {
        // Dispose(true) releases the master. SuppressFinalize follows the standard pattern, since
        // this class declares no finalizer of its own.
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Checks to see if the connection is still valid.
    /// </summary>
    /// <param name="readValue">if set to <c>true</c> attempts to read from the device.</param>
    public virtual void CheckConnection(bool readValue = true)
    {
        // With readValue false nothing is checked and the method returns at once. Only a
        // SlaveException coming out of the read is swallowed; any other exception reaching this
        // point propagates to the caller.
        if (readValue)
        {
            try
            {
                // Reads one holding register at address 65535 (ushort.MaxValue) on the client's
                // own UnitId. The value is discarded; only whether the exchange completes matters.
                _ = this.ReadHoldingRegisters(startAddress: ushort.MaxValue, numRegisters: 1);

                return;
            }
            catch (SlaveException)
            {
                //If the only problem is that the read fails, then we know the connection is still good
            }
        }
    }

    /// <summary>
    /// Subclasses set up their transport and Master here; the base class never calls it itself.
    /// </summary>
    public abstract void Connect();

    /// <summary>
    /// No-op by default; subclasses may override it.
    /// </summary>
    public virtual void Open()
    {
    }

    public object Read(string accessParams)
    {
        // Passes null for useOneBasedAddressing, leaving that choice to AccessParameters while it
        // parses the string.
        object response = this.Read(accessParams: new AccessParameters(parameters: accessParams, useOneBasedAddressing: null));

        return response;
    }

    /// <summary>
    /// Dispatches first on Location, then on Type, works out how many Modbus units one request
    /// needs, reads them, and converts them with the per-request converter. Bit areas (coils,
    /// discrete inputs) spend 8, 16, 32 or 64 bits per value. Register areas spend 1, 2 or 4
    /// registers per 16-, 32- or 64-bit value, and Bit, Byte and SByte are packed inside registers
    /// using Offset. An unsupported type throws NotImplementedException and an unknown location
    /// throws ArgumentException, both before any request is sent.
    /// </summary>
    public object Read(AccessParameters accessParams)
    {
        object results;
        // AccessParameters picks the converter, given the client's as a base; every conversion in
        // this method uses the result.
        var convert = accessParams.GetConverter(converter: this.converter);
        // A UnitId carried in the request wins over the client's own UnitId; see ParseUnitId.
        var unitId = this.ParseUnitId(accessParams.UnitId);

        if (accessParams.Location is DataLocation.Enum.Coil)
        {
            if (accessParams.Type == DataType.Enum.Bit)
            {
                // Bits are returned exactly as the master delivers them, with no converter step,
                // Length coils from StartAddress.
                results = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: accessParams.Length);
            }
            else if (accessParams.Type == DataType.Enum.Byte)
            {
                // Each value spans consecutive coils. Length 3 reads 24 coils from StartAddress
                // and packs them into 3 bytes. The count is cast to ushort, so under default
                // unchecked arithmetic 8 * Length must stay within 65535.
                var bits = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: (ushort)(8 * accessParams.Length));
                results = convert.ToByteArray(bits);
            }
            else if (accessParams.Type == DataType.Enum.SByte)
            {
                var bits = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: (ushort)(8 * accessParams.Length));
                results = convert.ToSByteArray(bits);
            }
            else if (accessParams.Type == DataType.Enum.Word)
            {
                var bits = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: (ushort)(16 * accessParams.Length));
                results = convert.ToUInt16Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.Int16)
            {
                var bits = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: (ushort)(16 * accessParams.Length));
                results = convert.ToInt16Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.DWord)
            {
                var bits = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: (ushort)(32 * accessParams.Length));
                results = convert.ToUInt32Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.Int32)
            {
                var bits = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: (ushort)(32 * accessParams.Length));
                results = convert.ToInt32Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.ULong)
            {
                var bits = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: (ushort)(64 * accessParams.Length));
                results = convert.ToUInt64Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.Long)
            {
                var bits = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: (ushort)(64 * accessParams.Length));
                results = convert.ToInt64Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.Float)
            {
                // Float takes 32 coils per value and Double 64, the same widths as DWord and
                // ULong; only the final conversion differs.
                var bits = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: (ushort)(32 * accessParams.Length));
                results = convert.ToFloatArray(bits);
            }
            else if (accessParams.Type == DataType.Enum.Double)
            {
                var bits = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numCoils: (ushort)(64 * accessParams.Length));
                results = convert.ToDoubleArray(bits);
            }
            else
            {
                throw new NotImplementedException($"Support for {accessParams.Type} in {accessParams.Location} is not yet supported.");
            }
        }
        else if (accessParams.Location is DataLocation.Enum.DiscreteInput)
        {
            // Same shape as the coil branch, but reads through the public ReadDiscreteInputs,
            // which calls Master.ReadInputs.
            if (accessParams.Type == DataType.Enum.Bit)
            {
                results = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: accessParams.Length);
            }
            else if (accessParams.Type == DataType.Enum.Byte)
            {
                var bits = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: (ushort)(8 * accessParams.Length));
                results = convert.ToByteArray(bits);
            }
            else if (accessParams.Type == DataType.Enum.SByte)
            {
                var bits = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: (ushort)(8 * accessParams.Length));
                results = convert.ToSByteArray(bits);
            }
            else if (accessParams.Type == DataType.Enum.Word)
            {
                var bits = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: (ushort)(16 * accessParams.Length));
                results = convert.ToUInt16Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.Int16)
            {
                var bits = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: (ushort)(16 * accessParams.Length));
                results = convert.ToInt16Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.DWord)
            {
                var bits = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: (ushort)(32 * accessParams.Length));
                results = convert.ToUInt32Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.Int32)
            {
                var bits = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: (ushort)(32 * accessParams.Length));
                results = convert.ToInt32Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.ULong)
            {
                var bits = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: (ushort)(64 * accessParams.Length));
                results = convert.ToUInt64Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.Long)
            {
                var bits = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: (ushort)(64 * accessParams.Length));
                results = convert.ToInt64Array(bits);
            }
            else if (accessParams.Type == DataType.Enum.Float)
            {
                var bits = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: (ushort)(32 * accessParams.Length));
                results = convert.ToFloatArray(bits);
            }
            else if (accessParams.Type == DataType.Enum.Double)
            {
                var bits = this.ReadDiscreteInputs(unitId: unitId, startAddress: accessParams.StartAddress, numInputs: (ushort)(64 * accessParams.Length));
                results = convert.ToDoubleArray(bits);
            }
            else
            {
                throw new NotImplementedException($"Support for {accessParams.Type} in {accessParams.Location} is not yet supported.");
            }
        }
        else if (accessParams.Location is DataLocation.Enum.InputRegister)
        {
            // In register areas a Bit request addresses bits within registers: Offset counts bits
            // from bit 0 of the register at StartAddress.
            if (accessParams.Type == DataType.Enum.Bit)
            {
                // Registers needed = ceil((Length + Offset) / 16). Length 20, Offset 5 gives 25
                // bits, so 1 full register plus 1 for the 9 left over, 2 in all. The 32 converted
                // bools are then cut with Skip(5).Take(20). Length 11, Offset 5 fits exactly in 1
                // register.
                var registers = (ushort)((accessParams.Length + accessParams.Offset) / 16 + (((accessParams.Length + accessParams.Offset) % 16) > 0 ? 1 : 0));
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: registers);
                results = convert.ToBoolArray(words).Skip(accessParams.Offset).Take(accessParams.Length).ToArray();
            }
            else if (accessParams.Type == DataType.Enum.Byte)
            {
                // Offset counts bytes here. The read starts Offset/2 registers in, and Offset % 2
                // picks the byte inside that register. Length 3, Offset 3: numReg = ceil((3 + 1) /
                // 2) = 2, start = StartAddress + 1, 4 bytes are read, and the span takes bytes 1
                // to 3.
                var numReg = Math.Ceiling((double)(accessParams.Length + accessParams.Offset % 2) / 2);
                var offset = Math.Floor((double)accessParams.Offset / 2);
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: (ushort)(accessParams.StartAddress + offset), numRegisters: (ushort)numReg);

                results = convert.ToByteArray(words).AsSpan(accessParams.Offset % 2, accessParams.Length).ToArray();
            }
            else if (accessParams.Type == DataType.Enum.SByte)
            {
                // Identical arithmetic to the Byte case; only the element type of the result
                // differs.
                var numReg = Math.Ceiling((double)(accessParams.Length + accessParams.Offset % 2) / 2);
                var offset = Math.Floor((double)accessParams.Offset / 2);
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: (ushort)(accessParams.StartAddress + offset), numRegisters: (ushort)numReg);

                results = convert.ToSByteArray(words).AsSpan(accessParams.Offset % 2, accessParams.Length).ToArray();
            }
            else if (accessParams.Type == DataType.Enum.Word)
            {
                // One register per value; Offset plays no part for Word and the wider types in
                // reads.
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: accessParams.Length);
                results = convert.ToUInt16Array(words);
            }
            else if (accessParams.Type == DataType.Enum.Int16)
            {
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: accessParams.Length);
                results = convert.ToInt16Array(words);
            }
            else if (accessParams.Type == DataType.Enum.DWord)
            {
                // Two registers per value, joined into one 32-bit value by the converter, so
                // Length 3 reads 6 registers.
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(2 * accessParams.Length));
                results = convert.ToUInt32Array(words);
            }
            else if (accessParams.Type == DataType.Enum.Int32)
            {
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(2 * accessParams.Length));
                results = convert.ToInt32Array(words);
            }
            else if (accessParams.Type == DataType.Enum.ULong)
            {
                // Four registers per 64-bit value, so Length 2 reads 8 registers.
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(4 * accessParams.Length));
                results = convert.ToUInt64Array(words);
            }
            else if (accessParams.Type == DataType.Enum.Long)
            {
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(4 * accessParams.Length));
                results = convert.ToInt64Array(words);
            }
            else if (accessParams.Type == DataType.Enum.Float)
            {
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(2 * accessParams.Length));
                results = convert.ToFloatArray(words);
            }
            else if (accessParams.Type == DataType.Enum.Double)
            {
                var words = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(4 * accessParams.Length));
                results = convert.ToDoubleArray(words);
            }
            else
            {
                throw new NotImplementedException($"Support for {accessParams.Type} in {accessParams.Location} is not yet supported.");
            }
        }
        else if (accessParams.Location is DataLocation.Enum.HoldingRegister)
        {
            // Same arithmetic as the input register branch above, but read through
            // ReadHoldingRegistersPriv.
            if (accessParams.Type == DataType.Enum.Bit)
            {
                var registers = (ushort)((accessParams.Length + accessParams.Offset) / 16 + (((accessParams.Length + accessParams.Offset) % 16) > 0 ? 1 : 0));
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: registers);
                results = convert.ToBoolArray(words).Skip(accessParams.Offset).Take(accessParams.Length).ToArray();
            }
            else if (accessParams.Type == DataType.Enum.Byte)
            {
                var numReg = Math.Ceiling((double)(accessParams.Length + accessParams.Offset % 2) / 2);
                var offset = Math.Floor((double)accessParams.Offset / 2);
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: (ushort)(accessParams.StartAddress + offset), numRegisters: (ushort)numReg);

                results = convert.ToByteArray(words).AsSpan(accessParams.Offset % 2, accessParams.Length).ToArray();
            }
            else if (accessParams.Type == DataType.Enum.SByte)
            {
                var numReg = Math.Ceiling((double)(accessParams.Length + accessParams.Offset % 2) / 2);
                var offset = Math.Floor((double)accessParams.Offset / 2);
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: (ushort)(accessParams.StartAddress + offset), numRegisters: (ushort)numReg);

                results = convert.ToSByteArray(words).AsSpan(accessParams.Offset % 2, accessParams.Length).ToArray();
            }
            else if (accessParams.Type == DataType.Enum.Word)
            {
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: accessParams.Length);
                results = convert.ToUInt16Array(words);
            }
            else if (accessParams.Type == DataType.Enum.Int16)
            {
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: accessParams.Length);
                results = convert.ToInt16Array(words);
            }
            else if (accessParams.Type == DataType.Enum.DWord)
            {
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(2 * accessParams.Length));
                results = convert.ToUInt32Array(words);
            }
            else if (accessParams.Type == DataType.Enum.Int32)
            {
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(2 * accessParams.Length));
                results = convert.ToInt32Array(words);
            }
            else if (accessParams.Type == DataType.Enum.ULong)
            {
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(4 * accessParams.Length));
                results = convert.ToUInt64Array(words);
            }
            else if (accessParams.Type == DataType.Enum.Long)
            {
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(4 * accessParams.Length));
                results = convert.ToInt64Array(words);
            }
            else if (accessParams.Type == DataType.Enum.Float)
            {
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(2 * accessParams.Length));
                results = convert.ToFloatArray(words);
            }
            else if (accessParams.Type == DataType.Enum.Double)
            {
                var words = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: accessParams.StartAddress, numRegisters: (ushort)(4 * accessParams.Length));
                results = convert.ToDoubleArray(words);
            }
            else
            {
                throw new NotImplementedException($"Support for {accessParams.Type} in {accessParams.Location} is not yet supported.");
            }
        }
        else
        {
            // Reached only if Location holds none of the four handled values.
            throw new ArgumentException("Invalid location", nameof(accessParams));
        }

        // A single value comes back as the element itself rather than a one-element array; for
        // example, Length 1 on Float yields a boxed float. Any other Length returns the whole
        // array. The cast to Array needs the branch result to be an array.
        if (accessParams.Length is 1)
        {
            return ((Array)results).GetValue(0);
        }

        return results;
    }

    public void Write(string accessParams, object data)
    {
        // Parses the string exactly as the string overload of Read does, then hands off to the
        // typed overload.
        var parsed = new AccessParameters(parameters: accessParams, useOneBasedAddressing: null);

        this.Write(accessParams: parsed, data);
    }

    /// <summary>
    /// Only coils and holding registers are writable; discrete inputs and input registers throw
    /// InvalidOperationException before anything is sent to the device.
    /// </summary>
    public void Write(AccessParameters accessParams, object data)
    {
        if (accessParams.Location is DataLocation.Enum.Coil)
        {
            this.WriteCoils(accessParams: accessParams, data);
        }
        else if (accessParams.Location is DataLocation.Enum.DiscreteInput)
        {
            throw new InvalidOperationException("Discrete inputs are read only by design in the Modbus specification; this operation is not allowed.");
        }
        else if (accessParams.Location is DataLocation.Enum.HoldingRegister)
        {
            this.WriteRegister(accessParams: accessParams, data: data);
        }
        else if (accessParams.Location is DataLocation.Enum.InputRegister)
        {
            throw new InvalidOperationException("Input registers are read only by design in the Modbus specification; this operation is not allowed.");
        }
        else
        {
            throw new ArgumentException("Invalid location");
        }
    }

    /// <summary>
    ///     See NModbus.IModbusMaster.ReadCoils
    /// </summary>
    public bool[] ReadCoils(byte unitId, ushort startAddress, ushort numCoils, EndiannessSettings endiannessSetting = null)
    {
        // Reads through the wrapped master, then runs the bools through the converter, which
        // endiannessSetting can override for this call only.
        var res = this.ReadCoilsPriv(slaveAddress: unitId, startAddress: startAddress, numCoils: numCoils);

        var conv = this.converter.GetOverride(endiannessSetting);
        return conv.ToBoolArray(res);
    }

    /// <summary>
    ///     See NModbus.IModbusMaster.ReadCoils
    /// </summary>
    public bool[] ReadCoils(ushort startAddress, ushort numCoils, EndiannessSettings endiannessSetting = null)
    {
        // Same as the overload above, but addressed to the client's current UnitId.
        var res = this.ReadCoilsPriv(slaveAddress: (byte)this.UnitId, startAddress: startAddress, numCoils: numCoils);
        var conv = this.converter.GetOverride(endiannessSetting);
        return conv.ToBoolArray(res);
    }

    /// <summary>
    ///     See NModbus.IModbusMaster.WriteSingleCoil
    /// </summary>
    public void WriteSingleCoil(byte unitId, ushort coilAddress, bool value) => this.WriteSingleCoilPriv(unitId: unitId, coilAddress: coilAddress, value: value);

    /// <summary>
    ///     See NModbus.IModbusMaster.WriteSingleCoil
    /// </summary>
    public void WriteSingleCoil(ushort coilAddress, bool value) => this.WriteSingleCoilPriv(unitId: (byte)this.UnitId, coilAddress: coilAddress, value: value);

    /// <summary>
    ///     See NModbus.IModbusMaster.WriteMultipleCoils
    /// </summary>
    public void WriteMultipleCoils(byte unitId, ushort startAddress, bool[] data) => this.WriteMultipleCoilsPriv(slaveAddress: unitId, startAddress: startAddress, data);

    /// <summary>
    ///     See NModbus.IModbusMaster.WriteMultipleCoils
    /// </summary>
    public void WriteMultipleCoils(ushort startAddress, bool[] data) => this.WriteMultipleCoilsPriv(slaveAddress: (byte)this.UnitId, startAddress: startAddress, data);

    /// <summary>
    /// numCoils counts output bytes here, not coils: numCoils 2 reads 16 coils and returns 2 bytes.
    /// </summary>
    internal byte[] ReadCoilsToByte(byte unitId, ushort startAddress, ushort numCoils, EndiannessSettings endiannessSetting = null)
    {
        var res = this.ReadCoilsPriv(unitId, startAddress, (ushort)(8 * numCoils));

        var conv = this.converter.GetOverride(endiannessSetting);
        return conv.ToByteArray(res);
    }

    /// <summary>
    /// Each returned uint spans 32 coils, so numCoils 2 reads 64 coils.
    /// </summary>
    internal uint[] ReadCoilsToDWord(byte unitId, ushort startAddress, ushort numCoils, EndiannessSettings endiannessSetting = null)
    {
        var res = this.ReadCoilsPriv(unitId, startAddress, (ushort)(32 * numCoils));

        var conv = this.converter.GetOverride(endiannessSetting);
        return conv.ToUInt32Array(res);
    }

    /// <summary>
    /// Each returned ushort spans 16 coils.
    /// </summary>
    internal ushort[] ReadCoilsToWord(byte unitId, ushort startAddress, ushort numCoils, EndiannessSettings endiannessSetting = null)
    {
        var res = this.ReadCoilsPriv(unitId, startAddress, (ushort)(16 * numCoils));

        var conv = this.converter.GetOverride(endiannessSetting);
        return conv.ToUInt16Array(res);
    }

    internal void WriteCoilsByte(byte unitId, ushort startAddress, byte[] data, EndiannessSettings endiannessSetting = null)
    {
        // The converter expands every byte into bits, and all of them are written from
        // startAddress, so 2 bytes write 16 coils.
        var bits = this.converter.GetOverride(endiannessSetting).ToBoolArray(data);

        this.WriteMultipleCoilsPriv(slaveAddress: unitId, startAddress: startAddress, data: bits);
    }

    internal void WriteMultipleCoils(byte unitId, ushort startAddress, bool[] data, int n)
    {
        // Writes only the first n values. An n larger than data.Length throws before any request,
        // and a negative n makes AsSpan throw.
        if (n > data.Length)
        {
            throw new ArgumentOutOfRangeException("n", "n cannot exceed the length of your input");
        }

        ReadOnlySpan<bool> segment = data.AsSpan(0, n);
        var writeData = segment.ToArray();

        this.WriteMultipleCoils(unitId, startAddress, writeData);
    }

    /// <summary>
    ///     See NModbus.IModbusMaster.ReadDiscreteInputs
    /// </summary>
    public bool[] ReadDiscreteInputs(byte unitId, ushort startAddress, ushort numInputs)
    {
        // Unlike the other public reads, this returns the master's bools as they are, with no
        // converter step.
        try
        {
            var res = this.Master.ReadInputs(slaveAddress: unitId, startAddress: startAddress, numInputs: numInputs);
            return res;
        }
        catch (Exception e)
        {
            throw ExceptionWrapper.Convert(e);
        }
    }

    /// <summary>
    ///     See NModbus.IModbusMaster.ReadDiscreteInputs
    /// </summary>
    public bool[] ReadDiscreteInputs(ushort startAddress, ushort numInputs)
    {
        try
        {
            var res = this.Master.ReadInputs(slaveAddress: (byte)this.UnitId, startAddress: startAddress, numInputs: numInputs);
            return res;
        }
        catch (Exception e)
        {
            throw ExceptionWrapper.Convert(e);
        }
    }

    internal byte[] ReadDiscreteInputsToByte(byte unitId, ushort startAddress, ushort numCoils)
    {
        // Packs with the GetBytes extension rather than the converter, so no endianness setting
        // reaches this path; numCoils counts bytes, 8 inputs each.
        var res = this.ReadDiscreteInputs(unitId, startAddress, (ushort)(8 * numCoils)).GetBytes();
        return res;
    }

    internal uint[] ReadDiscreteInputsToDWord(byte unitId, ushort startAddress, ushort numCoils)
    {
        // numCoils counts uint values here, 32 inputs each, packed by the GetUInt32 extension.
        var res = this.ReadDiscreteInputs(unitId, startAddress, (ushort)(32 * numCoils)).GetUInt32();
        return res;
    }

    internal ushort[] ReadDiscreteInputsToWord(byte unitId, ushort startAddress, ushort numCoils)
    {
        // numCoils counts ushort values here, 16 inputs each, packed by the GetUInt16 extension.
        var res = this.ReadDiscreteInputs(unitId, startAddress, (ushort)(16 * numCoils)).GetUInt16();
        return res;
    }

    /// <summary>
    ///     See NModbus.IModbusMaster.ReadHoldingRegisters
    /// </summary>
    public ushort[] ReadHoldingRegisters(byte unitId, ushort startAddress, ushort numRegisters, EndiannessSettings endiannessSetting = null)
    {
        // The raw registers pass through the converter, so a per-call endianness override can
        // change the returned words.
        var res = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: startAddress, numRegisters: numRegisters);

        var conv = this.converter.GetOverride(endiannessSetting);
        return conv.ToUInt16Array(res);
    }

    /// <summary>
    ///     See NModbus.IModbusMaster.ReadHoldingRegisters
    /// </summary>
    public ushort[] ReadHoldingRegisters(ushort startAddress, ushort numRegisters, EndiannessSettings endiannessSetting = null)
    {
        var res = this.ReadHoldingRegistersPriv(slaveAddress: (byte)this.UnitId, startAddress: startAddress, numRegisters: numRegisters);

        var conv = this.converter.GetOverride(endiannessSetting);
        return conv.ToUInt16Array(res);
    }

    /// <summary>
    ///     See NModbus.IModbusMaster.WriteSingleRegister
    /// </summary>
    public void WriteSingleRegister(byte unitId, ushort registerAddress, ushort value, EndiannessSettings endiannessSetting = null)
    {
        // The value goes through the converter before it is sent, so byte-order settings can
        // change what reaches the device; [0] takes the single register back out.
        var conv = this.converter.GetOverride(endiannessSetting);
        value = conv.ToUInt16Array(value)[0];

        this.WriteSingleRegisterPriv(slaveAddress: unitId, registerAddress: registerAddress, value: value);
    }

    public void WriteSingleRegister(ushort registerAddress, ushort value, EndiannessSettings endiannessSetting = null)
    {
        var conv = this.converter.GetOverride(endiannessSetting);
        value = conv.ToUInt16Array(value)[0];

        this.WriteSingleRegisterPriv(slaveAddress: (byte)this.UnitId, registerAddress: registerAddress, value: value);
    }

    /// <summary>
    ///     See NModbus.IModbusMaster.WriteMultipleRegisters
    /// </summary>
    public void WriteMultipleRegisters(byte unitId, ushort startAddress, ushort[] data, EndiannessSettings endiannessSetting = null)
    {
        // No type conversion because it has to be UInt16 to write registers.

        this.WriteMultipleRegistersPriv(unitId, startAddress, data);
    }

    /// <summary>
    ///     See NModbus.IModbusMaster.WriteMultipleRegisters
    /// </summary>
    public void WriteMultipleRegisters(ushort startAddress, ushort[] data, EndiannessSettings endiannessSetting = null) => this.WriteMultipleRegistersPriv(slaveAddress: (byte)this.UnitId, startAddress: startAddress, data);


    /// <summary>
    ///     See NModbus.IModbusMaster.ReadWriteMultipleRegisters
    /// </summary>
    public ushort[] ReadWriteMultipleRegisters(byte unitId, ushort startReadAddress, ushort numRegistersToRead, ushort startWriteAddress, ushort[] writeData, EndiannessSettings endiannessSetting = null)
    {
        // The same converter is applied to the outgoing data and to the registers read back, in
        // that order, in one combined request.
        var conv = this.converter.GetOverride(endiannessSetting);
        writeData = conv.ToUInt16Array(writeData);

        var res = this.ReadWriteMultipleRegistersPriv(slaveAddress: unitId, startReadAddress: startReadAddress, numRegistersToRead: numRegistersToRead, startWriteAddress: startWriteAddress, writeData: writeData);

        return conv.ToUInt16Array(res);
    }

    /// <summary>
    ///     Reads only the mixed-bits from holding register using the specified bit and address offset.
    /// </summary>
    /// <param name="unitId">The unit ID.</param>
    /// <param name="startAddress">The start address.</param>
    /// <param name="numBits">The number of bits to read.</param>
    /// <param name="bitOffset">The bit offset.</param>
    public bool[] ReadHoldingRegistersMixedBits(byte unitId, ushort startAddress, ushort numBits, ushort bitOffset, EndiannessSettings endiannessSetting = null)
    {
        var conv = this.converter.GetOverride(endiannessSetting);
        // One register per 16 bits, plus one for a partial remainder, plus one more whenever
        // bitOffset is nonzero. numBits 20, bitOffset 5 gives 1 + 1 + 1 = 3 registers (48 bits),
        // then Skip(5).Take(20). numBits 16, bitOffset 0 gives 1.
        var numRegs = (ushort)((numBits / 16) + (((numBits % 16) > 0) ? 1 : 0) + ((bitOffset > 0) ? 1 : 0));

        var buf = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: startAddress, numRegisters: numRegs);
        return conv.ToBoolArray(buf).Skip(bitOffset).Take(numBits).ToArray();
    }

    /// <summary>
    /// numRegisters counts uint values, so twice as many registers are read: 3 values read 6
    /// registers.
    /// </summary>
    internal uint[] ReadHoldingRegistersDWord(byte unitId, ushort startAddress, ushort numRegisters, EndiannessSettings endiannessSetting = null)
    {
        var conv = this.converter.GetOverride(endiannessSetting);
        var buf = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: startAddress, numRegisters: (ushort)(2 * numRegisters));

        return conv.ToUInt32Array(buf);
    }

    internal byte[] ReadHoldingRegistersByte(byte unitId, ushort startAddress, ushort numRegisters, ushort offset, EndiannessSettings endiannessSetting = null)
    {
        var conv = this.converter.GetOverride(endiannessSetting);
        // numRegisters counts bytes here. 5 bytes means ceil(5/2) = 3 registers, 6 bytes read and
        // the first 5 returned. The read always starts at the first byte of startAddress.
        var numReg = (ushort)Math.Ceiling((double)numRegisters / 2);
        var buf = this.ReadHoldingRegistersPriv(slaveAddress: unitId, startAddress: startAddress, numRegisters: numReg);
        var data = conv.ToByteArray(buf).AsSpan(0, numRegisters);

        return data.ToArray();
    }

    /// <summary>
    /// Writes n bytes at a byte position inside holding registers. A register holds two bytes, so
    /// when the range starts or ends mid-register the neighbouring byte is read back first and
    /// rewritten unchanged.
    /// </summary>
    internal void WriteRegistersByte(byte unitId, ushort startAddress, byte[] data, int n, int offset, EndiannessSettings endiannessSetting = null)
    {
        ArrayList buf = new ArrayList();

        // Checked before any device access, so a bad n causes no partial read.
        if (n > data.Length)
        {
            throw new ArgumentOutOfRangeException("n", "n cannot exceed the length of your input");
        }

        // Integer division picks the register holding the first target byte: offset 3 gives
        // startAddress + 1.
        var address = (ushort)(startAddress + offset / 2);

        // An odd offset means the first target byte is the second half of a register, so the first
        // half must be preserved.
        if (offset % 2 > 0)
        {
            // With a count of 1, ReadHoldingRegistersByte reads one register and returns its first
            // byte.
            buf.AddRange(this.ReadHoldingRegistersByte(unitId, address, 1, (ushort)(offset - 1), endiannessSetting));
        }

        ReadOnlySpan<byte> segment = data.AsSpan(0, n);
        buf.AddRange(segment.ToArray());

        // An odd end position leaves the second half of the last register outside the range; it is
        // read back so it survives the write.
        if ((offset + n) % 2 > 0)
        {
            // offset 3, n 2: address = start + 1; the prefix byte is read from address, the 2 data
            // bytes follow, and the suffix comes from address + (1 + 2) / 2 = address + 1, taking
            // element [1] of a 2-byte read. That gives 4 bytes, written as 2 registers.
            buf.Add(this.ReadHoldingRegistersByte(unitId, (ushort)(address + (offset % 2 + n) / 2), 2, (ushort)(offset + n), endiannessSetting)[1]);
        }

        // The prefix and suffix make the byte count even in every case, so the bytes pack into
        // whole registers, sent in one write at address.
        var writeData = this.converter.GetOverride(endiannessSetting).ToUInt16Array(buf.ToArray(typeof(byte)));
        this.WriteMultipleRegistersPriv(slaveAddress: unitId, startAddress: address, data: writeData);
    }

    /// <summary>
    /// Read-modify-write of bits inside one holding register: the register is read, bits offset to
    /// offset + n - 1 are replaced, and the whole register is written back.
    /// </summary>
    internal void WriteSingleRegisterMixedBits(byte unitId, ushort startAddress, bool[] data, int n, int offset,
        EndiannessSettings endiannessSetting = null)
    {
        if (n > data.Length)
        {
            throw new ArgumentOutOfRangeException(paramName: "n", message: "n cannot exceed the length of your input");
        }

        // The bits must fit in one register: offset 10 with n 7 reaches 17 and throws, while
        // offset 10 with n 6 is allowed.
        if ((n + offset) > 16)
        {
            throw new ArgumentOutOfRangeException(paramName: "n", message: "Address not valid");
        }

        // Read and write both pass through the converter with the same setting, so the bit
        // positions below refer to the converted word.
        var targetData = this.ReadHoldingRegisters(unitId, startAddress, 1, endiannessSetting)[0];

        // offset 3, data { true, false }: the OR sets bit 3 and the AND with ~(1 << 4) clears bit
        // 4, leaving every other bit as read.
        for (var i = 0; i < n; i++)
        {
            if (data[i])
            {
                targetData |= (ushort)(1 << (i + offset));
            }
            else
            {
                var mask = ~(1 << (i + offset));
                targetData &= (ushort)mask;
            }
        }

        this.WriteSingleRegister(unitId, startAddress, targetData, endiannessSetting);
    }

    internal void WriteMultipleRegisters(byte unitId, ushort startAddress, ushort[] data, int n, EndiannessSettings endiannessSetting = null)
    {
        // Copies the first n registers; an n beyond data.Length makes AsSpan throw before anything
        // is sent.
        ReadOnlySpan<ushort> segment = data.AsSpan(0, n);
        var writeData = segment.ToArray();

        this.WriteMultipleRegistersPriv(unitId, startAddress, writeData);
    }

    /// <summary>
    /// offset is a register offset added to startAddress, and the first n values are written from
    /// there.
    /// </summary>
    internal void WriteMultipleRegisters(byte unitId, ushort startAddress, ushort[] data, int n, int offset, EndiannessSettings endiannessSetting = null)
    {
        // Summed as int, so the range check below sees the true value rather than a wrapped
        // ushort.
        var end = startAddress + offset;

        if (n > data.Length)
        {
            throw new ArgumentOutOfRangeException(paramName: "n", message: "n cannot exceed the length of your input");
        }

        // startAddress 65535 with offset 1 gives 65536 and throws; 65535 with offset 0 passes.
        if (end > 0xFFFF)
        {
            throw new ArgumentOutOfRangeException(paramName: "n", message: "Address not valid");
        }

        ReadOnlySpan<ushort> segment = data.AsSpan(0, n);
        var writeData = segment.ToArray();

        this.WriteMultipleRegisters(unitId, (ushort)end, writeData, endiannessSetting);
    }

    /// <summary>
    /// Writes any number of bits across consecutive holding registers starting at bit offset of
    /// startAddress. It reads every touched register, changes only the target bits, and writes all
    /// of them back.
    /// </summary>
    internal void WriteMultipleRegistersMixedBits(byte unitId, ushort startAddress, bool[] data, int offset, EndiannessSettings endiannessSetting = null)
    {
        // The start bit must lie inside the first register; larger shifts belong in startAddress.
        if (offset >= 16)
        {
            throw new ArgumentOutOfRangeException(paramName: "offset", message: "Offset must be less than 16");
        }

        // Registers = ceil((data.Length + offset) / 16). 20 bits at offset 5 span 25 bits, so 2
        // registers are read and written.
        var numRegs = (ushort)(((data.Length + offset) / 16) + ((((data.Length + offset) % 16) > 0) ? 1 : 0));
        var buf = this.ReadHoldingRegisters(unitId: unitId, startAddress: startAddress, numRegisters: numRegs, endiannessSetting: endiannessSetting);

        // bufIdx is the register being edited, and offset is reused as the bit position within it.
        var bufIdx = 0;
        var dataIdx = 0;
        while (dataIdx < data.Length)
        {
            var value = data[dataIdx] ? 1 : 0;

            // Rolls over to bit 0 of the next register. For 20 bits at offset 5, bits 5–15 of
            // buf[0] take 11 values and bits 0–8 of buf[1] take the other 9.
            if (offset >= 16)
            {
                bufIdx += 1;
                offset = 0;
            }

            if (value == 1)
            {
                buf[bufIdx] |= (ushort)(1 << offset);
            }
            else
            {
                buf[bufIdx] &= (ushort)~(1 << offset);
            }

            dataIdx += 1;
            offset += 1;
        }

        // buf came back converted from ReadHoldingRegisters and is passed through the same
        // converter again before the whole block is written at startAddress.
        this.WriteMultipleRegisters(unitId: unitId, startAddress: startAddress, data: this.converter.GetOverride(endiannessSetting).ToUInt16Array(buf), endiannessSetting: endiannessSetting);
    }

    internal void WriteMultipleRegistersMixedBits(byte unitId, ushort startAddress, bool[] data, int n, int offset,
        EndiannessSettings endiannessSetting = null)
    {
        // Checked before slicing so an oversized n gets this message rather than the one AsSpan
        // would give.
        if (n > data.Length)
        {
            throw new ArgumentOutOfRangeException("n", "n cannot exceed the length of your input");
        }

        ReadOnlySpan<bool> segment = data.AsSpan(0, n);
        var writeData = segment.ToArray();

        this.WriteMultipleRegistersMixedBits(unitId, startAddress, writeData, offset, endiannessSetting);
    }

    /// <summary>
    /// Like the other Priv methods, this is the single place a request of this kind reaches Master;
    /// any failure is rethrown as whatever ExceptionWrapper.Convert returns.
    /// </summary>
    private ushort[] ReadHoldingRegistersPriv(byte slaveAddress, ushort startAddress, ushort numRegisters)
    {
        ushort[] result = null;

        try
        {
            var res = this.Master.ReadHoldingRegisters(slaveAddress: slaveAddress, startAddress: startAddress, numRegisters: numRegisters);
            result = res;
        }
        catch (Exception e)
        {
            throw ExceptionWrapper.Convert(e);
        }

        return result;
    }

    /// <summary>
    /// Wrapper for the combined read/write request; the caller does all conversion before and
    /// after.
    /// </summary>
    private ushort[] ReadWriteMultipleRegistersPriv(byte slaveAddress, ushort startReadAddress, ushort numRegistersToRead, ushort startWriteAddress, ushort[] writeData)
    {
        ushort[] result = null;

        try
        {
            var res = this.Master.ReadWriteMultipleRegisters(slaveAddress: slaveAddress, startReadAddress: startReadAddress, numRegistersToRead: numRegistersToRead, startWriteAddress: startWriteAddress, writeData: writeData);

            result = res;
        }
        catch (Exception e)
        {
            throw ExceptionWrapper.Convert(e);
        }

        return result;
    }

    /// <summary>
    /// Maps a holding-register write request onto the helpers above by Type. Length and Offset are
    /// counted in values of that type and scaled to registers or bytes here.
    /// </summary>
    private void WriteRegister(AccessParameters accessParams, object data)
    {
        var unitId = this.ParseUnitId(accessParams.UnitId);

        var startAddress = accessParams.StartAddress;
        var length = accessParams.Length;

        var conv = accessParams.GetConverter(this.converter);

        // The converter turns data into bools; the split below depends only on Length and Offset.
        if (accessParams.Type is DataType.Enum.Bit)
        {
            var vals = conv.ToBoolArray(value: data);

            // A single bit always uses the one-register read-modify-write path.
            if (length is 1)
            {
                this.WriteSingleRegisterMixedBits(unitId: unitId, startAddress: startAddress, data: vals, n: length, offset: accessParams.Offset, endiannessSetting: accessParams.EndiannessSetting);
            }
            else if ((length + accessParams.Offset) < 16)
            {
                this.WriteSingleRegisterMixedBits(unitId: unitId, startAddress: startAddress, data: vals, n: length, offset: accessParams.Offset, endiannessSetting: accessParams.EndiannessSetting);
            }
            else
            {
                // This overload writes every bool the converter produced, not only Length of them.
                this.WriteMultipleRegistersMixedBits(unitId: unitId, startAddress: startAddress, data: vals, offset: accessParams.Offset, endiannessSetting: accessParams.EndiannessSetting);
            }
        }
        else if (accessParams.Type is DataType.Enum.Byte or DataType.Enum.SByte)
        {
            // Bytes come from the GetBytes extension; Length bytes are written starting at byte
            // Offset, with neighbouring bytes preserved.
            this.WriteRegistersByte(unitId, startAddress, data.GetBytes(), length, accessParams.Offset, endiannessSetting: accessParams.EndiannessSetting);
        }
        else if (accessParams.Type is DataType.Enum.Word or DataType.Enum.Int16)
        {
            if (length is 1)
            {
                // Convert.ToInt64 accepts any numeric input, and the unchecked cast keeps its low
                // 16 bits: -1 is written as 65535, 70000 as 4464. Offset plays no part for a
                // single value.
                this.WriteSingleRegister(unitId, startAddress, value: unchecked((ushort)Convert.ToInt64(data)), endiannessSetting: accessParams.EndiannessSetting);
            }
            else
            {
                var buf = conv.ToUInt16Array(data);

                // Writes the first Length registers at StartAddress + Offset.
                this.WriteMultipleRegisters(unitId: unitId, startAddress: startAddress, data: buf, n: length, offset: accessParams.Offset, endiannessSetting: accessParams.EndiannessSetting);
            }
        }
        else if (accessParams.Type is DataType.Enum.DWord or DataType.Enum.Int32)
        {
            var buf = conv.ToUInt16Array(data);

            // Two registers per value, with Offset scaled the same way: StartAddress 100, Offset
            // 1, Length 2 writes 4 registers at 102.
            this.WriteMultipleRegisters(unitId: unitId, startAddress: startAddress, data: buf, n: length * 2, offset: accessParams.Offset * 2, accessParams.EndiannessSetting);
        }
        else if (accessParams.Type is DataType.Enum.ULong or DataType.Enum.Long)
        {
            var buf = conv.ToUInt16Array(data);

            // Four registers per value: Offset 1 moves the start by 4 registers.
            this.WriteMultipleRegisters(unitId: unitId, startAddress: startAddress, data: buf, n: length * 4, offset: accessParams.Offset * 4, endiannessSetting: accessParams.EndiannessSetting);
        }
        else if (accessParams.Type is DataType.Enum.Float)
        {
            // Handled like DWord: two registers per value.
            var buf = conv.ToUInt16Array(data);

            this.WriteMultipleRegisters(unitId: unitId, startAddress: startAddress, data: buf, n: length * 2, offset: accessParams.Offset * 2, endiannessSetting: accessParams.EndiannessSetting);
        }
        else if (accessParams.Type is DataType.Enum.Double)
        {
            // Handled like ULong: four registers per value.
            var buf = conv.ToUInt16Array(data);

            this.WriteMultipleRegisters(unitId: unitId, startAddress: startAddress, data: buf, n: length * 4, offset: accessParams.Offset * 4, endiannessSetting: accessParams.EndiannessSetting);
        }
        else
        {
            // Thrown before any request is sent.
            throw new NotImplementedException("Writing this data type to holding registers is not supported.");
        }
    }

    /// <summary>
    /// Returns the request's unit ID when one is given, otherwise the client's UnitId.
    /// </summary>
    private byte ParseUnitId(int? maybeUnitId = null)
    {
        if (maybeUnitId.HasValue)
        {
            return (byte)maybeUnitId;
        }

        var unitId = (byte)this.UnitId;
        return unitId;
    }

    /// <summary>
    /// Sends a single-coil write to the given unit.
    /// </summary>
    private void WriteSingleCoilPriv(byte unitId, ushort coilAddress, bool value)
    {
        try
        {
            this.Master.WriteSingleCoil(slaveAddress: unitId, coilAddress: coilAddress, value: value);
        }
        catch (Exception e)
        {
            throw ExceptionWrapper.Convert(e);
        }
    }

    /// <summary>
    /// Sends one register as given; the public callers have already converted it.
    /// </summary>
    private void WriteSingleRegisterPriv(byte slaveAddress, ushort registerAddress, ushort value)
    {
        try
        {
            this.Master.WriteSingleRegister(slaveAddress: slaveAddress, registerAddress: registerAddress, value: value);
        }
        catch (Exception e)
        {
            throw ExceptionWrapper.Convert(e);
        }
    }

    /// <summary>
    /// Sends the registers as given; the callers decide whether the converter is applied.
    /// </summary>
    private void WriteMultipleRegistersPriv(byte slaveAddress, ushort startAddress, ushort[] data)
    {
        try
        {
            this.Master.WriteMultipleRegisters(slaveAddress: slaveAddress, startAddress: startAddress, data: data);
        }
        catch (Exception e)
        {
            throw ExceptionWrapper.Convert(e);
        }
    }

    /// <summary>
    /// Returns the master's bools unconverted; the typed readers convert them afterwards.
    /// </summary>
    private bool[] ReadCoilsPriv(byte slaveAddress, ushort startAddress, ushort numCoils)
    {
        bool[] results = null;

        try
        {
            var res = this.Master.ReadCoils(slaveAddress: slaveAddress, startAddress: startAddress, numCoils: numCoils);
            results = res;
        }
        catch (Exception err)
        {
            throw ExceptionWrapper.Convert(err);
        }

        return results;
    }

    /// <summary>
    /// Maps a coil write request onto a single-coil write or one multiple-coil write of size coils
    /// starting at StartAddress.
    /// </summary>
    private void WriteCoils(AccessParameters accessParams, object data)
    {
        // Follows the same unit ID rule as Read: a UnitId in the request wins over the client's.
        var unitId = this.ParseUnitId(accessParams.UnitId);

        var startAddress = accessParams.StartAddress;
        var length = accessParams.Length;

        var conv = this.converter.GetOverride(accessParams.EndiannessSetting);

        if (accessParams.Type is DataType.Enum.Bit)
        {
            // A single Bit goes out as a single-coil write; data must then be a boxed bool, or the
            // cast throws InvalidCastException.
            if (length is 1)
            {
                this.WriteSingleCoil(unitId: unitId, coilAddress: startAddress, (bool)data);
                return;
            }
        }

        // size counts coils. It stays Length for Bit with more than one value, and for any type
        // not listed below.
        var size = length;

        if (accessParams.Type is DataType.Enum.Byte or DataType.Enum.SByte)
        {
            // Eight coils per byte, so wider types scale by their byte width: Word with Length 3
            // gives 48 coils and Double with Length 2 gives 128.
            size = (ushort)(8 * length);
        }
        else if (accessParams.Type is DataType.Enum.Word or DataType.Enum.Int16)
        {
            //convert to bytes
            size = (ushort)(8 * length * 2);
        }
        else if (accessParams.Type is DataType.Enum.DWord or DataType.Enum.Int32)
        {
            //convert to bytes
            size = (ushort)(8 * length * 4);
        }
        else if (accessParams.Type is DataType.Enum.ULong or DataType.Enum.Long)
        {
            //convert to bytes
            size = (ushort)(8 * length * 8);
        }
        else if (accessParams.Type is DataType.Enum.Float)
        {
            //convert to bytes
            size = (ushort)(8 * length * 4);
        }
        else if (accessParams.Type is DataType.Enum.Double)
        {
            //convert to bytes
            size = (ushort)(8 * length * 8);
        }

        // The converter expands data to bools; it must yield at least size of them, and any extras
        // are dropped below.
        var bits = conv.ToBoolArray(value: data);
        this.WriteCoils(slaveAddress: unitId, startAddress: startAddress, data: bits, numBits: size);
    }

    private void WriteCoils(byte slaveAddress, ushort startAddress, bool[] data, ushort numBits)
    {
        // Fewer bits than numBits throws before any request is sent.
        if (numBits > data.Length)
        {
            throw new ArgumentOutOfRangeException(paramName: "numBits", message: "n cannot exceed the length of your input");
        }

        ReadOnlySpan<bool> segment = data.AsSpan(0, numBits);
        var writeData = segment.ToArray();

        this.WriteMultipleCoilsPriv(slaveAddress: slaveAddress, startAddress: startAddress, data: writeData);
    }

    /// <summary>
    /// Sends the coil values exactly as passed.
    /// </summary>
    private void WriteMultipleCoilsPriv(byte slaveAddress, ushort startAddress, bool[] data)
    {
        try
        {
            this.Master.WriteMultipleCoils(slaveAddress: slaveAddress, startAddress: startAddress, data: data);
        }
        catch (Exception e)
        {
            throw ExceptionWrapper.Convert(e);
        }
    }

    /// <summary>
    ///     Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"> <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources. </param>
    protected virtual void Dispose(bool disposing)
    {
        // With disposing false nothing is released; the master is disposed only through Dispose()
        // or Close().
        if (disposing)
        {
            this.Master.Dispose();
        }
    }
    #region PubInf Reg

    /// <summary>
    /// Raw input registers pass through the converter, optionally overridden for this call by
    /// endiannessSetting.
    /// </summary>
    public ushort[] ReadInputRegisters(byte unitId, ushort startAddress, ushort numRegisters, EndiannessSettings endiannessSetting = null)
    {
        var res = this.ReadInputRegistersPriv(slaveAddress: unitId, startAddress: startAddress, numRegisters: numRegisters);

        var conv = this.converter.GetOverride(endiannessSetting);
        return conv.ToUInt16Array(res);
    }

    /// <summary>
    /// Same as the overload above, addressed to the client's current UnitId.
    /// </summary>
    public ushort[] ReadInputRegisters(ushort startAddress, ushort numRegisters, EndiannessSettings endiannessSetting = null)
    {
        var res = this.ReadInputRegistersPriv(slaveAddress: (byte)this.UnitId, startAddress: startAddress, numRegisters: numRegisters);

        var conv = this.converter.GetOverride(endiannessSetting);
        return conv.ToUInt16Array(res);
    }

    /// <summary>
    /// Returns raw registers; Read and the public overloads apply the converter afterwards.
    /// </summary>
    private ushort[] ReadInputRegistersPriv(byte slaveAddress, ushort startAddress, ushort numRegisters)
    {
        ushort[] result = null;

        try
        {
            var res = this.Master.ReadInputRegisters(slaveAddress: slaveAddress, startAddress: startAddress, numRegisters: numRegisters);

            result = res;
        }
        catch (Exception e)
        {
            throw ExceptionWrapper.Convert(e);
        }

        return result;
    }
    #endregion
}
