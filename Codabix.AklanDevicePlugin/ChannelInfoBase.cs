/*
 * Event data base class holding channel, vCode, buffer and port; EndpointAddress reads the first
 * three through their getters.
 */
using System;

internal abstract partial class ChannelInfoBase : EventArgs
{
    #region Members

    private String _Channel;
    private String _Buffer;
    private Int16 _Port;
    private String _VCode;

    #endregion

    #region Constructors

    protected ChannelInfoBase(String channel, String vCode, String buffer, Int16 port)
    {
        _Channel = channel;
        _VCode = vCode;
        _Buffer = buffer;
        _Port = port;
    }

    #endregion
}
