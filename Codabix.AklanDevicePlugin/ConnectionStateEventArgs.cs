/*
 * Event data for a connection change, holding the AklanConnectionState, a message, an integer code
 * and a flag, stored as given.
 */
using System;
using Aklan;

internal sealed partial class ConnectionStateEventArgs : EventArgs
{
    #region Members

    private Boolean _Flag;
    private Int32 _Code;
    private AklanConnectionState _ConnectionState;
    private String _Message;

    #endregion

    #region Constructors

    public ConnectionStateEventArgs(AklanConnectionState connectionState, String message, Int32 code, Boolean flag)
    {
        _ConnectionState = connectionState;
        _Message = message;
        _Code = code;
        _Flag = flag;
    }

    #endregion
}
