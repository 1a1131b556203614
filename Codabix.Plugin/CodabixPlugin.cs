/*
 * Base class for host plugins that combines a lifecycle state machine, license checks and lazily
 * cached metadata. Start builds a license from the plugin attribute's license code data and
 * computes license state flags. It runs StartCore only when no flag is set, then arms a 10-second
 * timer. The timer callback refreshes the license data and asks the host to restart when the
 * plugin moves between a clean and a flagged license state. Stop detaches the timer under the
 * lock, disposes it after the lock is released, and then runs StopCore. syncLock guards the state,
 * timer and license fields.
 */
using Codabix.LicenseModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using Lorvirix;
using Lorvirix.Reflection;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace Codabix.Plugin
{
   using Environment = System.Environment;

   public abstract partial class CodabixPlugin : ICodabixPlugin
   {
      //
      // Fields
      //
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private readonly object syncLock;

      /// <summary>
      /// Never null: the constructor rejects a null host.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private readonly ICodabixPluginHost host;

      /// <summary>
      /// Created only when a license product option is passed to the constructor; otherwise null,
      /// and GetLicenseVolumeResourceManager falls back to licenseVolumes.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private readonly ProductVolumeResourceManager licenseOptions;

      /// <summary>
      /// Its bundled quantity is overwritten on every GetLicenseVolumeResourceManager call that
      /// returns it.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private readonly InMemoryVolumeResourceManager licenseVolumes;

      /// <summary>
      /// Stays null when GetDescription returns null, so the lookup is repeated on each read.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private string cachedDescription;

      /// <summary>
      /// Snapshot taken in Start; CheckLicenseChange compares a freshly computed state against it.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private CodabixLicenseStates licenseState;

      /// <summary>
      /// Set in Start; null when neither the type nor its assembly carries a
      /// CodabixPluginAttribute.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private CodabixLicense license;

      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private Timer timer;

      /// <summary>
      /// Cleared by DetachTimer under the lock, so timer callbacks that run during or after Stop
      /// return without doing anything.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private bool timerActive;

      /// <summary>
      /// Explicit override of the settings path; while null, reads fall back to SettingsFilePath.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private string cachedSettingsActualFilePath;

      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private string cachedSettingsFilePath;

      /// <summary>
      /// Changed only by the Before/After hooks and by the rollback in TryStartCore and
      /// TryStopCore.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private CodabixPluginState currentState;

      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private string cachedTitle;

      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private Version cachedVersion;

      //
      // Initializing
      //
      protected CodabixPlugin ( ICodabixPluginHost host, string licenseProductOption = null )
      {
         Guard.DenyNull( host, @"host" );

         this.host    = host;
         currentState = CodabixPluginState.Created;
         syncLock     = new Object();

         // Without a product option, licenseOptions stays null.
         if (licenseProductOption != null) {
             licenseOptions = new ProductVolumeResourceManager(host.EngineLicenseProductOptions, licenseProductOption);
         }

         licenseVolumes = new InMemoryVolumeResourceManager();
      }

      public string Description
      {
         // Caches only non-null results.
         get { return cachedDescription ?? ( cachedDescription = GetDescription() ); }
      }

      public ICodabixPluginHost Host
      {
         get { return host; }
      }

      public string SettingsActualFilePath
      {
         // Assigning null makes the next read fall back to SettingsFilePath again.
         get { return cachedSettingsActualFilePath ??= SettingsFilePath; }
         set { this.cachedSettingsActualFilePath = value; }
      }

      public string SettingsFilePath {
          get {
              // Recomputed while the cached value is null or empty.
              if (string.IsNullOrEmpty(cachedSettingsFilePath) && host != null) {
                  cachedSettingsFilePath = GetSettingsFilePath(host.DataDirectory, GetType());
              }
              return cachedSettingsFilePath;
          }
      }

      public virtual bool AllowSettingsBackup {
          get {
              return true;
          }
      }

      public CodabixPluginState State
      {
         get { return currentState; }
      }

      public string Title
      {
         get { return cachedTitle ?? ( cachedTitle = GetTitle() ); }
      }

      public Version Version
      {
         get { return cachedVersion ?? ( cachedVersion = GetVersion() ); }
      }

      private CodabixLicenseStates ReadLicenseState() => GetLicenseState();

      private string ReadLicenseStateText() => GetLicenseStateText();

      protected object SyncRoot
      {
         get { return syncLock; }
      }

      //
      // Public methods
      //
      public static string GetSettingsFilePath ( string dataDirectory, Type type )
      {
          // Example: an assembly named My.Plugin with dataDirectory C:\Data gives
          // C:\Data\My.Plugin.Settings.xml. The extension is appended after Path.Combine.
          var assemblyName = type.Assembly.GetName().Name;
          return Path.Combine( dataDirectory, assemblyName + ".Settings" ) + ".xml";
      }

      public void Start ()
      {
         // The license must be assigned first, because GetLicenseState reads this.license.
         license = GetLicense ();
         licenseState = GetLicenseState ();

         // When any flag is set, the error text is logged and StartCore is skipped, so the state
         // stays Created or Stopped.
         if (licenseState != default(CodabixLicenseStates))
         {
            CodabixRuntimeLog.LogError(ReadLicenseStateText());
         }
         else
         {
            TryStartCore ();
         }

         // The timer is armed even when the core did not start, so a later change to a clean
         // license can trigger a host restart.
         lock ( syncLock )
         {
            StartLicenseTimer ();
         }
      }

      public void Stop ()
      {
         Action triggerCall;

         lock ( syncLock )
         {
            // Clearing timerActive under the lock makes any pending CheckLicenseChange a no-op.
            // The timer itself is disposed only after the lock is released.
            DetachTimer ( out triggerCall );
         }

         if ( triggerCall != null )
         {
            triggerCall ();
         }

         // Does nothing unless the state is Started, which includes the case where Start skipped
         // the core.
         TryStopCore ();
      }

      public ICodabixPluginLicenseVolumeResourceManager GetLicenseVolumeResourceManager()
      {
          lock (syncLock)
          {
              long? limit = null;

              // Example: option value "50" gives limit 50. A present option with a null value
              // gives -1. A missing option or missing license leaves limit empty.
              if (license != null && license.License.Options.TryGetValue(Codabix.DisplayLimit.LicenseOption, out var optionValue))
              {
                  if (optionValue == null)
                  {
                      limit = -1;
                  }
                  else
                  {
                      limit = Convert.ToInt64(optionValue);
                  }
              }

              // Without a display limit option, the product option manager wins when one exists.
              if (!limit.HasValue && licenseOptions != null)
              {
                  return licenseOptions;
              }

              // When limit is empty and no product manager exists, the quantity is 0.
              licenseVolumes.BundledLicenseVolumeQuantity = limit.GetValueOrDefault();
              return licenseVolumes;
          }
      }

      //
      // Protected overridable methods
      //
      protected virtual void AfterStart ()
      {
         // Called under syncLock by TryStartCore. Overrides must call the base method, or the
         // state does not advance.
         currentState = CodabixPluginState.Started;
      }

      protected virtual void AfterStop ()
      {
         currentState = CodabixPluginState.Stopped;
      }

      protected virtual void BeforeStart ()
      {
         currentState = CodabixPluginState.Starting;
      }

      protected virtual void BeforeStop ()
      {
         currentState = CodabixPluginState.Stopping;
      }

      protected virtual string GetDescription()
      {
         Assembly assembly = GetType().Assembly;

         // Lookup order: attribute on the type, then on its assembly, then
         // AssemblyDescriptionAttribute. The result is null when none is present.
         string result = GetType().GetAttribute<CodabixPluginDescriptionAttribute>()?.Description;
         if ( result == null )
         {
            result = assembly.GetAttribute<CodabixPluginDescriptionAttribute>()?.Description;

            if ( result == null )
            {
               AssemblyDescriptionAttribute attr = assembly.GetAttribute<AssemblyDescriptionAttribute>();

               if ( attr == null )
               {
                  return null;
               }

               result = attr.Description;
            }
         }

         return result;
      }

      protected CodabixLicense GetLicense() {

          Assembly licenseAssembly = null;

          var licenseSources = new List<CodabixLicenseDataSource>();

          CodabixLicense license = null;

          var (executingAssembly, executingAssemblyPluginAttribute, licenseData) = this.ResolveLicenseAttributes();

          licenseAssembly = executingAssembly;

          // Without a plugin attribute no source is added and null is returned, which
          // GetLicenseState reports as Missing outside the grace period.
          if (executingAssemblyPluginAttribute != null)
          {
              var codabixPluginLicenseCode = new Lorvirix.Licensing.LicenseCode(Guid.Empty, null, null, null, null, null, false);

              if (licenseData != null)
              {
                  // Fills the empty license code with the data resolved for the attribute's
                  // identifier.
                  codabixPluginLicenseCode.Change(licenseData.Value);
              }

              licenseSources.Add(new Codabix.LicenseModel.CodabixLicenseCode(codabixPluginLicenseCode));
          }

          if (licenseSources.Count > 0)
          {
              license = new CodabixLicense(licenseAssembly, licenseSources.ToArray());
          }

          return license;
      }

      protected virtual Lorvirix.Licensing.LicenseCodeParameters GetFallbackLicenseParameters(bool canUseEvaluationParameters)
      {
          // Evaluation parameters are offered only when the caller allows them. This method is
          // passed as the fallback delegate in ResolveLicenseAttributes.
          if(!canUseEvaluationParameters) { 
              return null;
          }
                    
          var result = new Lorvirix.Licensing.LicenseCodeParameters()
          {
              IsEvaluation = true,
          };

          return result;
      }

      protected virtual CodabixLicenseStates GetLicenseState() {

          var result = default(CodabixLicenseStates);

          // While the engine license is in its grace period, no flags are set and the plugin
          // starts regardless of its own license.
          if (Host.EngineLicenseIsInGracePeriod == false) {

              var license = this.license;

              if (license == null) {

                  result |= CodabixLicenseStates.Missing;
              }
              else {

                  if (license.IsExpired) {

                      result |= CodabixLicenseStates.Expired;
                  }

                  if (license.IsSupportExpired) {

                      result |= CodabixLicenseStates.SupportExpired;
                  }

                  // Missing is added only when neither expiry flag applies. Example: an
                  // unverified, expired license yields Expired alone.
                  if (license.License.Status != Lorvirix.Licensing.LicenseStatus.Verified
                      && !license.IsExpired
                      && !license.IsSupportExpired) {

                      result |= CodabixLicenseStates.Missing;
                  }
              }
          }

          return result;
      }

      protected virtual string GetLicenseStateText () {

          string pluginName = this.Title;

          // Recomputes the state instead of reading the field cached by Start.
          var licenseState = this.ReadLicenseState();

          // Uses exact equality, so a combined value such as Expired plus SupportExpired matches
          // no branch and yields null.
          if(licenseState == CodabixLicenseStates.Missing) {

              return $"{pluginName}-Lizenz fehlt.{Environment.NewLine}Die Funktionalität ist eingeschränkt.";
          }
          if (licenseState == CodabixLicenseStates.Expired) {

              return $"{pluginName}-Lizenz ist abgelaufen.{Environment.NewLine}Die Funktionalität ist eingeschränkt.";
          }
          if (licenseState == CodabixLicenseStates.SupportExpired) {

              return $"Wartung und Support für {pluginName} sind abgelaufen.{Environment.NewLine}Um {pluginName} weiter betreiben zu können, benötigen Sie einen aktualisierten Lizenzschlüssel.";
          }

          return null;
      }

      [return: MaybeNull]
      protected T GetService<T> () where T : ICodabixService
      {
         // A null service provider yields default(T) instead of a query.
         if ( this.host == null || this.host.ServiceProvider == null )
         {
            return default( T );
         }

         // When several services of type T are registered, the first one is returned.
         return this.host.ServiceProvider
            .GetServices<T> ()
            .FirstOrDefault ();
      }

      protected virtual String GetTitle()
      {
         Assembly assembly = GetType().Assembly;

         string result = GetType().GetAttribute<CodabixPluginTitleAttribute>()?.Title;
         if ( result == null )
         {
            result = assembly.GetAttribute<CodabixPluginTitleAttribute>()?.Title;

            if ( result == null )
            {
               AssemblyTitleAttribute attr = assembly.GetAttribute<AssemblyTitleAttribute>();

               if ( attr == null )
               {
                  return null;
               }

               result = attr.Title;
            }
         }

         return result;
      }

      protected virtual Version GetVersion()
      {
         Assembly assembly = GetType().Assembly;

         // Fallback chain: plugin version attribute on the type, then on the assembly, then the
         // file version, then the assembly version.
         string version = GetType().GetAttribute<CodabixPluginVersionAttribute>()?.Version
                          ?? assembly.GetAttribute<CodabixPluginVersionAttribute>()?.Version
                          ?? assembly.GetAttribute<AssemblyFileVersionAttribute>()?.Version
                          ?? assembly.GetAttribute<AssemblyVersionAttribute>()?.Version;
         // Example: "2.3.1" parses to 2.3.1. A null or unparsable string gives 1.0.
         if ( Version.TryParse ( version, out Version result ) )
         {
            return result;
         }
         else
         {
            return new Version ( 1, 0 );
         }
      }

      protected virtual void StartCore ()
      {
      }

      protected virtual void StopCore ()
      {
      }
      (Assembly ExecutingAssembly, CodabixPluginAttribute ExecutingAssemblyPluginAttribute, Lorvirix.Licensing.LicenseCodeData? LicenseData) ResolveLicenseAttributes () {

            // The type-level plugin attribute takes precedence over the assembly one. License data
            // is requested only when an attribute exists, keyed by its Identifier.
            Assembly executingAssembly = this.GetType().Assembly;

            CodabixPluginAttribute executingAssemblyPluginAttribute
                = this.GetType().GetAttribute<CodabixPluginAttribute>()
                    ?? executingAssembly.GetAttribute<CodabixPluginAttribute>();

            Lorvirix.Licensing.LicenseCodeData? licenseData = executingAssemblyPluginAttribute == null ? null
                : CodabixPluginManager.GetLicenseCodeData(executingAssemblyPluginAttribute.Identifier, this.GetFallbackLicenseParameters);

            return (executingAssembly, executingAssemblyPluginAttribute, licenseData);
        }

        void OnLicenseTimer ( object state )
      {
         // Runs on a thread-pool thread every timer period.
         CheckLicenseChange ();
      }

      void TryStartCore ()
      {
         CodabixPluginState oldState = CodabixPluginState.Created;

         lock ( syncLock )
         {
            // Starting is allowed only from Created or Stopped; any other state makes the call a
            // silent no-op.
            if ( currentState != CodabixPluginState.Created &&
                 currentState != CodabixPluginState.Stopped )
            {
               return;
            }


            // Remembered so a failing StartCore can roll the state back.
            oldState = currentState;

            BeforeStart ();
         }

         try
         {
            // Runs outside the lock, so timer callbacks and GetLicenseVolumeResourceManager are
            // not blocked while it works.
            StartCore ();

            lock ( syncLock )
            {
               AfterStart ();
            }
         }
         catch
         {
            lock ( syncLock )
            {
               // Restores the pre-start state, so a later Start can retry, and rethrows the
               // original exception.
               currentState = oldState;
            }

            throw;
         }
      }

      void StartLicenseTimer ()
      {
         TimeSpan checkSpan = TimeSpan.FromSeconds(10);

         // The first callback fires 10 seconds after creation, then every 10 seconds.
         timer = new Timer( OnLicenseTimer, null, checkSpan, checkSpan );

         timerActive = true;
      }

      void TryStopCore ()
      {
         CodabixPluginState oldState = CodabixPluginState.Created;

         lock ( syncLock )
         {
            // Only a started plugin is stopped; the state is restored if StopCore throws.
            if ( currentState != CodabixPluginState.Started )
            {
               return;
            }


            oldState = currentState;

            BeforeStop ();
         }

         try
         {
            StopCore ();

            lock ( syncLock )
            {
               AfterStop ();
            }
         }
         catch
         {
            lock ( syncLock )
            {
               currentState = oldState;
            }

            throw;
         }
      }

      void DetachTimer ( out Action triggerCall )
      {
         Timer timer = this.timer;
         this.timer = null;
         timerActive = false;

         // The delegate captures the detached timer, so the caller disposes it after leaving the
         // lock.
         triggerCall = delegate ()
         {
            timer.Dispose ();
         };
      }

      void CheckLicenseChange ()
      {
         lock ( syncLock )
         {
            if ( timerActive == false )
            {
               return;
            }

            {
                var license = this.license;
                if (license != null) {

                    // Refreshes the first LicenseCode data source in place with freshly resolved
                    // data, or clears it when no data is found.
                    var licenseFileCode = license.License.DataSources.OfType<Lorvirix.Licensing.LicenseCode>().FirstOrDefault();
                    if (licenseFileCode != null) {

                        var (_, _, licenseData) = this.ResolveLicenseAttributes();
                        if (licenseData != null) {
                            licenseFileCode.Change(licenseData.Value);
                        }
                        else {
                            licenseFileCode.Change(null, false, false);
                        }
                    }
                }
            }

            // Each flag is true when its license state has no flags set.
            bool oldExpired = licenseState == default(CodabixLicenseStates);
            bool newExpired = this.GetLicenseState() == default(CodabixLicenseStates);

            // A restart is requested when the plugin moves between clean and flagged. Example: a
            // license that expires while running, or a valid license appearing after Start skipped
            // the core. Neither this.license nor licenseState is reassigned here.
            if ( oldExpired != newExpired ) {

                host.RequestRestart();
            }
         }
      }
   }
}
