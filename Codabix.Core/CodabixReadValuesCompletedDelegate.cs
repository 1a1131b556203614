/*
 * Callback that receives the list of node values of a completed read.
 */
using System.Collections.Generic;

namespace Codabix
{
    public delegate void CodabixReadValuesCompletedDelegate(IReadOnlyList<CodabixNodeValue> values);
}
