using System;
using System.Collections.Generic;
using H1Driver;
using Lorvirix;

/// <summary>
/// A transport connection of an H1 channel to its station (through the vendor's H1 driver): fetches and writes the jobs' data.
/// A job whose data area the station does not have fails on its own (its descriptor holds the error); a connection error fails them all.
/// </summary>
internal sealed class ChannelHost : IDisposable
{
    private readonly H1Connection connection;

    public ChannelHost(AdapterChannelSettings settings, string localTsap, string remoteTsap)
    {
        Check(H1Connection.Open(settings.Adapter, settings.StationAddress, localTsap, remoteTsap, settings.Timeout, out this.connection));
    }

    /// <summary>Reads the jobs.</summary>
    public void Read(IEnumerable<IChannelSource> sources)
    {
        foreach (var source in sources)
        {
            H1Tag tag = source.GetTag();
            try
            {
                byte[] buffer = this.Fetch(tag);
                source.SetData(tag.Decode(buffer));
                source.ApplyDescriptor(new ValueWrapper());
            }
            catch (Exception ex) when (IsJobError(ex))
            {
                source.ApplyDescriptor(new ValueWrapper(ex));
            }
        }
    }

    /// <summary>Writes the jobs (bits into the data words fetched before).</summary>
    public void Write(IEnumerable<IChannelSource> sources)
    {
        foreach (var source in sources)
        {
            H1Tag tag = source.GetTag();
            try
            {
                byte[] buffer = tag.Address.Bit is null ? new byte[tag.FetchLength] : this.Fetch(tag);
                tag.Encode(source.GetData(), buffer);
                Check(this.connection.Write((byte)tag.Address.Area, tag.Address.DataBlock, tag.Address.ByteOffset, buffer));
                source.ApplyDescriptor(new ValueWrapper());
            }
            catch (Exception ex) when (IsJobError(ex))
            {
                source.ApplyDescriptor(new ValueWrapper(ex));
            }
        }
    }

    public void Dispose()
    {
        this.connection.Dispose();
    }

    private byte[] Fetch(H1Tag tag)
    {
        var buffer = new byte[tag.FetchLength];
        Check(this.connection.Fetch((byte)tag.Address.Area, tag.Address.DataBlock, tag.Address.ByteOffset, buffer));
        return buffer;
    }

    private static bool IsJobError(Exception ex) => ex.CanCatch() && (ex is not H1DeviceException deviceException || deviceException.ErrorCode == DeviceErrorCode.DataAreaNotValid);

    private static void Check(int code)
    {
        if (code != (int)DeviceErrorCode.NoError)
        {
            throw H1DeviceException.FromCode(code);
        }
    }
}
