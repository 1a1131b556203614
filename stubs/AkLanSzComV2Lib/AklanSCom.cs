// Stand-in for the AKLAN COM server "AkLanSzComV2" (Windows COM), which no package registry serves: the interfaces of its type
// library that the AKLAN plugin uses and a managed server class implementing IAklanSCom. No AKLAN network: a server opened with an
// INI file is found in process by that file's path; what the plugin sends is kept, and messages, data requests and status are
// raised by its Raise* methods (a test or an in-process peer), through the connection point the interop event provider advises.

using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace AkLanSzComV2Lib
{
    public delegate void _IAklanSComEvents_OnDataRequestReceivedEventHandler(string bstrSource, string bstrSender, string bstrDest, short nQual, short nReq);
    public delegate void _IAklanSComEvents_OnMessageReceivedEventHandler(string bstrSource, string bstrSender, string bstrDest, short nQual, short nReq);
    public delegate void _IAklanSComEvents_OnDataReplyReceivedEventHandler(string bstrSource, string bstrSender, string bstrDest, short nQual);
    public delegate void _IAklanSComEvents_OnMessageReplyReceivedEventHandler(string bstrSource, string bstrSender, string bstrDest, short nQual);
    public delegate void _IAklanSComEvents_StatusEventHandler(int nStateCode, int lStatusValue, string bstrStatusDescription);
    public delegate void _IAklanSComEvents_ExtStatusEventHandler(int nRefCon, int lConnID, string bstrExtStatus);

    /// <summary>The server's event (source) interface.</summary>
    [Guid("5AD8CEA9-80DE-4520-BD37-3FEEBAB5AF7E")]
    public interface _IAklanSComEvents
    {
        void OnDataRequestReceived(string bstrSource, string bstrSender, string bstrDest, short nQual, short nReq);
        void OnMessageReceived(string bstrSource, string bstrSender, string bstrDest, short nQual, short nReq);
        void OnDataReplyReceived(string bstrSource, string bstrSender, string bstrDest, short nQual);
        void OnMessageReplyReceived(string bstrSource, string bstrSender, string bstrDest, short nQual);
        void Status(int nStateCode, int lStatusValue, string bstrStatusDescription);
        void ExtStatus(int nRefCon, int lConnID, string bstrExtStatus);
    }

    /// <summary>The events of the server as .NET events (implemented by the interop event provider).</summary>
    public interface _IAklanSComEvents_Event
    {
        event _IAklanSComEvents_OnDataRequestReceivedEventHandler OnDataRequestReceived;
        event _IAklanSComEvents_OnMessageReceivedEventHandler OnMessageReceived;
        event _IAklanSComEvents_OnDataReplyReceivedEventHandler OnDataReplyReceived;
        event _IAklanSComEvents_OnMessageReplyReceivedEventHandler OnMessageReplyReceived;
        event _IAklanSComEvents_StatusEventHandler Status;
        event _IAklanSComEvents_ExtStatusEventHandler ExtStatus;
    }

    /// <summary>The AKLAN server: opened with an INI file and a server type; sends messages and data requests to a destination.</summary>
    public interface IAklanSCom
    {
        void Open(string bstrIniFile, string bstrServerType);
        void SendMessage(string bstrDest, string bstrVCode, string bstrData, short nTimeout);
        void SendDataRequest(string bstrDest, string bstrVCode, string bstrData, short nTimeout);
        void Close();
    }

    /// <summary>Finds the AKLAN servers of this machine.</summary>
    public interface IAklanFinder
    {
    }

    public class AklanFinderClass : IAklanFinder
    {
    }

    /// <summary>The managed AKLAN server.</summary>
    public class AklanSComClass : IAklanSCom, IConnectionPointContainer, IConnectionPoint
    {
        private static readonly ConcurrentDictionary<string, AklanSComClass> servers = new(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<int, _IAklanSComEvents> sinks = new();
        private int cookie;
        private string? iniFile;

        /// <summary>What the plugin sent: (function, destination, processing code, data).</summary>
        public ConcurrentQueue<(string Function, string Dest, string VCode, string Data)> Sent { get; } = new();

        /// <summary>The server opened with the INI file, or null.</summary>
        public static AklanSComClass? Find(string iniFile) => servers.TryGetValue(Path.GetFullPath(iniFile), out var server) ? server : null;

        public void Open(string bstrIniFile, string bstrServerType)
        {
            if (!File.Exists(bstrIniFile))
                throw new COMException($"The INI file '{bstrIniFile}' does not exist.", unchecked((int)0x80070002));
            this.iniFile = Path.GetFullPath(bstrIniFile);
            servers[this.iniFile] = this;
            this.RaiseStatus(5, 0, "Online");
        }

        public void SendMessage(string bstrDest, string bstrVCode, string bstrData, short nTimeout) => this.Send("SendMessage", bstrDest, bstrVCode, bstrData);

        public void SendDataRequest(string bstrDest, string bstrVCode, string bstrData, short nTimeout) => this.Send("SendDataRequest", bstrDest, bstrVCode, bstrData);

        public void Close()
        {
            if (this.iniFile is not null)
                servers.TryRemove(new KeyValuePair<string, AklanSComClass>(this.iniFile, this));
            this.iniFile = null;
        }

        public void RaiseMessage(string source, string sender, string dest, short qual = 0, short req = 0) => this.Raise(sink => sink.OnMessageReceived(source, sender, dest, qual, req));

        public void RaiseDataRequest(string source, string sender, string dest, short qual = 0, short req = 0) => this.Raise(sink => sink.OnDataRequestReceived(source, sender, dest, qual, req));

        public void RaiseStatus(int stateCode, int statusValue, string description) => this.Raise(sink => sink.Status(stateCode, statusValue, description));

        private void Send(string function, string dest, string vCode, string data)
        {
            if (this.iniFile is null)
                throw new COMException("The server is not open.", unchecked((int)0x80004005));
            this.Sent.Enqueue((function, dest, vCode, data));
        }

        private void Raise(Action<_IAklanSComEvents> action)
        {
            foreach (var sink in this.sinks.Values)
                action(sink);
        }

        void IConnectionPointContainer.EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotSupportedException();

        void IConnectionPointContainer.FindConnectionPoint(ref Guid riid, out IConnectionPoint? ppCP) => ppCP = riid == typeof(_IAklanSComEvents).GUID ? this : null;

        void IConnectionPoint.GetConnectionInterface(out Guid pIID) => pIID = typeof(_IAklanSComEvents).GUID;

        void IConnectionPoint.GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => ppCPC = this;

        void IConnectionPoint.Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = Interlocked.Increment(ref this.cookie);
            this.sinks[pdwCookie] = (_IAklanSComEvents)pUnkSink;
        }

        void IConnectionPoint.Unadvise(int dwCookie) => this.sinks.TryRemove(dwCookie, out _);

        void IConnectionPoint.EnumConnections(out IEnumConnections ppEnum) => throw new NotSupportedException();
    }
}
