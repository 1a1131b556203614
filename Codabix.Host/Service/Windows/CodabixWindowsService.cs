/*
 * Runs a CodabixHost as a Windows service, doing host startup and shutdown on a CodabixHostRunner
 * thread instead of the service-control thread. OnStart schedules StartupAction, which loads
 * project settings, starts the web server with the default and configured HTTP bindings, then
 * starts the engine. OnStop and OnShutdown schedule ShutdownAction as the runner's final entry and
 * join its thread. The running flag pairs StartCore with StopCore. If shutdown times out, StopCore
 * stores an abandon delegate that RunService invokes after ServiceBase.Run returns.
 */
#nullable disable
namespace Codabix.Host.Service.Windows;

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Codabix.Configuration;
using Codabix.NamedInstance;
using Codabix.Host.Configuration;
using Codabix.Host.Host;
using System.Runtime.Versioning;

[SupportedOSPlatform("windows")]
public sealed partial class CodabixWindowsService: ServiceBase
  {
    public static readonly string CodabixServiceName;
    public static readonly string CodabixServiceDisplayName;
    internal static readonly string ServiceDescription;

    /// <summary>
    /// Set and cleared only inside StartupAction and ShutdownAction, which run on the runner
    /// thread.
    /// </summary>
    private CodabixHost host;
    private bool running;
    private Action abandonAction;

    private readonly object eventLogLock = new();
    private readonly CodabixHostRunner runner = new();

    static CodabixWindowsService()
    {
      // With no named instance, all three strings are only the base text. Otherwise the instance
      // name is inserted with extra text, so each instance gets its own service name, display name
      // and description.
      CodabixServiceName = StringLookup.gm(1584817237) + (CodabixNamedInstance.InstanceName == null ? string.Empty : StringLookup.gm(1584817223) + CodabixNamedInstance.InstanceName);
      CodabixServiceDisplayName = StringLookup.gm(1584817237) + (CodabixNamedInstance.InstanceName == null ? string.Empty : StringLookup.gm(1584816701) + CodabixNamedInstance.InstanceName + StringLookup.gm(1584816692));

      ServiceDescription = StringLookup.gm(1584816684) + (CodabixNamedInstance.InstanceName == null ? string.Empty : StringLookup.gm(1584816701) + CodabixNamedInstance.InstanceName + StringLookup.gm(1584816692)) + StringLookup.gm(1584816849);
    }

    internal CodabixWindowsService()
    {
      ServiceName = CodabixServiceName;
      // CanShutdown makes the service controller call OnShutdown when the system shuts down.
      CanShutdown = true;
      var eventLogSource = EventLog.Source;

      // ServiceBase uses ServiceName as its EventLog source, so ServiceName must be assigned
      // first. An empty log name registers the source in the Application log.
      if (!System.Diagnostics.EventLog.SourceExists(eventLogSource))
        System.Diagnostics.EventLog.CreateEventSource(eventLogSource, string.Empty);
    }

    public static void RunService()
    {
      var service = new CodabixWindowsService();
      ServiceBase.Run(service);
      // Pairs with the barrier in StopCore so that an abandonAction written during OnStop is seen
      // here once Run returns.
      System.Threading.Thread.MemoryBarrier();
      var abandonAction = service.abandonAction;
      if(abandonAction != null)
        abandonAction();
    }

    private static Action<string, CodabixRuntimeLogCategory> CreateEventLogAction(System.Diagnostics.EventLog eventLog, object eventLogLock)
    {
      var target = new LogTarget();
      target.Owner = eventLogLock;
      target.Log = eventLog;
      return new Action<string, CodabixRuntimeLogCategory>(target.WriteLog);
    }

    protected override void OnStart(string[] args)
    {
      base.OnStart(args);
      StartCore();
    }
    protected override void OnShutdown()
    {
      StopCore(false);
      base.OnShutdown();
    }
    protected override void OnStop()
    {
      StopCore(true);
      base.OnStop();
    }

            
    private void StartCore()
    {
      if (running)
        return;

      // The exit code stays 1 unless startup succeeds and a later stop resets it to 0.
      ExitCode = 1;
      runner.Start();
      var task = runner.ScheduleAction(
        StartupAction,
        false,
        false);
      // Every wait lasts at most 10 seconds and is preceded by a request for 120 seconds more, so
      // a slow startup does not hit the service-control timeout. A faulted task throws
      // AggregateException, which also ends the loop.
      while(true)
      {
        RequestAdditionalTime(120000);
        try
        {
          if(task.Wait(10000))
            break;
        } catch(AggregateException) {
          break;
        }
      }
      try
      {
        // GetResult rethrows the original exception instead of an AggregateException.
        task.GetAwaiter().GetResult();
      } catch(Exception e) when (Lorvirix.ExceptionExtensions.CanCatch(e)) {
        // On failure, a null exit entry is queued so the runner can be joined. The error is then
        // logged and rethrown, so running stays false and the service fails to start.
        runner.ScheduleAction(
          null,
          true,
          false);
        runner.Join();
        try
        {
          EventLog.WriteEntry(StringLookup.gm(1584816836) + e.Message,
            System.Diagnostics.EventLogEntryType.Error);
        }
        catch(Exception logException) when (Lorvirix.ExceptionExtensions.CanCatch(logException)) {}
        throw;
      }
      this.running = true;
    }

    private void StopCore(bool requestAdditionalTime)
      {
        if (!this.running)
          return;

        ExitCode = 0;

        // Only OnStop asks for extra time; OnShutdown passes false.
        if (requestAdditionalTime)
          RequestAdditionalTime(120000);
        var task = runner.ScheduleAction(
          ShutdownAction,
          true,
          false);
        bool success;
        try
        {
          // Waits up to 60 seconds. A faulted task counts as finished, so the thread is still
          // joined and the error is logged below.
          success = task.Wait(60000);
        } catch(AggregateException) {
          success = true;
        }
        if (success)
        {
          runner.Join();

          try
          {
            task.GetAwaiter().GetResult();
          } catch(Exception e) when (Lorvirix.ExceptionExtensions.CanCatch(e)) {
            try
            {
              EventLog.WriteEntry(StringLookup.gm(1584816793) + e.Message,
                System.Diagnostics.EventLogEntryType.Error);
            }
            catch(Exception logException) when (Lorvirix.ExceptionExtensions.CanCatch(logException)) {}
          }
        } else {
          // On timeout the runner is not joined. Instead the abandon delegate is stored for
          // RunService, and the barrier publishes it.
          EventLog.WriteEntry(StringLookup.gm(1584816810),
            System.Diagnostics.EventLogEntryType.Error);
          abandonAction = DelegateCache.cachedAbandonAction ??
            (DelegateCache.cachedAbandonAction = new Action(DelegateCache.Instance.Abandon));
          System.Threading.Thread.MemoryBarrier();
        }
        // Cleared on both paths, so a repeated stop request returns early.
        this.running = false;
      }

    private void StartupAction()
    {
      Codabix.Engine.CodabixEngine.InitializeLicense();

      // An override directory wins; otherwise the application settings are created and loaded to
      // get the project directory.
      var projectDirectory = CodabixApplicationSettings.OverrideProjectDirectory ??
                                  CodabixApplicationSettings.CreateAndLoadInstance().EffectiveProjectDirectory;
      CodabixProjectSettings.InitializeSingletonProjectSettings(projectDirectory);
      var projectSettings = CodabixProjectSettings.Instance;
      // Default bindings come first, followed by the configured bindings mapped through the cached
      // selector into (binding, Required) pairs.
      List<(CodabixHttpBinding Binding, bool Required)> bindings = new();
      bindings.AddRange(
        CodabixHost.GetDefaultHttpServerBindings(
          projectSettings.HttpPort,
          projectSettings.HttpBindingSettings.UseLocalPort));
      var selector = DelegateCache.cachedSelector ??
        (DelegateCache.cachedSelector = new Func<CodabixHttpBinding, (CodabixHttpBinding, bool)>(DelegateCache.Instance.SelectBinding));
      bindings.AddRange(
        projectSettings.HttpBindingSettings.HttpBindings
          .Select(selector));
      host = new();
      var startResult = host.StartWebServer(bindings);

      try
      {
        // RunAsync lets the engine queue work on the runner thread with doNotCatchException set;
        // the returned task is discarded. If the engine fails to start, the web server is stopped
        // and the exception reaches StartCore through the scheduled task.
        host.StartEngine(false, false, startResult, RunAsync, CreateEventLogAction(EventLog, eventLogLock), null);
      }
      catch
      {
        host.StopWebServer();
        throw;
      }
    }
    private void ShutdownAction()
    {
      // Teardown runs in the reverse of startup order: engine first, then web server.
      host.StopEngine(CreateEventLogAction(EventLog, eventLogLock), null);
      host.StopWebServer();
      host = null;
    }

    private void RunAsync(Action action)
    {
      runner.ScheduleAction(
        action,
        false,
        true);
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
      /// <summary>
      /// Delegates are created on first use and then reused; Instance is their shared target.
      /// </summary>
      public static Action cachedAbandonAction;
      public static Func<CodabixHttpBinding, (CodabixHttpBinding, bool)> cachedSelector;
      public static readonly DelegateCache Instance = new DelegateCache();
    }

    private sealed partial class LogTarget
    {
      public object Owner;
      public System.Diagnostics.EventLog Log;
    }
  }
