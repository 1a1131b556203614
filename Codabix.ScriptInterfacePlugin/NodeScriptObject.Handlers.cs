using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Codabix;
using Jurassic;
using Jurassic.Library;

// The calls of node commands, readers and value converters into the script.
internal sealed partial class NodeScriptObject
{
    /// <summary>Calls <paramref name="then"/> when a script result settles (at once for a value that is no promise).</summary>
    internal static void WhenSettled(ScriptEngine engine, object result, Action<object> onValue, Action<Exception> onError)
    {
        if (result is PromiseInstance promise)
        {
            ObjectInstance prototype = engine.Function.InstancePrototype;
            promise.CallMemberFunction("then",
                new DelegateFunction(prototype, null, string.Empty, 1, (self, values) => { onValue(values.Length > 0 ? values[0] : Undefined.Value); return Undefined.Value; }),
                new DelegateFunction(prototype, null, string.Empty, 1, (self, values) =>
                {
                    object reason = values.Length > 0 ? values[0] : Undefined.Value;
                    onError(new ScriptException(reason is ErrorInstance error ? error.Message : TypeConverter.ToString(reason), reason));
                    return Undefined.Value;
                }));
        }
        else
        {
            onValue(result);
        }
    }

    public sealed partial class ScriptCommand
    {
        private static Exception CreateUnavailableException() => new InvalidOperationException("The script that handles this command is not running.");

        internal sealed partial class CommandCompletionState
        {
            /// <summary>Calls the handler with { node, inputArguments, outputArguments }.</summary>
            internal object Invoke(FunctionInstance function, object[] arguments)
            {
                NodeScriptObject2 owner = lockState.command._Owner;
                ScriptEngine engine = owner.Engine;
                CodabixNodeCommandContext commandContext = lockState.commandContext;
                ObjectInstance context = engine.Object.Construct();
                ObjectInstance inputs = engine.Object.Construct();
                foreach (CodabixNodeArgument argument in commandContext.InputArguments ?? Array.Empty<CodabixNodeArgument>())
                {
                    inputs[argument.Name] = owner.ToScriptObject(argument.Value);
                }
                ObjectInstance outputs = engine.Object.Construct();
                context["node"] = owner.GetNodeObject(commandContext.Node);
                context["inputArguments"] = inputs;
                context["outputArguments"] = outputs;
                object result;
                try
                {
                    result = function.Call(engine.Global, context);
                }
                catch (Exception ex)
                {
                    exception = ex;
                    Invoke();
                    throw;
                }
                WhenSettled(engine, result, value =>
                {
                    foreach (CodabixNodeArgument argument in commandContext.OutputArguments ?? Array.Empty<CodabixNodeArgument>())
                    {
                        if (outputs.HasProperty(argument.Name))
                        {
                            argument.Value = NodeScriptObject2.ToClrObject(outputs[argument.Name]);
                        }
                    }
                    Invoke();
                }, error =>
                {
                    exception = error;
                    Invoke();
                });
                return result;
            }

            /// <summary>The handler has ended: the command completes (with its error).</summary>
            internal void Invoke()
            {
                if (completed)
                {
                    return;
                }
                completed = true;
                callback?.Release();
                if (exception != null)
                {
                    completionSource.TrySetException(exception);
                }
                else
                {
                    completionSource.TrySetResult();
                }
            }
        }
    }

    public sealed partial class ScriptNodeReader
    {
        private Func<object[]> GetArgumentsProvider(IEnumerable<(ICodabixNode, int?, bool)> nodes)
        {
            return () => new object[] { ToArray(nodes.Select(tuple => tuple.Item1)) };
        }

        private ArrayInstance ToArray(IEnumerable<ICodabixNode> nodes)
        {
            ArrayInstance array = _Owner.Engine.Array.New();
            foreach (ICodabixNode node in nodes)
            {
                array.Push(_Owner.GetNodeObject(node));
            }
            return array;
        }

        private void InvokeCallback(FunctionInstance function, Func<object[]> arguments)
        {
            _Owner.GetRuntime().GetSession().Invoke(() => function.Call(_ReaderObject, arguments()));
        }

        internal sealed partial class ReadValuesState
        {
            /// <summary>Calls readValues(nodes); the values it returns (or resolves with) are written to the nodes.</summary>
            internal object Invoke(FunctionInstance function, object[] arguments)
            {
                ScriptNodeReader reader = readContext.reader;
                ScriptEngine engine = reader._Owner.Engine;
                object result = function.Call(reader._ReaderObject, reader.ToArray(readContext.nodes));
                WhenSettled(engine, result, values =>
                {
                    if (values is ArrayInstance array)
                    {
                        var writes = new List<CodabixWriteNodeValueTuple>();
                        for (int i = 0; i < readContext.nodes.Count && i < array.Length; i++)
                        {
                            writes.Add(new CodabixWriteNodeValueTuple(readContext.nodes[i], reader._Owner.ToNodeValue(array[i])));
                        }
                        reader._Owner.GetCurrentLock().WriteNodeValuesScheduled(writes);
                    }
                    Invoke();
                }, error =>
                {
                    completionSource.TrySetException(error);
                    scheduledCallback.Release();
                });
                return result;
            }

            internal void Invoke()
            {
                scheduledCallback.Release();
                completionSource.TrySetResult();
            }
        }

        internal sealed partial class SubscriptionRemovedState
        {
            internal object[] GetArguments() => new object[] { reader.ToArray(nodes) };
        }
    }

    private sealed partial class ScriptValueConverter
    {
        internal sealed partial class ConvertState
        {
            internal object[] GetArguments() => new object[] { converter._Owner.ToScriptValue(inputValue), isReverse };
        }
    }
}
