/*
 * Password identity that turns a login password into bytes through the bound Codabix user's
 * password transformation; a null password is passed on unchanged.
 */
using System.Diagnostics;
using Codabix;
using Codabix.EntityModel;
using Opc.UaFx;
using Opc.UaFx.Server;

#pragma warning disable 8618

sealed partial class UserPasswordIdentity : OpcServerIdentity
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ICodabixUser user;

    protected override byte[] TransformPassword(string? password)
    {
        return this.user.PasswordTransformation.TransformPassword(password!);
    }
}
