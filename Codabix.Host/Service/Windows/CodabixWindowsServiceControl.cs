/*
 * Installs, reinstalls, uninstalls, starts, stops and restarts the Windows service named by
 * CodabixWindowsService, driven by one command string. Execute compares the command with looked-up
 * strings. Four are prefixes whose value is a project directory for InstallService, and the rest
 * are exact matches. Those branches combine InstallService, UninstallService and the polling
 * helpers StartServiceAndWait and StopServiceAndWait. The helpers poll Status, which maps
 * ServiceControllerStatus onto CodabixServiceStatus through one cached ServiceController.
 * GetServiceProjectDirectory reads the directory back out of the image path that FormatImagePath
 * builds.
 */
#nullable disable
namespace Codabix.Host.Service.Windows;

using System;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Threading;
using Codabix.Environment;

[SupportedOSPlatform("windows")]
public static class CodabixWindowsServiceControl
  {
    public const string InstallServiceNoWaitCommandPrefix = "InstallServiceNoWait";
    public const string ReinstallServiceNoWaitCommandPrefix = "ReinstallServiceNoWait";
    public const string StartServiceNoWaitCommand = "StartServiceNoWait";
    public const string StopServiceNoWaitCommand = "StopServiceNoWait";
    public const string RestartServiceNoWaitCommand = "RestartServiceNoWait";

    /// <summary>
    /// Shared cache for every method here. GetServiceController refreshes it while the service is
    /// installed and disposes it once the service is gone.
    /// </summary>
    private static ServiceController serviceControllerField;
    public static CodabixServiceStatus? Status
      {
        get
          {
            // Pause states are folded in: ContinuePending maps to Starting, PausePending to
            // Stopping, and Paused to Stopped. Null means the service is not installed or its
            // status could not be read.
            switch(tryGetStatus())
            {
            case ServiceControllerStatus.StartPending:
              return CodabixServiceStatus.Starting;
            case ServiceControllerStatus.Running:
              return CodabixServiceStatus.Started;
            case ServiceControllerStatus.StopPending:
              return CodabixServiceStatus.Stopping;
            case ServiceControllerStatus.Stopped:
              return CodabixServiceStatus.Stopped;
              case ServiceControllerStatus.ContinuePending:
              return CodabixServiceStatus.Starting;
              case ServiceControllerStatus.PausePending:
              return CodabixServiceStatus.Stopping;
              case ServiceControllerStatus.Paused:
              return CodabixServiceStatus.Stopped;
            case null:
              return null;
            default:
              return null;
            }
          }
      }

    public static void Execute(string command)
    {
      string parameter;
      
      var installCommand = CodabixEnvironment.GetPrefixedCommandLineArgumentValue(
        command,
        StringLookup.gm(1584816996));
      // First prefix: create the service, then start it and poll until it reports Started.
      if(installCommand != null)
      {
        InstallService(installCommand, false);
        StartServiceAndWait();
      } else {
      // Second prefix: create the service and start it without waiting. The service was just
      // created, so no null check is made.
      if((parameter=
        CodabixEnvironment.GetPrefixedCommandLineArgumentValue(
          command,
          StringLookup.gm(1584816911)))!=null)
        {
          InstallService(parameter,
            false);
          GetServiceController().Start();
        }
      else {
      // Third prefix: stop and wait, rewrite the existing service's configuration with the new
      // directory, then start and wait.
      if((parameter=
        CodabixEnvironment.GetPrefixedCommandLineArgumentValue(
        command,
          StringLookup.gm(1584816948)))!=null)
        {
          StopServiceAndWait();
          InstallService(parameter,
            true);
          StartServiceAndWait();
        }
      else {
      // Fourth prefix: the same reinstall as the third, but the start does not wait.
      if((parameter=
          CodabixEnvironment.GetPrefixedCommandLineArgumentValue(
          command,
          StringLookup.gm(1584817117)))!=null)
        {
          StopServiceAndWait();
          InstallService(parameter,
            true);
          GetServiceController().Start();
        }
      else {
      // The service is stopped before it is deleted. A command matching none of these strings does
      // nothing.
      if(command == StringLookup.gm(1584817144))
        {
          StopServiceAndWait();
          UninstallService();
        }
      else {
      if(command == StringLookup.gm(1584817121))
        {
          StartServiceAndWait();
        }
      else {
      if(command == StringLookup.gm(1584817046))
        {
          // The null-conditional makes this a no-op when the service is not installed.
          GetServiceController()?.Start();
        }
      else {
      if(command == StringLookup.gm(1584817085))
        {
          StopServiceAndWait();
        }
      else {
      if(command == StringLookup.gm(1584817059))
        {
          GetServiceController()?.Stop();
        }
      else {
      if(command == StringLookup.gm(1584819275))
        {
          StopServiceAndWait();
          StartServiceAndWait();
        }
      else {
      // Stops and waits, then starts without waiting for the service to come up.
      if(command == StringLookup.gm(1584819326))
        {
          StopServiceAndWait();
          GetServiceController()?.Start();
        }
      }}}}}}}}}}
    }

    public static string GetServiceProjectDirectory()
    {
      string imagePath;
      using (var serviceRegistry = ServiceControlManager.OpenService(CodabixWindowsService.CodabixServiceName, true))
        imagePath = serviceRegistry.QueryConfiguration().GetBinaryPath();
      // The search text is the delimiter that FormatImagePath puts around the executable path,
      // followed by the directory argument with an empty value. The directory runs from the end of
      // that text up to the next delimiter.
      var parameter = StringLookup.gm(1584819227)+CodabixEnvironment.FormatPrefixedCommandLineArgument(StringLookup.gm(1584817251), string.Empty);
      var startIndex = imagePath.IndexOf(parameter, StringComparison.Ordinal);
      // Throws ArgumentException if the argument or its closing delimiter is missing from the
      // image path.
      if(startIndex < 0)
        throw new ArgumentException();
      var endIndex = imagePath.IndexOf(StringLookup.gm(1584819227), startIndex+parameter.Length, StringComparison.Ordinal);
      if(endIndex < 0)
        throw new ArgumentException();
      var result = imagePath.Substring(startIndex+parameter.Length, endIndex-(startIndex+parameter.Length));
      var doubleParameterEscapeChars = 0;
      // Counts the trailing backslashes and removes half of them, using integer division. For
      // example, four trailing backslashes leave two, and three leave two.
      for(; doubleParameterEscapeChars<result.Length&&result[result.Length-1-doubleParameterEscapeChars]=='\\'; doubleParameterEscapeChars++);
      if(doubleParameterEscapeChars>0)
        result = result.Substring(0, result.Length-doubleParameterEscapeChars/2);
      return result;
    }

    private static void InstallService(string directory, bool reinstall)
    {
      // Registers the currently running executable as the service binary.
      var assemblyLocation = System.Environment.ProcessPath;
      var configuration = new ServiceControlManager.ServiceConfiguration();
      configuration.SetDisplayName(CodabixWindowsService.CodabixServiceDisplayName);
      configuration.SetBinaryPath(FormatImagePath(assemblyLocation, directory));
      // A reinstall opens the existing service and replaces its configuration; otherwise a new
      // service is created with it.
      using(var service = reinstall
        ? ServiceControlManager.OpenService(CodabixWindowsService.CodabixServiceName, false)
        : ServiceControlManager.CreateService(CodabixWindowsService.CodabixServiceName, configuration))
      {
        if(reinstall)
          service.ChangeConfiguration(configuration);
        try
        {
          service.SetDescription(CodabixWindowsService.ServiceDescription);
          service.SetRestartOnFailure(5000);
          service.SetFailureActionsOnNonCrashFailures(true);
          service.SetDelayedAutoStart(true);
        }
        catch(Exception e) when (Lorvirix.ExceptionExtensions.CanCatch(e))
        {
          // If a fresh install fails partway, the new service is deleted before the error is
          // rethrown; errors from that delete are ignored. A reinstall keeps the service.
          if(!reinstall)
          {
            try
            {
              service.Delete();
            } catch(Exception deleteException) when (Lorvirix.ExceptionExtensions.CanCatch(deleteException)) {}
          }
          throw;
        }
        if(!reinstall)
        {
          try
          {
            // The source name matches ServiceName, which is the source the service's constructor
            // checks. Failures here do not fail the install.
            var eventLogSource = CodabixWindowsService.CodabixServiceName;
            if(!System.Diagnostics.EventLog.SourceExists(eventLogSource))
              System.Diagnostics.EventLog.CreateEventSource(eventLogSource, string.Empty);
          }
          catch(Exception e) when (Lorvirix.ExceptionExtensions.CanCatch(e)) {}
        }
      }
    }

    private static void UninstallService()
    {
      // Errors from deleting the service propagate; only errors from removing the event source are
      // ignored.
      using(var service = ServiceControlManager.OpenService(CodabixWindowsService.CodabixServiceName, false))
        service.Delete();
      try
      {
        var eventLogSource = CodabixWindowsService.CodabixServiceName;
        if(System.Diagnostics.EventLog.SourceExists(eventLogSource))
          System.Diagnostics.EventLog.DeleteEventSource(eventLogSource);
      } catch(Exception e) when (Lorvirix.ExceptionExtensions.CanCatch(e)) {}
    }
    private static void StartServiceAndWait()
    {
      // Polls every 100 ms. While Stopped it calls Start, repeating the call on each pass until
      // the state changes. A Stopping service is waited out and then started. A null status
      // returns immediately.
      while(true)
      {
        switch(Status)
        {
        case CodabixServiceStatus.Starting:
          break;
        case CodabixServiceStatus.Started:
          return;
        case CodabixServiceStatus.Stopping:
          break;
        case CodabixServiceStatus.Stopped:
          var serviceController = GetServiceController();
          if(serviceController==null)
            break;
          serviceController.Start();
          break;
        default:
          return;
        }
        Thread.Sleep(100);
      }
    }
    private static void StopServiceAndWait()
    {
      // Started triggers Stop, and Starting or Stopping keeps polling. Stopped or a null status
      // sleeps 500 ms and then returns.
      while(true)
      {
        switch(Status)
        {
        case CodabixServiceStatus.Starting:
          break;
        case CodabixServiceStatus.Started:
          var serviceController = GetServiceController();
          if(serviceController==null)
            break;
          serviceController.Stop();
          break;
        case CodabixServiceStatus.Stopping:
          break;
        default:
          Thread.Sleep(500);
          return;
        }
        Thread.Sleep(100);
      }
    }

    private static ServiceController GetServiceController()
    {
      // Refresh is needed because ServiceController caches Status; without it the polling loops
      // would keep seeing a stale state.
      if(ServiceQuery.IsInstalled(CodabixWindowsService.CodabixServiceName))
      {
        if(serviceControllerField==null)
          serviceControllerField = new ServiceController(CodabixWindowsService.CodabixServiceName);
        else
          serviceControllerField.Refresh();
      } else {
      if(serviceControllerField!=null)
        serviceControllerField.Dispose();
      serviceControllerField = null;
      }
      return serviceControllerField;
    }
    /// <summary>
    /// InvalidOperationException and Win32Exception from the status query become null, the same
    /// result as a service that is not installed.
    /// </summary>
    private static System.ServiceProcess.ServiceControllerStatus? tryGetStatus()
    {
      try
      {
        return GetServiceController()?.Status;
      }
      catch(System.InvalidOperationException) {
        return null;
      }
      catch(System.ComponentModel.Win32Exception) {
        return null;
      }
    }

    private static string FormatImagePath(string assemblyLocation, string directory)
    {
      // The path is wrapped in the delimiter unless it is empty or already starts with a double
      // quote. The directory is appended after separator text only when it is non-null.
      if(assemblyLocation.Length > 0 && assemblyLocation[0]!='"')
        assemblyLocation = StringLookup.gm(1584819227)+assemblyLocation+StringLookup.gm(1584819227);
      if(directory!=null)
        assemblyLocation = assemblyLocation+StringLookup.gm(1584817312)+directory;
      return assemblyLocation;
    }
  }
