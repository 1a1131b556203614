using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Codabix;

/// <summary>
/// The tags of a connection, one libplctag handle each: create, read, write, destroy, and the typed access to a tag's buffer.
/// </summary>
internal sealed partial class PlcTagManager
{
    private const int StatusPending = 1;

    /// <summary>Creates the tag (timeout 0: it completes in the background, see <see cref="WaitForPendingTags"/>).</summary>
    public void AddTag(ConnectionStringBuilder tag, int timeout)
    {
        var attributes = Marshal.StringToHGlobalAnsi(tag.ToString());
        try
        {
            var handle = PlcTagNative.Create(attributes, timeout);
            Check(handle);
            plcDevices[tag] = handle;
        }
        finally
        {
            Marshal.FreeHGlobal(attributes);
        }
    }

    /// <summary>Starts reading the tag's value from the PLC into its buffer.</summary>
    public void InitializeTag(ConnectionStringBuilder tag, int timeout) => Check(PlcTagNative.Read(GetHandle(tag), timeout));

    /// <summary>Starts writing the tag's buffer to the PLC.</summary>
    public void WriteTag(ConnectionStringBuilder tag, int timeout) => Check(PlcTagNative.Write(GetHandle(tag), timeout));

    public void RemoveTag(ConnectionStringBuilder tag)
    {
        if (plcDevices.Remove(tag, out var handle))
            PlcTagNative.Destroy(handle);
    }

    /// <summary>Waits until no tag has an operation pending; after the timeout the pending ones are aborted.</summary>
    public void WaitForPendingTags(int timeout)
    {
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            var pending = false;
            foreach (var handle in plcDevices.Values)
                pending |= PlcTagNative.GetStatus(handle) == StatusPending;

            if (!pending)
                return;

            if (stopwatch.ElapsedMilliseconds > timeout)
            {
                foreach (var handle in plcDevices.Values)
                    PlcTagNative.Abort(handle);

                throw new TimeoutException($"The PLC did not answer within {timeout} ms.");
            }

            Thread.Sleep(1);
        }
    }

    /// <summary>Throws the tag's error, if its last operation failed.</summary>
    public void CheckTag(ConnectionStringBuilder tag) => Check(PlcTagNative.GetStatus(GetHandle(tag)));

    public object GetValue(ConnectionStringBuilder tag, CodabixTypeCode type, int offset)
    {
        var handle = GetHandle(tag);
        return type switch
        {
            CodabixTypeCode.Boolean => PlcTagNative.GetUInt8(handle, offset) != 0,
            CodabixTypeCode.SByte => PlcTagNative.GetInt8(handle, offset),
            CodabixTypeCode.Byte => PlcTagNative.GetUInt8(handle, offset),
            CodabixTypeCode.Int16 => PlcTagNative.GetInt16(handle, offset),
            CodabixTypeCode.UInt16 => PlcTagNative.GetUInt16(handle, offset),
            CodabixTypeCode.Int32 => PlcTagNative.GetInt32(handle, offset),
            CodabixTypeCode.UInt32 => PlcTagNative.GetUInt32(handle, offset),
            CodabixTypeCode.Int64 => PlcTagNative.GetInt64(handle, offset),
            CodabixTypeCode.UInt64 => PlcTagNative.GetUInt64(handle, offset),
            CodabixTypeCode.Single => PlcTagNative.GetFloat32(handle, offset),
            CodabixTypeCode.Double => PlcTagNative.GetFloat64(handle, offset),
            _ => throw new NotSupportedException($"The type {type} has no Allen-Bradley data type."),
        };
    }

    public void SetValue(ConnectionStringBuilder tag, CodabixTypeCode type, int offset, object value)
    {
        var handle = GetHandle(tag);
        Check(type switch
        {
            CodabixTypeCode.Boolean => PlcTagNative.SetUInt8(handle, offset, Convert.ToBoolean(value) ? (byte)1 : (byte)0),
            CodabixTypeCode.SByte => PlcTagNative.SetInt8(handle, offset, Convert.ToSByte(value)),
            CodabixTypeCode.Byte => PlcTagNative.SetUInt8(handle, offset, Convert.ToByte(value)),
            CodabixTypeCode.Int16 => PlcTagNative.SetInt16(handle, offset, Convert.ToInt16(value)),
            CodabixTypeCode.UInt16 => PlcTagNative.SetUInt16(handle, offset, Convert.ToUInt16(value)),
            CodabixTypeCode.Int32 => PlcTagNative.SetInt32(handle, offset, Convert.ToInt32(value)),
            CodabixTypeCode.UInt32 => PlcTagNative.SetUInt32(handle, offset, Convert.ToUInt32(value)),
            CodabixTypeCode.Int64 => PlcTagNative.SetInt64(handle, offset, Convert.ToInt64(value)),
            CodabixTypeCode.UInt64 => PlcTagNative.SetUInt64(handle, offset, Convert.ToUInt64(value)),
            CodabixTypeCode.Single => PlcTagNative.SetFloat32(handle, offset, Convert.ToSingle(value)),
            CodabixTypeCode.Double => PlcTagNative.SetFloat64(handle, offset, Convert.ToDouble(value)),
            _ => throw new NotSupportedException($"The type {type} has no Allen-Bradley data type."),
        });
    }

    private int GetHandle(ConnectionStringBuilder tag) =>
        plcDevices.TryGetValue(tag, out var handle) ? handle : throw new InvalidOperationException("The tag was not added.");

    private static void Check(int status)
    {
        if (status < 0)
            throw new InvalidOperationException(Marshal.PtrToStringAnsi(PlcTagNative.DecodeError(status)));
    }

    private void Dispose(bool disposing)
    {
        foreach (var handle in plcDevices.Values)
            PlcTagNative.Destroy(handle);

        plcDevices.Clear();
    }
}

internal sealed partial class ConnectionStringBuilder
{
    /// <summary>The libplctag attribute string.</summary>
    public override string ToString() => protocolString;
}
