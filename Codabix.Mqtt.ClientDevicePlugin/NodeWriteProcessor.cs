/*
 * Handles node requests in a dataflow by writing node values to MQTT addresses. Only write
 * requests are acted on. It first polls until the driver reports ready and stops early if
 * cancelled. It then writes each value whose node has an address image, one at a time in list
 * order, and collects a status per value. Finally it completes the request while holding the node
 * service write lock.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Codabix;
using Codabix.ComponentModel.Dataflow;
using Codabix.ComponentModel.Dataflow.Specialized;
using Codabix.Threading;

internal sealed partial class NodeWriteProcessor : CodabixDataProcessor<CodabixNodeRequest>.Async
{
    protected override Task ExecuteAsync (CodabixNodeRequest request)
    {
        // Fetched before the wrapped task starts, so the later lock uses this same node service.
        var nodeService = MqttDeviceChannel.MqttDataContext.Get (Context).GetNodeService ();

        return CodabixTaskFactory.WrapTaskExecution
        (
            async () =>
            {
                // Any other request kind finishes without action.
                if (request is CodabixNodeRequest.WriteValues writeValues)
                {
                    var statuses = await WriteValuesWhenReadyAsync (writeValues).ConfigureAwait (false);

                    // The writes finish before the lock is taken, so the lock only guards
                    // completion of the request.
                    using (await nodeService.EnterLockAsync (CodabixNodeLockMode.WriteLock).ConfigureAwait (false))
                    {
                        CodabixTaskFactory.WrapCallContextChange (() => CompleteWriteRequest (writeValues, statuses));
                    }
                }
            },
            true
        );
    }

    private async Task<CodabixNodeValueStatus? []> WriteNodeValuesAsync (CodabixNodeRequest.WriteValues writeValues)
    {
        MqttDeviceChannel.MqttDataflowDriver driver;
        ReadOnlyDictionary<string, ModuleVariable.VariableSummary[]> nodeAddressImages;
        ReadOnlyDictionary<ICodabixNode, ModuleVariable.VariableSummary> nodeAddresses;

        // Takes the driver and the address maps from the data context; only the driver and the
        // per-node map are used below.
        MqttDeviceChannel.MqttDataContext.Get (Context).GetAddressImages (out driver, out nodeAddressImages, out nodeAddresses);

        var nodeValues = writeValues.NodeValues;

        CodabixNodeValueStatus? [] result;

        // Statuses line up with nodeValues by index. With three values where the second node has
        // no address, the result is [status, null, status].
        result = new CodabixNodeValueStatus? [nodeValues.Count];

        for (int i = 0; i < nodeValues.Count; i ++)
        {
            var item = nodeValues [i];

            if (!nodeAddresses.TryGetValue (item.Node, out var addressImage))
            {
                continue;
            }

            // Each call sends an address string and the encoded bytes together as one tuple. The
            // third tuple element is discarded.
            var (isSucceed, error, _) = await driver.TryWriteValueAsync ((addressImage.GetAddressString (), EncodeByteData (item.Value)), CancelToken).ConfigureAwait (false);

            // This EncodeByteData overload turns the success flag and error into the node's
            // status.
            result [i] = EncodeByteData (isSucceed, error);
        }

        return result;
    }

    private async Task<CodabixNodeValueStatus? []> WriteValuesWhenReadyAsync (CodabixNodeRequest.WriteValues writeValues)
    {
        while (!Context.Driver.IsReady) // 데이터 전송 준비가 완료되기 전까지는 데이터 처리하지 않음
        {
            if (Cancel)
            {
                break;
            }

            await DelayAsync (100).ConfigureAwait (false); // 현재 스레드를 양보하여 CPU 사용률을 낮춤
        }

        // On cancellation the method returns a zero-length array, not one entry per value.
        if (!Cancel)
        {
            return await WriteNodeValuesAsync (writeValues).ConfigureAwait (false);
        }

        return Array.Empty <CodabixNodeValueStatus?> ();
    }
}
