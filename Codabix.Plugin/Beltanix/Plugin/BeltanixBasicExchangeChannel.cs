using Beltanix.EntityModel;
using Beltanix.EntityModel.Modules.Exchange;

namespace Beltanix.Plugin
{
    /// <summary>
    /// Provides a common base class for host channels that interact with external sources through data exchange operations.
    /// </summary>
    /// <remarks>
    /// This class extends <see cref="BeltanixExchangeChannel"/> and manages the lifecycle
    /// of the channel worker that serves the declared variables.
    /// </remarks>
    public abstract partial class BeltanixBasicExchangeChannel<TVariableCollection, TVariable, TConnection> : BeltanixExchangeChannel, IBeltanixEntityNode
        where TVariableCollection : BeltanixBasicModuleVariableCollection<TVariable>
        where TVariable : BeltanixBasicModuleVariable<TVariable>
    {
        private BeltanixBasicChannelWorker<TVariableCollection, TVariable, TConnection> channelWorker;

        /// <summary>
        /// Collection of variables defined through its assigned exchange configuration.
        /// </summary>
        /// <remarks>
        /// This collection reflects the data expected from external sources and drives the
        /// operational behavior of the exchange channel.
        /// </remarks>
        [BeltanixEntity]
        public virtual TVariableCollection Variables
             => GetValue(name: nameof(Variables), defaultValue: default(TVariableCollection));

        protected BeltanixBasicChannelWorker<TVariableCollection, TVariable, TConnection> Worker => this.channelWorker;


        /// <summary>
        /// Begins execution of the exchange logic by transitioning the channel into an active state.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the channel starts successfully;
        /// <c>false</c> if the host service is missing or the channel fails to initialize.
        /// </returns>
        protected override bool StartCore()
        {
            // If the base start fails, return at once, before any status update or worker
            // creation.
            if (base.StartCore() == false) return false;

            //// Confirm entity service routing is available
            if (Binding.Service == null) return false;

            // Progress 0 marks the beginning; StopCore closes with 100.
            Status.Update(0, "Initializing...");

            // A null worker still counts as a successful start; Worker then returns null until the
            // next start.
            this.channelWorker = CreateChannelWorker();
            if (channelWorker != null) channelWorker.Start();

            return true;
        }

        protected override void PrepareStopCore()
        {
            // The worker prepares to stop before the base class does. Null is tolerated when start
            // exited early or no worker was created.
            this.channelWorker?.PrepareStop();

            base.PrepareStopCore();
        }

        /// <summary>
        /// Stops the exchange logic and releases the channel worker.
        /// </summary>
        /// <returns>
        /// <c>true</c> when the channel has been successfully stopped.
        /// </returns>
        protected override bool StopCore()
        {
            if (this.channelWorker != null) this.channelWorker.Stop();

            // Dropping the reference lets a second stop pass without touching the old worker.
            this.channelWorker = null;

            Status.Update(100, "Stopped.");

            // The base stop result is discarded, so this method always returns true.
            base.StopCore();

            return true;
        }


        /// <summary>
        /// The base access skips any subclass override, so the entity node always reports the base
        /// class Name and Description.
        /// </summary>
        string IBeltanixEntityNode.Description => base.Description;

        string IBeltanixEntityNode.Name => base.Name;
    }
}
