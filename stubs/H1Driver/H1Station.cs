// Stand-in for the vendor's SINEC H1 driver (ISO 8073 transport and S5 Fetch/Write over raw Ethernet, WinPcap/NDIS), which no
// package registry serves. Only what the H1 device plugin calls: a connection to an H1 station held in memory (its data blocks),
// reached by the station's Ethernet address; no Ethernet, no H1 protocol. Results are the driver's error codes (0: no error).

using System.Collections.Concurrent;

namespace H1Driver
{
    /// <summary>An H1 station held in memory: data blocks by number, each a byte array (data word n at bytes 2n, 2n+1, high byte first).</summary>
    public sealed class H1Station
    {
        internal const int NoError = 0, Timeout = -1, NotConnected = -5, DataAreaNotValid = -10;

        private static readonly ConcurrentDictionary<string, H1Station> stations = new(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<int, byte[]> dataBlocks = new();

        /// <summary>The station with the Ethernet address (e.g. 08-00-06-01-00-01); made on first use.</summary>
        public static H1Station Get(string stationAddress) => stations.GetOrAdd(stationAddress.Replace(':', '-'), _ => new H1Station());

        internal static H1Station? Find(string stationAddress) => stations.TryGetValue(stationAddress.Replace(':', '-'), out var station) ? station : null;

        /// <summary>Sets up data block <paramref name="number"/> with <paramref name="words"/> data words, all zero.</summary>
        public void DefineDataBlock(int number, int words)
        {
            lock (this.dataBlocks)
                this.dataBlocks[number] = new byte[words * 2];
        }

        /// <summary>Reads <paramref name="length"/> bytes of a data block.</summary>
        public byte[] Read(int dataBlock, int byteOffset, int length)
        {
            var buffer = new byte[length];
            if (this.Fetch((byte)'D', dataBlock, byteOffset, buffer) != NoError)
                throw new ArgumentOutOfRangeException(nameof(byteOffset));
            return buffer;
        }

        /// <summary>Writes bytes into a data block.</summary>
        public void Write(int dataBlock, int byteOffset, params byte[] data)
        {
            if (this.Store((byte)'D', dataBlock, byteOffset, data) != NoError)
                throw new ArgumentOutOfRangeException(nameof(byteOffset));
        }

        internal int Fetch(byte area, int dataBlock, int byteOffset, byte[] buffer)
        {
            lock (this.dataBlocks)
            {
                if (!this.TryGetArea(area, dataBlock, byteOffset, buffer.Length, out var block))
                    return DataAreaNotValid;
                Array.Copy(block, byteOffset, buffer, 0, buffer.Length);
                return NoError;
            }
        }

        internal int Store(byte area, int dataBlock, int byteOffset, byte[] data)
        {
            lock (this.dataBlocks)
            {
                if (!this.TryGetArea(area, dataBlock, byteOffset, data.Length, out var block))
                    return DataAreaNotValid;
                Array.Copy(data, 0, block, byteOffset, data.Length);
                return NoError;
            }
        }

        private bool TryGetArea(byte area, int dataBlock, int byteOffset, int length, out byte[] block)
        {
            return this.dataBlocks.TryGetValue(dataBlock, out block!) && area == (byte)'D' && byteOffset >= 0 && byteOffset + length <= block.Length;
        }
    }

    /// <summary>A transport connection (local TSAP to remote TSAP) to an H1 station, opened through a network adapter.</summary>
    public sealed class H1Connection : IDisposable
    {
        private H1Station? station;

        private H1Connection(H1Station station) => this.station = station;

        /// <summary>Opens the connection; a station that does not answer within the timeout gives the code -1 (timeout).</summary>
        public static int Open(string adapter, string stationAddress, string localTsap, string remoteTsap, int timeout, out H1Connection? connection)
        {
            var station = H1Station.Find(stationAddress ?? string.Empty);
            connection = station is null ? null : new H1Connection(station);
            return station is null ? H1Station.Timeout : H1Station.NoError;
        }

        /// <summary>Fetches bytes of a data area (area 'D': data block <paramref name="dataBlock"/>).</summary>
        public int Fetch(byte area, int dataBlock, int byteOffset, byte[] buffer) => this.station?.Fetch(area, dataBlock, byteOffset, buffer) ?? H1Station.NotConnected;

        /// <summary>Writes bytes into a data area.</summary>
        public int Write(byte area, int dataBlock, int byteOffset, byte[] data) => this.station?.Store(area, dataBlock, byteOffset, data) ?? H1Station.NotConnected;

        public void Dispose() => this.station = null;
    }
}
