/*
 * Holds the shared state of a named device connection: its id, state, reference and error counts,
 * timeout, lock object, child connections and event handlers. The constructor checks the name
 * through Guard.NotNullOrEmpty and then creates every object the instance needs. Ids come from a
 * static counter, so the first instance gets 100 and the next gets 101.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IPS7Lnk.Advanced;

internal abstract partial class DeviceConnectionBase
{
	public static readonly TimeSpan? NoTimeout = default(TimeSpan?);

	private static int nextId = 100;

	private List<PlcDeviceConnection> connections;

	private DeviceConnectionState state;

	private int referenceCount;

	private TimeSpan? timeout;

	private Timer timer;

	private int id;

	private bool isOpen;

	private bool isDisposed;

	private bool isBusy;

	private string name;

	private int? retryCount;

	private DeviceConnectionBase parent;

	private PlcStatusCode status;

	private int errorCount;

	private DeviceConnectionBase owner;

	private object syncRoot;

	private EventHandler changedHandler;

	private EventHandler<DeviceConnectionEventArgs> connectingHandler;

	private EventHandler<DeviceConnectionEventArgs> connectedHandler;

	private EventHandler disconnectedHandler;

	private EventHandler faultedHandler;

	protected DeviceConnectionBase(string name)
	{
		Guard.NotNullOrEmpty(name, ResourceStrings.Get(-1055687627));
		this.name = name;
		connections = new List<PlcDeviceConnection>();
		// The callback-only Timer constructor leaves the timer unscheduled until Change is called.
		timer = new Timer(OnTimerTick);
		timeout = NoTimeout;
		syncRoot = new object();
		id = nextId++;
	}

	public override string ToString()
	{
		return string.Format(ResourceStrings.Get(-1055687655), id, name);
	}
}
