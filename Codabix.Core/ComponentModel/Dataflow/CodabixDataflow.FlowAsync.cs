using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Codabix.ComponentModel.Dataflow;

#region Infrastructure
public static partial class CodabixDataflow {
    #region Virtual Machine

    //
    // Summary:
    //      Yields the flow of every sink bound to the target, then the startup of
    //      the target's driver if it has one.
    private static IEnumerable<Task> FlowAsync<T, TSink>(CodabixDataflow<T>.Sink<TSink>[] sinks, CodabixDataContext target, CancellationToken token) where TSink : CodabixDataflow<T> {
        foreach (var sink in sinks) {
            yield return sink.Use(target).FlowAsync(token);
        }

        var startup = target.Driver?.StartupAsync(token);
        if (startup != null) {
            yield return startup;
        }
    }

    #endregion
}
#endregion
