using Beltanix.EntityModel;
using Beltanix.EntityModel.Modules.Device;
using System.ComponentModel;


namespace Beltanix.Plugin
{
    /// <summary>
    /// Provides a common base class for host channels that communicate with field devices or external protocol servers.
    /// </summary>
    /// <remarks>
    /// This class extends <see cref="BeltanixDeviceChannel"/> and manages the lifecycle
    /// of the channel worker that serves the declared variables.
    /// </remarks>
    public abstract partial class BeltanixBasicDeviceChannel<TVariableCollection, TVariable, TConnection> : BeltanixDeviceChannel, IBeltanixEntityNode
        where TVariableCollection : BeltanixBasicModuleVariableCollection<TVariable>
        where TVariable : BeltanixBasicModuleVariable<TVariable>
    {
        private BeltanixBasicChannelWorker<TVariableCollection, TVariable, TConnection> channelWorker;

        /// <summary>
        /// Collection of variables to be monitored and accessed on the device.
        /// </summary>
        /// <remarks>
        /// This collection contains all variable definitions used during acquisition
        /// or interaction with the connected system, such as tags, points, or data items.
        /// </remarks>
        [BeltanixEntity]
        public virtual TVariableCollection Variables => GetValue(name: nameof(Variables), defaultValue: default(TVariableCollection));


        protected BeltanixBasicChannelWorker<TVariableCollection, TVariable, TConnection> Worker => this.channelWorker;


        /// <summary>
        /// Begins channel execution and transitions into a running state.
        /// </summary>
        /// <remarks>
        /// If the channel is not associated with a valid entity service,
        /// the channel does not start.
        /// </remarks>
        /// <returns>
        /// <c>true</c> if the channel starts successfully;
        /// <c>false</c> if the service binding is missing or initialization fails.
        /// </returns>
        protected override bool StartCore()
        {
            // Base start must succeed first; if it fails, nothing here runs and no worker is
            // created.
            if (base.StartCore() == false) return false;

            //// Confirm entity service routing is available
            if (Binding.Service == null) return false;

            // Progress 0 marks the start of initialization; StopCore later reports 100.
            Status.Update(0, "Initializing...");

            // CreateChannelWorker may return null, in which case the channel still reports a
            // successful start and Worker stays null.
            this.channelWorker = CreateChannelWorker();
            if (channelWorker != null) channelWorker.Start();

            return true;
        }

        protected override void PrepareStopCore()
        {
            // The worker is asked to prepare before the base class does. The null check covers a
            // start that returned early or created no worker.
            this.channelWorker?.PrepareStop();

            base.PrepareStopCore();
        }

        /// <summary>
        /// Halts execution and releases any active channel resources.
        /// </summary>
        /// <returns>
        /// <c>true</c> when the channel has been successfully stopped.
        /// </returns>
        protected override bool StopCore()
        {
            if(this.channelWorker != null) this.channelWorker.Stop();

            // Clearing the field makes a repeated stop skip the worker and keeps Worker from
            // exposing a stopped instance.
            this.channelWorker = null;

            Status.Update(100, "Stopped.");

            // Base stop runs only after the worker is released. Its result is ignored, so this
            // method always returns true.
            base.StopCore();

            return true;
        }



        /// <summary>
        /// The base access bypasses any override of Description or Name in subclasses, so the
        /// entity node reports the base class values.
        /// </summary>
        string IBeltanixEntityNode.Description => base.Description;

        string IBeltanixEntityNode.Name => base.Name;

    }
}
