using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using Codabix;
using Codabix.EntityModel;
using Lorvirix;

// The channel's runtime (the path StartCore takes while useDataflow is off): connects to the address of the settings, writes the
// received lines into the Receive buffer and sends the text written to the Transmit buffer; reconnects when the connection ends.
partial class StandbyController
{
    public void Start()
    {
        _cts = new CancellationTokenSource();
        _messageSendingQueue = new ConcurrentQueue<(ReadOnlyMemory<byte> Message, Func<Exception?, Task> CompletedCallback)>();
        _messageSendingSignal = new SemaphoreSlim(0);

        using (Entity.LockRead())
        {
            Instance.Load();
            var binding = Instance.CreateBinding();
            _settings = binding.GetSettings();
            _endpoints = binding.GetEndpoints();
            _receiveNode = _endpoints.GetReceive().Node;
            _transmitNode = _endpoints.GetTransmit().Node;

            _currentWriter = new QueueNodeWriter(EnqueueWrittenValues);
            _transmitNode.RegisterWriter(_currentWriter);
        }

        _receiveLoopTask = Task.Run(() => RunAsync(_cts.Token));
    }

    public void Stop()
    {
        using (Entity.LockRead())
        {
            _transmitNode!.UnregisterWriter(_currentWriter!);
        }

        _cts!.Cancel();
        try
        {
            _receiveLoopTask!.Wait(TimeSpan.FromSeconds(10));
        }
        catch (AggregateException)
        {
        }

        _cts.Dispose();
    }

    private async Task RunAsync(CancellationToken token)
    {
        // over the licence volume the channel does not connect (as the dataflow path refuses to start)
        if (_updatesPerSecond is long limit)
        {
            await UpdateStatusAsync(-1, $"{StringCache.cl(-1569213138)}{StringCache.cl(-1569213066)}{limit}{StringCache.cl(-1569213074)}");
            return;
        }

        while (!token.IsCancellationRequested)
        {
            try
            {
                await UpdateStatusAsync(0, string.Format(CultureInfo.InvariantCulture, ResourceMessages.Connecting, _settings!.GetHost(), _settings.GetPort()));
                using var connection = await SocketConnection.OpenAsync(_settings, token);
                if (_settings.RequiresAuthentication())
                {
                    await connection.AuthenticateAsync(token);
                }

                await UpdateStatusAsync(100, string.Format(CultureInfo.InvariantCulture, ResourceMessages.Connected, connection.RemoteEndPoint));
                var sending = ProcessMessageSendingQueueAsync(_messageSendingSignal!, _messageSendingQueue!, token, connection);
                try
                {
                    await ReceiveLinesAsync(connection, token);
                }
                finally
                {
                    // the sending loop ends at the first release that finds the queue empty
                    _messageSendingSignal!.Release();
                    await sending;
                }

                await UpdateStatusAsync(-1, ResourceMessages.RequestPullAnswerMessage());
            }
            catch (Exception ex) when (ex.CanCatch() && !token.IsCancellationRequested)
            {
                await UpdateStatusAsync(-1, ex.Message);
            }
            catch (OperationCanceledException)
            {
            }

            // waits 1 sec before the next connection attempt (ends early on stop)
            await Task.Delay(1000, token).ContinueWith(_ => { });
        }

        // values written after the connection ended are refused
        while (_messageSendingQueue!.TryDequeue(out var message))
        {
            await message.CompletedCallback(new OperationCanceledException());
        }
    }

    private async Task ReceiveLinesAsync(SocketConnection connection, CancellationToken token)
    {
        var receive = _endpoints!.GetReceive();
        var decoder = receive.Encoding.GetDecoder();
        var buffer = new byte[4096];
        var chars = new char[receive.Encoding.GetMaxCharCount(buffer.Length)];
        var text = new StringBuilder();
        int length;
        while ((length = await connection.ReadOnceAsync(buffer, token)) > 0)
        {
            text.Append(chars, 0, decoder.GetChars(buffer, 0, length, chars, 0));
            var lines = receive.TakeLines(text);
            if (lines.Count > 0)
            {
                // values from the device: written without a completion callback, so they are stored directly
                Entity.NodeService.WriteNodeValuesScheduled(lines.Select(line => new CodabixWriteNodeValueTuple(_receiveNode!, new CodabixNodeValue(line))).ToArray());
            }
        }
    }

    private void EnqueueWrittenValues(IReadOnlyList<CodabixWriteNodeValueTuple> values, Action<IReadOnlyList<CodabixNodeValueStatus?>> callback)
    {
        var batch = new WriteBatch
        {
            lockObject = new object(),
            statuses = new CodabixNodeValueStatus?[values.Count],
            expectedCount = values.Count,
            owner = this,
            callback = callback,
        };
        if (values.Count == 0)
        {
            batch.InvokeCallback();
            return;
        }

        // the channel the licence check refused does not connect: the values are refused at once
        if (_updatesPerSecond is long limit)
        {
            Array.Fill(batch.statuses, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, $"{StringCache.cl(-1569213138)}{StringCache.cl(-1569213066)}{limit}{StringCache.cl(-1569213074)}"));
            batch.InvokeCallback();
            return;
        }

        var transmit = _endpoints!.GetTransmit();
        for (var i = 0; i < values.Count; i++)
        {
            var context = new WriteContext { index = i, batch = batch };
            _messageSendingQueue!.Enqueue((transmit.Encode(values[i].Value.As<string>(null) ?? string.Empty), context.FlushAsync));
            _messageSendingSignal!.Release();
        }
    }

    partial class WriteBatch
    {
        public void InvokeCallback() => this.callback(this.statuses);
    }

    partial class QueueNodeWriter
    {
        private Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> GetPrepareAction() => _prepareAction;
    }
}
