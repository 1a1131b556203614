using System;
using Aklan;
using Codabix.AklanDevicePlugin;

internal sealed partial class AklanSComHost
{
    public event EventHandler<MessageEventArgs>? MessageReceived { add => _EventSink.MessageReceived += value; remove => _EventSink.MessageReceived -= value; }

    public event EventHandler<DataRequestEventArgs>? DataRequestReceived { add => _EventSink.DataRequestReceived += value; remove => _EventSink.DataRequestReceived -= value; }

    public event EventHandler<ConnectionStateEventArgs>? ConnectionStateChanged { add => _EventSink.ConnectionStateChanged += value; remove => _EventSink.ConnectionStateChanged -= value; }

    /// <summary>Opens the server with the channel's INI file and server type.</summary>
    public void Open(AklanChannelSettings.AklanChannelSettingsSnapshot settings)
    {
        _SendTimeout = settings.GetSendTimeoutConfiguration();
        _EventSink.GetSCom().Open(settings.GetIniFileConfiguration() ?? String.Empty, settings.GetServerTypeConfiguration());
    }

    /// <summary>Sends the buffer to the address's channel with its processing code, as a message or as a data request.</summary>
    public void Send(AklanTransmitFunction function, EndpointMessage.EndpointAddress address)
    {
        var sCom = _EventSink.GetSCom();
        if (function == AklanTransmitFunction.SendDataRequest)
            sCom.SendDataRequest(address.GetChannel() ?? String.Empty, address.GetVCode() ?? String.Empty, address.GetBuffer() ?? String.Empty, (Int16)_SendTimeout);
        else
            sCom.SendMessage(address.GetChannel() ?? String.Empty, address.GetVCode() ?? String.Empty, address.GetBuffer() ?? String.Empty, (Int16)_SendTimeout);
    }

    private void Dispose(Boolean disposing)
    {
        if (disposing)
            _EventSink.Dispose();
    }

    private sealed partial class AklanSComEventSink
    {
        public AklanSComEventSink(AkLanSzComV2Lib.IAklanSCom sCom)
        {
            _SCom = sCom;
            _Events = new AkLanSzComV2Lib._IAklanSComEvents_EventProvider(sCom);
            _Events.OnMessageReceived += this.OnMessageReceived;
            _Events.OnDataRequestReceived += this.OnDataRequestReceived;
            _Events.OnMessageReplyReceived += this.OnMessageReplyReceived;
            _Events.OnDataReplyReceived += this.OnDataReplyReceived;
            _Events.Status += this.Status;
            _Events.ExtStatus += this.ExtStatus;
        }

        public event EventHandler<MessageEventArgs>? MessageReceived { add => _MessageReceived += value; remove => _MessageReceived -= value; }

        public event EventHandler<DataRequestEventArgs>? DataRequestReceived { add => _DataRequestReceived += value; remove => _DataRequestReceived -= value; }

        public event EventHandler<ConnectionStateEventArgs>? ConnectionStateChanged { add => _ConnectionStateChanged += value; remove => _ConnectionStateChanged -= value; }

        public AkLanSzComV2Lib.IAklanSCom GetSCom() => _SCom ?? throw new ObjectDisposedException(nameof(AklanSComHost));

        public void OnMessageReceived(String bstrSource, String bstrSender, String bstrDest, Int16 nQual, Int16 nReq)
        {
            if (!_Disposed)
                _MessageReceived?.Invoke(this, new MessageEventArgs(bstrSource, bstrSender, bstrDest, nQual, nReq));
        }

        public void OnDataRequestReceived(String bstrSource, String bstrSender, String bstrDest, Int16 nQual, Int16 nReq)
        {
            if (!_Disposed)
                _DataRequestReceived?.Invoke(this, new DataRequestEventArgs(bstrSource, bstrSender, bstrDest, nQual, nReq));
        }

        public void OnMessageReplyReceived(String bstrSource, String bstrSender, String bstrDest, Int16 nQual)
        {
            if (!_Disposed)
                _DataResponseReceived?.Invoke(this, new DataResponseEventArgs(bstrSource, bstrSender, bstrDest, nQual));
        }

        public void OnDataReplyReceived(String bstrSource, String bstrSender, String bstrDest, Int16 nQual)
        {
            if (!_Disposed)
                _DataResponseReceived?.Invoke(this, new DataResponseEventArgs(bstrSource, bstrSender, bstrDest, nQual));
        }

        public void Status(Int32 nStateCode, Int32 lStatusValue, String bstrStatusDescription)
        {
            if (!_Disposed)
                _ConnectionStateChanged?.Invoke(this, new ConnectionStateEventArgs((AklanConnectionState)nStateCode, bstrStatusDescription, lStatusValue, nStateCode == (Int32)AklanConnectionState.Online));
        }

        public void ExtStatus(Int32 nRefCon, Int32 lConnID, String bstrExtStatus)
        {
            if (!_Disposed)
                _StatusReceived?.Invoke(this, new StatusEventArgs(nRefCon, lConnID, bstrExtStatus));
        }

        // the sinks are unadvised together (removing the last handler one by one releases a COM connection point)
        private void Dispose(Boolean disposing)
        {
            if (_Disposed)
                return;
            _Disposed = true;
            if (disposing)
            {
                ((IDisposable?)_Events)?.Dispose();
                _SCom?.Close();
            }
            _Events = null;
            _SCom = null;
        }
    }
}

internal sealed partial class AklanFinderHost
{
    private void Dispose(Boolean disposing)
    {
        if (disposing)
            _Holder.Dispose();
    }

    private sealed partial class AklanFinderHolder
    {
        private void Dispose(Boolean disposing)
        {
            _Disposed = true;
        }
    }
}
