/*
 * A QueuedDispatcher that holds seven node references plus script function call state: a JSON
 * argument object, a function name and a set of flags.
 */
using Codabix;
using Newtonsoft.Json.Linq;

internal sealed partial class NodeDescriptor : QueuedDispatcher
{
    #region Fields

    /// <summary>
    /// The seven nodes are separate fields rather than a collection, and each one is null until it
    /// is assigned.
    /// </summary>
    private ICodabixNode firstNode;

    private ICodabixNode secondNode;

    private ICodabixNode thirdNode;

    private ICodabixNode fourthNode;

    private ICodabixNode fifthNode;

    private ICodabixNode sixthNode;

    private ICodabixNode seventhNode;

    /// <summary>
    /// Newtonsoft JObject, so the arguments are held as named properties rather than by position.
    /// </summary>
    private JObject executedScriptFunctionArguments;

    private bool executedScriptFunctionArgumentAdded;

    private bool executedScriptFunctionArgumentAsync;

    private bool executedScriptFunctionArgumentAsyncCallbackIsAttached;

    private string executedScriptFunctionArgumentFunctionName;

    private bool executedScriptFunctionArgumentAsyncExecutionHasStarted;

    private bool executedScriptFunctionArgumentCompleted;

    private bool executedScriptFunctionArgumentHasError;

    private bool executedScriptFunctionArgumentHasOutput;

    #endregion Fields
}
