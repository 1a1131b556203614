/*
 * Stands in for an IPlcDevice. Connection creation, block lookup and device info are forwarded to
 * the single device field, and while that field is null they return null instead of throwing. The
 * end point is read from, and written to, the per-type devices dictionary. Every member except
 * GetBlock, Name and the collection properties holds the syncRoot lock. The object, type and value
 * collections belong to the proxy itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IPS7Lnk.Advanced;

internal sealed class PlcDeviceProxy : IPlcDevice
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private IPlcDevice device;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Dictionary<Type, IPlcDevice> devices;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private object syncRoot;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string name;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly PlcObjectCollection objects;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly PlcTypeCollection types;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly PlcValueCollection values;

	public PlcDeviceEndPoint EndPoint
	{
		get
		{
			Monitor.Enter(syncRoot);
			try
			{
				// Dictionary order is unspecified, so with several devices this returns the end
				// point of whichever enumerates first; with none it returns null.
				IPlcDevice plcDevice = devices.Values.FirstOrDefault();
				if (plcDevice == null)
				{
					return null;
				}
				return plcDevice.EndPoint;
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}
		set
		{
			Monitor.Enter(syncRoot);
			try
			{
				// Writes the same end point to every registered device so they agree; with no
				// devices nothing changes.
				foreach (IPlcDevice item in devices.Values)
				{
					item.EndPoint = value;
				}
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}
	}

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	public PlcObjectCollection Objects => objects;

	public PlcTypeCollection Types => types;

	public PlcValueCollection Values => values;

	public PlcDeviceConnection CreateConnection()
	{
		return CreateConnection(true);
	}

	public PlcDeviceConnection CreateConnection(bool asShared = true)
	{
		Monitor.Enter(syncRoot);
		try
		{
			if (device == null)
			{
				return null;
			}
			return device.CreateConnection(asShared);
		}
		finally
		{
			Monitor.Exit(syncRoot);
		}
	}

	public PlcBlockInfo GetBlock(PlcOperand operand)
	{
		if (device == null)
		{
			return null;
		}
		return device.GetBlock(operand);
	}

	public IPlcDeviceInfo GetInfo()
	{
		Monitor.Enter(syncRoot);
		try
		{
			if (device == null)
			{
				return null;
			}
			return device.GetInfo();
		}
		finally
		{
			Monitor.Exit(syncRoot);
		}
	}

	public PlcDeviceProxy()
	{
		devices = new Dictionary<Type, IPlcDevice>();
		syncRoot = new object();
		Name = ResourceStrings.Get(-1055695676);
		objects = new PlcObjectCollection();
		types = new PlcTypeCollection();
		values = new PlcValueCollection();
	}
}
