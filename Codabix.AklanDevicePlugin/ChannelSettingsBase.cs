/*
 * Extends ChannelInfoBase with an Int16 identifier, passing the other four arguments straight to
 * the base constructor.
 */
using System;

internal abstract class ChannelSettingsBase : ChannelInfoBase
{
    #region Members

    private Int16 _Identifier;

    #endregion

    #region Constructors

    protected ChannelSettingsBase(String channel, String vCode, String buffer, Int16 port, Int16 identifier) : base(channel, vCode, buffer, port)
    {
        _Identifier = identifier;
    }

    #endregion
}
