/*
 * Bridges COM connection-point events from a source object to .NET delegates. The event provider
 * holds the source container only weakly and, on the first subscription, looks up a single
 * connection point by a fixed interface ID. Every add_ call then creates a fresh sink helper,
 * advises it on that point, and stores the returned cookie with it. The COM source calls the
 * sink's methods, and each sink forwards to the one delegate it was given. Each remove_ call
 * unadvises the first sink whose matching delegate equals the handler, and removing the last sink
 * releases the connection point so the next add starts over with Init.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;

namespace AkLanSzComV2Lib
{
	/// <summary>
	/// One advised sink that receives callbacks from the COM source. The provider sets exactly one
	/// delegate on each instance, so the other callback methods on that instance do nothing when
	/// called. ClassInterfaceType.None exposes only the implemented event interface to COM.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class _IAklanSComEvents_SinkHelper: _IAklanSComEvents
	{
		public _IAklanSComEvents_OnDataRequestReceivedEventHandler m_OnDataRequestReceivedDelegate;
		public _IAklanSComEvents_OnMessageReceivedEventHandler m_OnMessageReceivedDelegate;
		public _IAklanSComEvents_OnDataReplyReceivedEventHandler m_OnDataReplyReceivedDelegate;
		public _IAklanSComEvents_OnMessageReplyReceivedEventHandler m_OnMessageReplyReceivedDelegate;
		public _IAklanSComEvents_StatusEventHandler m_StatusDelegate;
		public _IAklanSComEvents_ExtStatusEventHandler m_ExtStatusDelegate;
		/// <summary>
		/// Cookie returned by Advise for this sink. The provider passes it back to Unadvise on
		/// removal, so it must stay unchanged once set.
		/// </summary>
		public int m_dwCookie;

		/// <summary>
		/// Passes the arguments through unchanged. The null check makes this a no-op on sinks that
		/// were subscribed for a different event, which is the common case since each sink holds
		/// one delegate.
		/// </summary>
		public void OnDataRequestReceived(string bstrSource, string bstrSender, string bstrDest, short nQual, short nReq) //Implements _IAklanSComEvents.OnDataRequestReceived
		{
			if (m_OnDataRequestReceivedDelegate != null)
				m_OnDataRequestReceivedDelegate(bstrSource, bstrSender, bstrDest, nQual, nReq);
		}

		public void OnMessageReceived(string bstrSource, string bstrSender, string bstrDest, short nQual, short nReq) //Implements _IAklanSComEvents.OnMessageReceived
		{
			if (m_OnMessageReceivedDelegate != null)
				m_OnMessageReceivedDelegate(bstrSource, bstrSender, bstrDest, nQual, nReq);
		}

		public void OnDataReplyReceived(string bstrSource, string bstrSender, string bstrDest, short nQual) //Implements _IAklanSComEvents.OnDataReplyReceived
		{
			if (m_OnDataReplyReceivedDelegate != null)
				m_OnDataReplyReceivedDelegate(bstrSource, bstrSender, bstrDest, nQual);
		}

		public void OnMessageReplyReceived(string bstrSource, string bstrSender, string bstrDest, short nQual) //Implements _IAklanSComEvents.OnMessageReplyReceived
		{
			if (m_OnMessageReplyReceivedDelegate != null)
				m_OnMessageReplyReceivedDelegate(bstrSource, bstrSender, bstrDest, nQual);
		}

		public void Status(int nStateCode, int lStatusValue, string bstrStatusDescription) //Implements _IAklanSComEvents.Status
		{
			if (m_StatusDelegate != null)
				m_StatusDelegate(nStateCode, lStatusValue, bstrStatusDescription);
		}

		public void ExtStatus(int nRefCon, int lConnID, string bstrExtStatus) //Implements _IAklanSComEvents.ExtStatus
		{
			if (m_ExtStatusDelegate != null)
				m_ExtStatusDelegate(nRefCon, lConnID, bstrExtStatus);
		}

		/// <summary>
		/// Internal, so only this assembly builds sinks. All fields start cleared, and the provider
		/// fills in the cookie and one delegate right after Advise.
		/// </summary>
		internal _IAklanSComEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnDataRequestReceivedDelegate = null;
			m_OnMessageReceivedDelegate = null;
			m_OnDataReplyReceivedDelegate = null;
			m_OnMessageReplyReceivedDelegate = null;
			m_StatusDelegate = null;
			m_ExtStatusDelegate = null;
		}

	}

	public enum SPOOLFLAGENUM
	{
		SPOOL_NO = 0,
		SPOOL_YES = 1,
		SPOOL_ALWAYS = 2
	}

	internal sealed partial class _IAklanSComEvents_EventProvider: _IAklanSComEvents_Event, IDisposable
	{
		/// <summary>
		/// Held weakly so the provider does not keep the COM source alive. Init needs the target
		/// still reachable: a collected target yields null, and the FindConnectionPoint call on it
		/// then throws.
		/// </summary>
		private WeakReference m_wkConnectionPointContainer;
		/// <summary>
		/// Holds one entry per add_ call, in subscription order. It is null before the first add
		/// and again after the last remove, which the remove_ methods check first.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Set by Init and cleared together with the sink list. A null value tells the add_ methods
		/// to run Init before advising.
		/// </summary>
		private IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Looks up the connection point for the event interface named by the fixed ID and starts
		/// an empty sink list. Because it replaces any existing list, callers run it only while
		/// m_ConnectionPoint is null.
		/// </summary>
		private void Init()
		{
			IConnectionPoint pCP = null;
			Guid tmp;
			tmp = new Guid(new byte[] { 169, 206, 216, 90, 222, 128, 32, 69, 189, 55, 63, 238, 186, 181, 175, 126 });
			((IConnectionPointContainer)m_wkConnectionPointContainer.Target).FindConnectionPoint(ref tmp, out pCP);
			m_ConnectionPoint = (IConnectionPoint)pCP;
			m_aEventSinkHelpers = new ArrayList();
		}

		public void add_OnDataRequestReceived(_IAklanSComEvents_OnDataRequestReceivedEventHandler handler)
		{
			// The lock serializes subscription changes, so the lazy Init and the list updates from
			// different threads cannot interleave.
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				// A new sink is created per call, even for a handler already added. Adding the
				// same delegate twice gives two advised sinks and two calls per event, and each
				// remove_ call takes away only one of them.
				_IAklanSComEvents_SinkHelper tmp = new _IAklanSComEvents_SinkHelper();
				int tmpCookie = 0;
				// Advise runs before the delegate is stored. A callback arriving in between
				// reaches a sink whose delegate is still null and is dropped.
				m_ConnectionPoint.Advise(tmp, out tmpCookie);
				tmp.m_dwCookie = tmpCookie;
				tmp.m_OnDataRequestReceivedDelegate = (_IAklanSComEvents_OnDataRequestReceivedEventHandler)handler;
				m_aEventSinkHelpers.Add(tmp);
			}
		}

		public void remove_OnDataRequestReceived(_IAklanSComEvents_OnDataRequestReceivedEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
				{
					return;
				}
				// count is read before any removal. The loop breaks right after RemoveAt, so the
				// shifted list is never indexed again with the old count.
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; ++i)
				{
					_IAklanSComEvents_SinkHelper tmp = (_IAklanSComEvents_SinkHelper)m_aEventSinkHelpers[i];
					// Delegate.Equals compares target and method, so removal needs an equal
					// delegate. If nothing matches, the list and connection point stay as they
					// were.
					if (tmp.m_OnDataRequestReceivedDelegate != null && tmp.m_OnDataRequestReceivedDelegate.Equals(handler))
					{
						m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(tmp.m_dwCookie);
						// count <= 1 means the removed sink was the last one. For example, with
						// one sink, count is 1, the list becomes empty, the connection point is
						// released, and both fields are reset, so a later add_ runs Init afresh.
						if (count <= 1)
						{
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Same steps as add_OnDataRequestReceived; only the delegate field set on the new sink
		/// differs.
		/// </summary>
		public void add_OnMessageReceived(_IAklanSComEvents_OnMessageReceivedEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IAklanSComEvents_SinkHelper tmp = new _IAklanSComEvents_SinkHelper();
				int tmpCookie = 0;
				m_ConnectionPoint.Advise(tmp, out tmpCookie);
				tmp.m_dwCookie = tmpCookie;
				tmp.m_OnMessageReceivedDelegate = (_IAklanSComEvents_OnMessageReceivedEventHandler)handler;
				m_aEventSinkHelpers.Add(tmp);
			}
		}

		/// <summary>
		/// Matches only sinks whose message-received delegate is set, so a handler of another event
		/// type on the same sink list is never taken out here.
		/// </summary>
		public void remove_OnMessageReceived(_IAklanSComEvents_OnMessageReceivedEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
				{
					return;
				}
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; ++i)
				{
					_IAklanSComEvents_SinkHelper tmp = (_IAklanSComEvents_SinkHelper)m_aEventSinkHelpers[i];
					if (tmp.m_OnMessageReceivedDelegate != null && tmp.m_OnMessageReceivedDelegate.Equals(handler))
					{
						m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(tmp.m_dwCookie);
						if (count <= 1)
						{
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						break;
					}
				}
			}
		}

		public void add_OnDataReplyReceived(_IAklanSComEvents_OnDataReplyReceivedEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IAklanSComEvents_SinkHelper tmp = new _IAklanSComEvents_SinkHelper();
				int tmpCookie = 0;
				m_ConnectionPoint.Advise(tmp, out tmpCookie);
				tmp.m_dwCookie = tmpCookie;
				tmp.m_OnDataReplyReceivedDelegate = (_IAklanSComEvents_OnDataReplyReceivedEventHandler)handler;
				m_aEventSinkHelpers.Add(tmp);
			}
		}

		public void remove_OnDataReplyReceived(_IAklanSComEvents_OnDataReplyReceivedEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
				{
					return;
				}
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; ++i)
				{
					_IAklanSComEvents_SinkHelper tmp = (_IAklanSComEvents_SinkHelper)m_aEventSinkHelpers[i];
					if (tmp.m_OnDataReplyReceivedDelegate != null && tmp.m_OnDataReplyReceivedDelegate.Equals(handler))
					{
						m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(tmp.m_dwCookie);
						if (count <= 1)
						{
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Follows the shared add pattern. Each event kind still gets its own sink and cookie even
		/// though one sink type serves all of them.
		/// </summary>
		public void add_OnMessageReplyReceived(_IAklanSComEvents_OnMessageReplyReceivedEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IAklanSComEvents_SinkHelper tmp = new _IAklanSComEvents_SinkHelper();
				int tmpCookie = 0;
				m_ConnectionPoint.Advise(tmp, out tmpCookie);
				tmp.m_dwCookie = tmpCookie;
				tmp.m_OnMessageReplyReceivedDelegate = (_IAklanSComEvents_OnMessageReplyReceivedEventHandler)handler;
				m_aEventSinkHelpers.Add(tmp);
			}
		}

		public void remove_OnMessageReplyReceived(_IAklanSComEvents_OnMessageReplyReceivedEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
				{
					return;
				}
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; ++i)
				{
					_IAklanSComEvents_SinkHelper tmp = (_IAklanSComEvents_SinkHelper)m_aEventSinkHelpers[i];
					if (tmp.m_OnMessageReplyReceivedDelegate != null && tmp.m_OnMessageReplyReceivedDelegate.Equals(handler))
					{
						m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(tmp.m_dwCookie);
						if (count <= 1)
						{
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						break;
					}
				}
			}
		}

		public void add_Status(_IAklanSComEvents_StatusEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IAklanSComEvents_SinkHelper tmp = new _IAklanSComEvents_SinkHelper();
				int tmpCookie = 0;
				m_ConnectionPoint.Advise(tmp, out tmpCookie);
				tmp.m_dwCookie = tmpCookie;
				tmp.m_StatusDelegate = (_IAklanSComEvents_StatusEventHandler)handler;
				m_aEventSinkHelpers.Add(tmp);
			}
		}

		/// <summary>
		/// The sink list is shared across all event kinds, so removing the last Status sink
		/// releases the connection point only if no other kind's sinks remain.
		/// </summary>
		public void remove_Status(_IAklanSComEvents_StatusEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
				{
					return;
				}
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; ++i)
				{
					_IAklanSComEvents_SinkHelper tmp = (_IAklanSComEvents_SinkHelper)m_aEventSinkHelpers[i];
					if (tmp.m_StatusDelegate != null && tmp.m_StatusDelegate.Equals(handler))
					{
						m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(tmp.m_dwCookie);
						if (count <= 1)
						{
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						break;
					}
				}
			}
		}

		public void add_ExtStatus(_IAklanSComEvents_ExtStatusEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IAklanSComEvents_SinkHelper tmp = new _IAklanSComEvents_SinkHelper();
				int tmpCookie = 0;
				m_ConnectionPoint.Advise(tmp, out tmpCookie);
				tmp.m_dwCookie = tmpCookie;
				tmp.m_ExtStatusDelegate = (_IAklanSComEvents_ExtStatusEventHandler)handler;
				m_aEventSinkHelpers.Add(tmp);
			}
		}

		/// <summary>
		/// Same removal logic as the other remove_ methods. After release, m_aEventSinkHelpers is
		/// null and later removals return at once.
		/// </summary>
		public void remove_ExtStatus(_IAklanSComEvents_ExtStatusEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers == null)
				{
					return;
				}
				int count = m_aEventSinkHelpers.Count;
				for (int i = 0; i < count; ++i)
				{
					_IAklanSComEvents_SinkHelper tmp = (_IAklanSComEvents_SinkHelper)m_aEventSinkHelpers[i];
					if (tmp.m_ExtStatusDelegate != null && tmp.m_ExtStatusDelegate.Equals(handler))
					{
						m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(tmp.m_dwCookie);
						if (count <= 1)
						{
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Only the container is stored here; the connection point is looked up on the first add_
		/// call. The explicit cast throws if the object does not implement
		/// IConnectionPointContainer.
		/// </summary>
		public _IAklanSComEvents_EventProvider(object container)
		{
			m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer)container, trackResurrection: false);
		}

		public void Dispose()
		{
			// Runs Finalize directly, then SuppressFinalize keeps the garbage collector from
			// calling it again for this object.
			Finalize();
			GC.SuppressFinalize(this);
		}
	}
}
