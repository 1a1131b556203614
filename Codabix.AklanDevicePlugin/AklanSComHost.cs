/*
 * Wraps an IAklanSCom object from AkLanSzComV2Lib, refuses null and hands the object to a nested
 * event sink that implements the library's _IAklanSComEvents interface. The sink keeps the object,
 * its event source and five handler fields: message, status, data request, data response and
 * connection state change. The host's send timeout starts at 20, matching the SendTimeout setting
 * default.
 */
using System;

internal sealed partial class AklanSComHost : IDisposable
{
    #region Constructors

    internal AklanSComHost(AkLanSzComV2Lib.IAklanSCom sCom)
    {
        // Checked first, so the sink is never built around a null object.
        if (sCom is null)
            throw new ArgumentNullException(nameof(sCom));

        _EventSink = new AklanSComEventSink(sCom);
        _SendTimeout = 20;
    }

    #endregion

    #region Members

    private Int32 _SendTimeout;
    private AklanSComEventSink _EventSink;

    #endregion

    #region Disposing

    public void Dispose()
    {
        this.Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #region Helper Types

    private sealed partial class AklanSComEventSink : IDisposable, AkLanSzComV2Lib._IAklanSComEvents
    {
        #region Members

        private AkLanSzComV2Lib.IAklanSCom? _SCom;
        private AkLanSzComV2Lib._IAklanSComEvents_Event? _Events;
        private Boolean _Disposed;
        private EventHandler<MessageEventArgs>? _MessageReceived;
        private EventHandler<StatusEventArgs>? _StatusReceived;
        private EventHandler<DataRequestEventArgs>? _DataRequestReceived;
        private EventHandler<DataResponseEventArgs>? _DataResponseReceived;
        private EventHandler<ConnectionStateEventArgs>? _ConnectionStateChanged;

        #endregion

        #region Disposing

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    #endregion
}
