using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Lorvirix;

// The serial port channel runtime (the parts the first commit calls and does not hold): the port names, the start and stop,
// the read thread that opens the port and writes each received line into the Receive buffer node, and the sending of the
// text written to the Transmit buffer node.
partial class ChannelWriter
{
 // The stream of the open port while the read thread holds it; otherwise null.
 private volatile Stream stream;

 /// <summary>
 /// Gets the names of the serial ports of this computer.
 /// </summary>
 public static string[] GetPortNames() => SerialPort.GetPortNames();

 /// <summary>
 /// Takes the settings, registers the writer of the Transmit buffer node and starts the read thread.
 /// </summary>
 public void Initialize()
 {
  lock (this.syncRoot)
  {
   using (this.service.LockRead())
   {
    // the settings as their nodes hold them now
    this.device.Settings.Load();
    this.device.Endpoints.Load();
    this.settings = new SerialChannelSettings.SerialChannelSnapshot((SerialChannelSettings)this.device.Settings);
    this.endpoints = new ChannelEndpoints.EndpointLinks(this.device.Endpoints);

    // the received text goes to the Receive buffer node, the text written to the Transmit buffer node is sent
    this.rootNode = this.endpoints.Receive.Node;
    this.endpointNode = this.endpoints.Transmit.Node;
    this.reader = new DelegateNodeWriter(this.EnqueueWrittenValues);
    this.endpointNode.RegisterWriter(this.reader);
   }

   this.cancellationTokenSource = new CancellationTokenSource();
   this.writeQueue = new ConcurrentQueue<(ReadOnlyMemory<byte>, Func<Exception, Task>)>();
   this.writeQueueSemaphore = new SemaphoreSlim(0);
   this.thread = new Thread(this.Run) { IsBackground = true, Name = "Serial port " + this.settings.PortName };
   this.thread.Start();
  }
 }

 /// <summary>
 /// Unregisters the writer, stops the read thread (which closes the port) and refuses the text not yet sent.
 /// </summary>
 public void Uninitialize()
 {
  lock (this.syncRoot)
  {
   // a channel's stop may come twice at once (from its Control and from its caller): the second finds the runtime stopped
   if (this.cancellationTokenSource.IsCancellationRequested)
    return;

   using (this.service.LockRead())
    this.endpointNode.UnregisterWriter(this.reader);

   this.cancellationTokenSource.Cancel();

   // the channel may stop under the node lock the read thread waits for: wait a bounded time
   if (this.thread.Join(TimeSpan.FromSeconds(5)))
    this.cancellationTokenSource.Dispose();

   while (this.writeQueue.TryDequeue(out var entry))
    entry.continuation(new OperationCanceledException());
  }
 }

 private void Run()
 {
  var token = this.cancellationTokenSource.Token;

  // over the licence volume the channel does not open the port
  if (this.channelId is long limit)
  {
   this.device.Status.Update(-1, string.Format(CultureInfo.InvariantCulture, "The licence volume ({0}) is exceeded: the port is not opened.", limit));
   return;
  }

  while (!token.IsCancellationRequested)
  {
   try
   {
    using var port = new SerialPort(this.settings.PortName, this.settings.BaudRate, (Parity)this.settings.Parity, this.settings.DataBits, (StopBits)this.settings.StopBits)
    {
     DtrEnable = this.settings.EnableDtr,
     RtsEnable = this.settings.EnableRts,
     ReadTimeout = 100,
    };

    this.device.Status.Update(0, "Opening " + this.settings.PortName);
    port.Open();
    this.device.Status.Update(100, "Opened " + this.settings.PortName);

    var writing = StartWritingAsync(this.writeQueueSemaphore, this.writeQueue, token, port.BaseStream);
    this.stream = port.BaseStream;
    try
    {
     this.ReadLines(port.BaseStream, token);
    }
    finally
    {
     // the writing ends at the first release that finds the queue empty
     this.stream = null;
     this.writeQueueSemaphore.Release();
     writing.Wait();
    }
   }
   catch (Exception ex) when (ex.CanCatch())
   {
    if (!token.IsCancellationRequested)
    {
     this.device.Status.Update(-1, ex.Message);
     token.WaitHandle.WaitOne(5000);
    }
   }
  }
 }

 // Reads until the channel stops: each text that ends with the receive line ending becomes a value of the Receive buffer node.
 private void ReadLines(Stream stream, CancellationToken token)
 {
  var receive = this.endpoints.Receive;
  var decoder = receive.Encoding.GetDecoder();
  var bytes = new byte[4096];
  var chars = new char[receive.Encoding.GetMaxCharCount(bytes.Length)];
  var text = new StringBuilder();

  while (!token.IsCancellationRequested)
  {
   int count;
   try
   {
    count = stream.Read(bytes, 0, bytes.Length);
   }
   catch (TimeoutException)
   {
    continue;
   }

   text.Append(chars, 0, decoder.GetChars(bytes, 0, count, chars, 0));

   var lines = new List<CodabixWriteNodeValueTuple>();
   if (receive.LineEnding.Length == 0)
   {
    lines.Add(new CodabixWriteNodeValueTuple(this.rootNode, new CodabixNodeValue(text.ToString()), this.reader));
    text.Clear();
   }
   else
   {
    string received = text.ToString();
    int start = 0, end;
    while ((end = received.IndexOf(receive.LineEnding, start, StringComparison.Ordinal)) >= 0)
    {
     lines.Add(new CodabixWriteNodeValueTuple(this.rootNode, new CodabixNodeValue(received.Substring(start, end - start)), this.reader));
     start = end + receive.LineEnding.Length;
    }

    text.Remove(0, start);
   }

   if (lines.Count > 0)
   {
    using (var nodeLock = this.service.LockWrite())
     nodeLock.WriteNodeValuesScheduled(lines);
   }
  }
 }

 // The writer of the Transmit buffer node: queues each text (with the transmit line ending) for the open port.
 private void EnqueueWrittenValues(IReadOnlyList<CodabixWriteNodeValueTuple> values, Action<IReadOnlyList<CodabixNodeValueStatus?>> complete)
 {
  var statuses = new CodabixNodeValueStatus?[values.Count];
  var transmit = this.endpoints.Transmit;
  var pending = 1;

  for (var i = 0; i < values.Count; i++)
  {
   if (this.stream == null)
   {
    statuses[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, "The port " + this.settings.PortName + " is not open.");
    continue;
   }

   var index = i;
   var text = Convert.ToString(values[i].Value.Value, CultureInfo.InvariantCulture) + transmit.LineEnding;
   Interlocked.Increment(ref pending);
   this.writeQueue.Enqueue((transmit.Encoding.GetBytes(text), ex =>
   {
    // a sent text: no status, so that the node keeps the value
    if (ex != null)
     statuses[index] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);

    if (Interlocked.Decrement(ref pending) == 0)
     complete(statuses);

    return Task.CompletedTask;
   }));
   this.writeQueueSemaphore.Release();
  }

  if (Interlocked.Decrement(ref pending) == 0)
   complete(statuses);
 }

 private sealed partial class DelegateNodeWriter
 {
  private Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> GetWriteValues() => this.writeValues;
 }
}
