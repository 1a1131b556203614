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
    private static IEnumerable<Task> FlowAsync<T, TSink>(CodabixDataflow<T>.Sink<TSink>[] Sinks, CodabixDataContext Target, CancellationToken token) where TSink : CodabixDataflow<T> {
        foreach (var Sink in Sinks) {
            yield return Sink.Use(Target).FlowAsync(token);
        }

        var Startup = Target.Driver?.StartupAsync(token);
        if (Startup != null) {
            yield return Startup;
        }
    }

    #endregion
}
#endregion
