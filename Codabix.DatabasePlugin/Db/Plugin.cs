/*
 * Plugin entry point that loads table synchronizations from its settings and runs them while the
 * plugin is active. StartCore publishes the static Instance, tries to start a file logger, obtains
 * the node service and loads TableSync entries under a write lock, then starts each entry. If
 * startup fails, it logs the message, disposes the logger, clears Instance and rethrows. StopCore
 * stops each sync, drops the list, disposes the logger and clears Instance. Other classes reach
 * the node lock and tracing through Instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Codabix.DatabasePlugin.Db.Settings;
using Codabix.Logging;
using Codabix.Plugin;
using Lorvirix;

namespace Codabix.DatabasePlugin.Db
{
	[CodabixPluginTitle("Codabix Database Plugin")]
	[CodabixPluginDescription("Defines mechanisms to synchronize DB tables with Codabix nodes.")]
	[CodabixPlugin("719ebc33-e3a9-4447-bc8a-098ef6b82609")]
	public class Plugin : CodabixPlugin<DbPluginSettings>
	{
		/// <summary>
		/// default is the enum's zero value, entered as the access level while loading entries.
		/// </summary>
		public const CodabixNodeLockAccessLevel DbPluginAccessLevel = default;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<TableSync> _syncs;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixLogger _logger;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static Plugin _instance;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ICodabixNodeService _nodeService;

		public static readonly string TracePrefix = StringTable.Get(-1632504502);

		public static Plugin Instance => _instance;

		private static void SetInstance(Plugin plugin)
		{
			_instance = plugin;
		}

		internal ICodabixNodeService GetNodeService()
		{
			return _nodeService;
		}

		private void SetNodeService(ICodabixNodeService nodeService)
		{
			_nodeService = nodeService;
		}

		internal ICodabixNodeLock EnterNodeLock(CodabixNodeLockMode mode)
		{
			return GetNodeService().EnterLock(mode);
		}

		internal Task<ICodabixNodeLock> EnterNodeLockAsync(CodabixNodeLockMode mode)
		{
			return GetNodeService().EnterLockAsync(mode);
		}

		internal void WriteTrace(string message, CodabixRuntimeLogCategory category)
		{
			// Messages go to the runtime log with the prefix, and also to the plugin logger when
			// one exists.
			CodabixRuntimeLog.Log(TracePrefix + StringTable.Get(-1632504507) + message, category, null);
			_logger?.Log(category, message, null, null);
		}

		protected override void StartCore()
		{
			base.StartCore(false);
			SetInstance(this);

			// A logger failure does not stop startup. If construction throws, _logger stays null
			// and the null-conditional calls skip it.
			try
			{
				_logger = new CodabixLogger(Path.Combine(Host.DataDirectory, StringTable.Get(-1632504515)), false, true, true, false, true, null);
				_logger.Start();
			}
			catch (Exception ex) when (ex.CanCatch())
			{
			}

			try
			{
				LoadSettings();
				SetNodeService(GetService<ICodabixNodeService>());
				LoadSettings();

				// Entries are loaded inside the write lock and access level, and both are released
				// before any sync starts.
				using (ICodabixNodeLock nodeLock = EnterNodeLock(CodabixNodeLockMode.WriteLock))
				{
					using (nodeLock.EnterAccessLevel(DbPluginAccessLevel))
					{
						_syncs = Settings.LoadEntries(nodeLock);
					}
				}

				WriteTrace($"{StringTable.Get(-1632504541)}{_syncs.Count}{StringTable.Get(-1632504557)}", CodabixRuntimeLogCategory.Information);

				foreach (TableSync sync in _syncs)
					sync.Start();
			}
			catch (Exception ex)
			{
				WriteTrace(ex.Message ?? string.Empty, CodabixRuntimeLogCategory.Error);
				_logger?.Dispose();
				SetInstance(null);
				throw;
			}
		}

		protected override void StopCore()
		{
			// _syncs is null if startup failed before loading, or after an earlier stop.
			if (_syncs != null)
			{
				WriteTrace($"{StringTable.Get(-1632504576)}{_syncs.Count}{StringTable.Get(-1632504557)}", CodabixRuntimeLogCategory.Information);

				foreach (TableSync sync in _syncs)
					sync.Stop();
			}

			_syncs = null;
			_logger?.Dispose();
			base.StopCore();
			SetInstance(null);
		}

		protected override void OnSettingsFileChanged()
		{
			base.OnSettingsFileChanged();
			// A settings change restarts the host instead of reloading in place.
			Host.RequestRestart();
		}
	}
}
