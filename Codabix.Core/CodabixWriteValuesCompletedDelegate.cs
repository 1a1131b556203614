/*
 * Callback receiving a list of nullable statuses when a write completes.
 */
using System.Collections.Generic;

namespace Codabix
{
    public delegate void CodabixWriteValuesCompletedDelegate(IReadOnlyList<CodabixNodeValueStatus?> statusList);
}
