/*
 * Reads blocks of device values over one MelsecQjSession built from the connection settings.
 * BlockEntry records an offset, a length, values and an error for one piece of a read.
 * SortedEntries keeps several entry lists ordered by one shared comparer. BlockState pairs a
 * layout with selector, handler and error-factory delegates.
 */
using System;
using System.Collections.Generic;
using Codabix;

internal sealed partial class BlockReader : IDisposable
{
	private sealed partial class BlockEntry
	{
		private int offset;

		private int length;

		private ProtocolException error;

		private Array values;
	}

	private sealed class BlockState
	{
		private BlockLayout layout;

		private Array values;

		private ProtocolException error;

		private int count;

		private Func<SortedEntries, bool, List<BlockEntry>> entrySelector;

		private Action<BlockEntry, int> entryHandler;

		private Func<ProtocolException> errorFactory;
	}

	private sealed partial class SortedEntries
	{
		/// <summary>
		/// One static comparer built from CompareEntries is shared by every SortedEntries instance.
		/// </summary>
		private static readonly IComparer<BlockEntry> entryComparer = new ComparisonComparer<BlockEntry>(CompareEntries);

		private List<BlockEntry> entries;

		private List<BlockEntry> sortedEntries;

		private List<BlockEntry> rangeEntries;

		private List<BlockEntry> filteredEntries;

		private List<BlockEntry> pagedEntries;

		private List<BlockEntry> cachedEntries;
	}

	/// <summary>
	/// Reads from the given device code and start address into the caller's span and reports
	/// failure as a ProtocolException.
	/// </summary>
	private delegate ProtocolException SpanReadHandler<T0>(DeviceCode code, int address, Span<T0> buffer);

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly ConnectionSettings connectionSettings;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly MelsecQjSession session;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private bool isInitial;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private bool isDisposed;

	internal BlockReader(ConnectionSettings settings)
	{
		connectionSettings = settings;
		// The session is created once per reader, taking host, port, network, PC number, module
		// I/O, station, timer and device type from the settings getters.
		session = new MelsecQjSession(settings.GetHost(), settings.GetPort(), settings.GetNetworkNumber(), settings.GetPcNumber(), settings.GetDestinationModuleIo(), settings.GetDestinationModuleStation(), settings.GetMonitoringTimer(), settings.GetDeviceType());
		// A new reader starts in the initial state, before any read has been made.
		isInitial = true;
	}

	public void Dispose()
	{
		Dispose(true);
		// Dispose(true) runs first, and only then is finalization suppressed, so the finalizer
		// does not repeat the cleanup.
		GC.SuppressFinalize(this);
	}
}
