/*
 * Turns a password string into a byte array.
 */
using System;

namespace Codabix
{
    public interface ICodabixUserPasswordTransformation
    {
        Byte[] TransformPassword(String password);
    }
}
