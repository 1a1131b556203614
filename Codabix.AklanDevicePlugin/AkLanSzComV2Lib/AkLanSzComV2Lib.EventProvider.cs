using System;

namespace AkLanSzComV2Lib
{
	// the .NET events of the event interface, on the provider's add_/remove_ methods (as the type library importer makes them)
	internal sealed partial class _IAklanSComEvents_EventProvider
	{
		event _IAklanSComEvents_OnDataRequestReceivedEventHandler _IAklanSComEvents_Event.OnDataRequestReceived { add => add_OnDataRequestReceived(value); remove => remove_OnDataRequestReceived(value); }

		event _IAklanSComEvents_OnMessageReceivedEventHandler _IAklanSComEvents_Event.OnMessageReceived { add => add_OnMessageReceived(value); remove => remove_OnMessageReceived(value); }

		event _IAklanSComEvents_OnDataReplyReceivedEventHandler _IAklanSComEvents_Event.OnDataReplyReceived { add => add_OnDataReplyReceived(value); remove => remove_OnDataReplyReceived(value); }

		event _IAklanSComEvents_OnMessageReplyReceivedEventHandler _IAklanSComEvents_Event.OnMessageReplyReceived { add => add_OnMessageReplyReceived(value); remove => remove_OnMessageReplyReceived(value); }

		event _IAklanSComEvents_StatusEventHandler _IAklanSComEvents_Event.Status { add => add_Status(value); remove => remove_Status(value); }

		event _IAklanSComEvents_ExtStatusEventHandler _IAklanSComEvents_Event.ExtStatus { add => add_ExtStatus(value); remove => remove_ExtStatus(value); }

		/// <summary>Unadvises all sinks from the server's connection point.</summary>
		private void Finalize()
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					return;
				}
				foreach (_IAklanSComEvents_SinkHelper sink in m_aEventSinkHelpers)
				{
					m_ConnectionPoint.Unadvise(sink.m_dwCookie);
				}
				m_ConnectionPoint = null;
				m_aEventSinkHelpers = null;
			}
		}
	}
}
