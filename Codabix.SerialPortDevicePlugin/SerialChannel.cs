using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;
using Codabix.Plugin;
using Codabix.SerialPortDevicePlugin;
using Lorvirix;

[CodabixDevice("Serial Port Device")]
[CodabixEntity(Name = "Serial Port Device")]
[CodabixEntityIdentifier("825E726C-C347-4ACA-8538-EF43AF2F52D2")]
internal sealed class SerialPortDevice : CodabixDevice<SerialChannel>
{
 protected override void SaveCore(CodabixEntitySaveSettings settings)
 {
  base.SaveCore(settings);
  this.Channels.SetAttachedItemConfiguration(new CodabixNodePath[] { (CodabixNodePath)"Channels/Value" });
 }
}

/// <summary>
/// Provides the selectable serial port names.
/// </summary>
internal sealed class PortNameTypeProvider : ICodabixTypeProvider
{
 public CodabixType GetCodabixType()
 {
  var values = new List<CodabixTypeValue>();
  values.Add(new CodabixTypeValue("None", "(None)", string.Empty, string.Empty));

  foreach (string portName in ChannelWriter.GetPortNames())
  {
   values.Add(new CodabixTypeValue(portName, portName, string.Empty, portName));
  }

  return new CodabixType(
   "Serial_PortName",
   "Serial Port Name",
   string.Empty,
   typeof(string).FullName,
   CodabixTypeCode.String,
   null,
   null,
   null,
   values,
   null,
   values.FirstOrDefault(),
   values.FirstOrDefault());
 }
}

/// <summary>
/// Provides the device channel settings.
/// </summary>
[CodabixEntityResources(typeof(Resources))]
internal sealed class SerialChannelSettings : CodabixDeviceChannelSettings
{
 /// <summary>
 /// Gets or sets the serial port name.
 /// </summary>
 [CodabixNodeConfiguration(typeof(PortNameTypeProvider))]
 [CodabixEntity(Order = 10, DefaultValue = "")]
 public string PortName {
  get { return this.GetValue<string>("PortName"); }
  set { this.SetValue<string>("PortName", value); }
 }

 /// <summary>
 /// Gets or sets the baud rate.
 /// </summary>
 [CodabixEntity(Order = 20, DefaultValue = 9600)]
 public int BaudRate
 {
  get { return this.GetValue<int>("BaudRate"); }
  set { this.SetValue<int>("BaudRate", value); }
 }

 /// <summary>
 /// Gets or sets the parity.
 /// </summary>
 [CodabixEntity(Order = 30, DefaultValue = ChannelParity.None)]
 public ChannelParity Parity
 {
  get { return this.GetValue<ChannelParity>("Parity", ChannelParity.None); }
  set { this.SetValue<ChannelParity>("Parity", value); }
 }

 /// <summary>
 /// Gets or sets the data bits.
 /// </summary>
 [CodabixEntity(Order = 40, DefaultValue = 8)]
 public int DataBits
 {
  get { return this.GetValue<int>("DataBits"); }
  set { this.SetValue<int>("DataBits", value); }
 }

 /// <summary>
 /// Gets or sets the stop bits.
 /// </summary>
 [CodabixEntity(Order = 50, DefaultValue = ChannelStopBits.One)]
 public ChannelStopBits StopBits
 {
  get { return this.GetValue<ChannelStopBits>("StopBits"); }
  set { this.SetValue<ChannelStopBits>("StopBits", value); }
 }

 /// <summary>
 /// Gets or sets a value indicating whether the DTR signal is enabled.
 /// </summary>
 [CodabixEntity(Order = 60, DefaultValue = false)]
 public bool EnableDtr
 {
  get { return this.GetValue<bool>("EnableDtr"); }
  set { this.SetValue<bool>("EnableDtr", value); }
 }

 /// <summary>
 /// Gets or sets a value indicating whether the RTS signal is enabled.
 /// </summary>
 [CodabixEntity(Order = 70, DefaultValue = false)]
 public bool EnableRts
 {
  get { return this.GetValue<bool>("EnableRts"); }
  set { this.SetValue<bool>("EnableRts", value); }
 }

 /// <summary>
 /// Holds a snapshot of the channel settings.
 /// </summary>
 public sealed class SerialChannelSnapshot
 {
  private readonly string portName;
  private readonly int baudRate;
  private readonly ChannelParity parity;
  private readonly int dataBits;
  private readonly ChannelStopBits stopBits;
  private readonly bool enableDtr;
  private readonly bool enableRts;

  internal SerialChannelSnapshot(SerialChannelSettings settings)
  {
   this.portName = settings.PortName;
   this.baudRate = settings.BaudRate;
   this.parity = settings.Parity;
   this.dataBits = settings.DataBits;
   this.stopBits = settings.StopBits;
   this.enableDtr = settings.EnableDtr;
   this.enableRts = settings.EnableRts;
  }

  internal string PortName => this.portName;
  internal int BaudRate => this.baudRate;
  internal ChannelParity Parity => this.parity;
  internal int DataBits => this.dataBits;
  internal ChannelStopBits StopBits => this.stopBits;
  internal bool EnableDtr => this.enableDtr;
  internal bool EnableRts => this.enableRts;
 }
}

/// <summary>
/// Provides the receive and transmit endpoints of a channel.
/// </summary>
[CodabixEntity(Name = "Endpoints", KeyType = CodabixEntityKeyType.Name)]
[CodabixEntityResources(typeof(EndpointsResources))]
internal sealed class ChannelEndpoints : CodabixEntityObject
{
 /// <summary>
 /// Gets the receive endpoint.
 /// </summary>
 [CodabixEntity(Order = 10, Name = "Receive")]
 public ReceiveEndpoint Receive
 {
  get { return this.GetValue<ReceiveEndpoint>(nameof(Receive)); }
 }

 /// <summary>
 /// Gets the transmit endpoint.
 /// </summary>
 [CodabixEntity(Order = 20, Name = "Transmit")]
 public ChannelEndpoint Transmit
 {
  get { return this.GetValue<ChannelEndpoint>(nameof(Transmit)); }
 }

 /// <summary>
 /// Holds the settings of both endpoints.
 /// </summary>
 public sealed class EndpointLinks
 {
  private readonly ChannelEndpoint.EndpointTextSettings receiveSettings;
  private readonly ChannelEndpoint.EndpointTextSettings transmitSettings;

  internal EndpointLinks(ChannelEndpoints endpoints)
  {
   this.receiveSettings = endpoints.Receive.Save();
   this.transmitSettings = endpoints.Transmit.Save();
  }

  internal ChannelEndpoint.EndpointTextSettings Receive => this.receiveSettings;
  internal ChannelEndpoint.EndpointTextSettings Transmit => this.transmitSettings;
 }
}

/// <summary>
/// Provides the device that is used to connect to a serial device.
/// </summary>
internal sealed class SerialChannel : CodabixDeviceChannel
{
 #region Fields

 /// <summary>
 /// Contains the runtime instance when the channel is activated; otherwise, it contains null.
 /// </summary>
 [DebuggerBrowsable(DebuggerBrowsableState.Never)]
 private ChannelWriter runtime;

 /// <summary>
 /// Contains the resource manager when the channel is activated; otherwise, it contains null.
 /// </summary>
 [DebuggerBrowsable(DebuggerBrowsableState.Never)]
 private ICodabixPluginLicenseVolumeResourceManager resourceManager;

 /// <summary>
 /// Contains a value indicating whether resources are allocated.
 /// </summary>
 [DebuggerBrowsable(DebuggerBrowsableState.Never)]
 private bool isResourceAllocated;

 #endregion

 /// <inheritdoc/>
 [CodabixEntityType(typeof(SerialChannelSettings))]
 public override CodabixModuleChannelSettings Settings
 {
  get { return base.Settings; }
 }

 /// <summary>
 /// Gets the endpoint collection.
 /// </summary>
 [CodabixEntity(Order = 100)]
 public ChannelEndpoints Endpoints
 {
  get { return this.GetValue<ChannelEndpoints>(nameof(Endpoints)); }
 }

 /// <inheritdoc/>
 protected override bool StartCore()
 {
  // Ensure that the channel is in a proper state.
  if (!base.StartCore())
   return false;

  if (this.Binding.Service == null)
   return false;

  this.Status.Update(0, "Querying plugin license resource manager");

  // Get the resource manager for the plugin license manager.
  this.resourceManager = DevicePlugin.Instance.GetLicenseVolumeResourceManager();

  // Try to acquire a single license resource.
  (long allocated, long volume) = this.resourceManager.TryAcquireVolumeResource(1);

  this.isResourceAllocated = allocated > 0;

  // Create the master that is used for communication.
  this.runtime = new(this, this.isResourceAllocated ? default(long?) : volume);

  this.runtime.Initialize();

  return true;
 }

 /// <inheritdoc/>
 protected override bool StopCore()
 {
  // Stop and release the runtime instance.
  this.runtime.Uninitialize();
  this.runtime = null;

  if (this.isResourceAllocated)
  {
   // Release the allocated license resource.
   this.resourceManager.ReleaseVolumeResource(1);
  }

  this.Status.Update(100, "Runtime stopped");

  base.StopCore();

  return true;
 }
}

/// <summary>
/// Represents a text endpoint of a channel.
/// </summary>
[CodabixEntity(Name = "Endpoint", KeyType = CodabixEntityKeyType.Name)]
[CodabixEntityResources(typeof(EndpointResources))]
internal partial class ChannelEndpoint : CodabixEntityObject
{
 [CodabixEntity(Order = 10)]
 public virtual string Buffer
 {
  get { return this.GetValue<string>(nameof(Buffer)); }
 }

 /// <summary>
 /// Gets the encoding.
 /// </summary>
 [CodabixEntity(Order = 20, DefaultValue = ChannelEndpointEncoding.IsoLatin1)]
 public ChannelEndpointEncoding Encoding
 {
  get { return this.GetValue<ChannelEndpointEncoding>(nameof(Encoding)); }
 }

 /// <summary>
 /// Gets the line ending.
 /// </summary>
 [CodabixEntity(Order = 30, DefaultValue = ChannelEndpointEndOfLine.Newline)]
 public ChannelEndpointEndOfLine LineEnding
 {
  get { return this.GetValue<ChannelEndpointEndOfLine>(nameof(LineEnding), ChannelEndpointEndOfLine.Newline); }
 }

 /// <summary>
 /// Gets the custom line ending.
 /// </summary>
 [CodabixEntity(Order = 40, DefaultValue = "")]
 public string CustomLineEnding
 {
  get { return this.GetValue<string>(nameof(CustomLineEnding)); }
 }

 /// <summary>
 /// Gets the node of the buffer, the node the runtime writes the received text to or sends the written text of.
 /// </summary>
 internal ICodabixNode Node => this.GetMember(nameof(this.Buffer)).Binding.Node;

 /// <summary>
 /// Takes a snapshot of the endpoint's settings.
 /// </summary>
 internal new EndpointTextSettings Save() => new(this);

 public sealed class EndpointTextSettings
 {
  private readonly ICodabixNode endpointsNode;
  private readonly System.Text.Encoding encoding;
  private readonly string lineEnding;

  /// <summary>
  /// Initializes a new instance.
  /// </summary>
  /// <param name="self">The endpoint whose settings are taken.</param>
  internal EndpointTextSettings(ChannelEndpoint self)
  {
   this.endpointsNode = self.Node;

   var encoding = self.LineEnding;

   if (encoding == ChannelEndpointEndOfLine.Custom)
   {
    this.lineEnding = self.CustomLineEnding;
   }
   else if (encoding == ChannelEndpointEndOfLine.CarriageReturn)
   {
    this.lineEnding = "\r";
   }
   else if (encoding == ChannelEndpointEndOfLine.Newline)
   {
    this.lineEnding = "\n";
   }
   else if (encoding == ChannelEndpointEndOfLine.CarriageReturnNewline)
   {
    this.lineEnding = "\r\n";
   }
   else
   {
    this.lineEnding = "\n";
   }

   this.encoding = System.Text.Encoding.GetEncoding((int)self.Encoding);
  }

  // The endpoint's buffer node, its encoding and its line ending.
  internal ICodabixNode Node => this.endpointsNode;
  internal System.Text.Encoding Encoding => this.encoding;
  internal string LineEnding => this.lineEnding;
 }
}

/// <summary>
/// Represents the receive endpoint whose buffer cannot be written.
/// </summary>
internal sealed class ReceiveEndpoint : ChannelEndpoint
{
 [CodabixEntityOperationAccess(Exclude = CodabixNodeOperationAccess.Write)]
 public override string Buffer
 {
  get { return base.Buffer; }
 }
}

// Represents the serial port channel runtime.
internal sealed partial class ChannelWriter
{
 // The channel.
 private readonly SerialChannel device;

 // The service.
 private readonly ICodabixEntityService service;

 // The channel id.
 private readonly long? channelId;

 private readonly object syncRoot;

 // Contains the channel settings.
 private SerialChannelSettings.SerialChannelSnapshot settings;

 // Contains the endpoint stream settings.
 private ChannelEndpoints.EndpointLinks endpoints;

 private ICodabixNode rootNode;

 private ICodabixNode endpointNode;

 private DelegateNodeWriter reader;

 private CancellationTokenSource cancellationTokenSource;

 private Thread thread;

 private ConcurrentQueue<(ReadOnlyMemory<byte> buffer, Func<Exception, Task> continuation)> writeQueue;

 private SemaphoreSlim writeQueueSemaphore;

 /// <summary>
 /// Initializes a new instance.
 /// </summary>
 /// <param name="device">The channel instance.</param>
 /// <param name="channelId">The device channel id or null.</param>
 public ChannelWriter(SerialChannel device, long? channelId = default)
 {
  this.syncRoot = new();
  this.device = device;
  this.service = device.Binding.Service ?? throw new ArgumentException();
  this.channelId = channelId;
 }

 // Represents a node writer that forwards the write accesses to a delegate.
 private sealed partial class DelegateNodeWriter : CodabixNodeWriter
 {
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> writeValues;

  public DelegateNodeWriter(Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> writeValues)
  {
   Guard.DenyNull(writeValues, nameof(writeValues), false);

   this.writeValues = writeValues;
  }

  // See CodabixNodeWriter.WriteValuesAsync.
  public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> writeAccesses)
  {
   var taskCompletionSource = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();

   this.GetWriteValues()(writeAccesses, state => taskCompletionSource.SetResult(state));

   return taskCompletionSource.Task;
  }
 }

 private static async Task StartWritingAsync(SemaphoreSlim semaphore, ConcurrentQueue<(ReadOnlyMemory<byte>, Func<Exception, Task>)> queue, CancellationToken cancellationToken, Stream stream)
 {
  while (true)
  {
   await semaphore.WaitAsync(CancellationToken.None);

   if (!queue.TryDequeue(out var entry))
    return;

   Exception exception = default;

   try
   {
    cancellationToken.ThrowIfCancellationRequested();
    await stream.WriteAsync(entry.Item1, cancellationToken);
   }
   catch (Exception e) when (ExceptionExtensions.CanCatch(e))
   {
    exception = e;
   }

   await entry.Item2(exception);
   entry = default;
   exception = default;
  }
 }
}
