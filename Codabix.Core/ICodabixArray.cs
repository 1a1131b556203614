/*
 * Read-only object list that can also copy a range into an Array or produce one.
 */
using System;
using System.Collections.Generic;

namespace Codabix
{
    public interface ICodabixArray : IReadOnlyList<object>
    {
        void CopyTo(int sourceOffset, Array buffer, int bufferOffset, int length);
        Array ToArray();
    }
}
