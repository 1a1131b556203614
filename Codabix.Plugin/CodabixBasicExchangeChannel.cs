using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Exchange;

namespace Codabix.Plugin
{
    /// <summary>
    /// Represents the base class for the exchange channels (device support managed by the module).
    /// Inherits from CodabixExchangeChannel.
    /// </summary>
    /// <typeparam name="TVariableCollection">Represents the variable collection type of the current module.</typeparam>
    /// <typeparam name="TVariable">Represents the variable type of the current module.</typeparam>
    /// <typeparam name="TConnection">Represents the connection type of the current protocol.</typeparam>
    public abstract partial class CodabixBasicExchangeChannel<TVariableCollection, TVariable, TConnection> : CodabixExchangeChannel, ICodabixEntityNode
        where TVariableCollection : CodabixBasicModuleVariableCollection<TVariable> where TVariable : CodabixBasicModuleVariable<TVariable>
    {
        /// <summary>
        /// Set only while the channel runs: assigned in StartCore and cleared in StopCore.
        /// </summary>
        private CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection>? channelWorker;

        /// <summary>
        /// Gets the variable collection of the exchange channel.
        /// </summary>
        [CodabixEntity]
        public virtual TVariableCollection Variables => GetValue<TVariableCollection>(nameof(Variables), default);
        /// <summary>
        /// Gets the associated worker instance of <see cref="CodabixBasicChannelWorker{TVariableCollection, TVariable, TConnection}"/> class of the module developer of the exchange channel module.
        /// </summary>
        protected CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection> Worker => this.channelWorker;
        protected override bool StartCore()
        {
            // If the base start fails, no status is reported and no worker is created.
            if (!base.StartCore())
            {
                return false;
            }
            // Without a bound service the start reports failure and no worker exists.
            if (Binding.Service == null)
            {
                return false;
            }
            Status.Update(0, "Starting");
            this.channelWorker = CreateChannelWorker();
            // CreateChannelWorker may return null. The start still succeeds, but Worker stays
            // null.
            this.channelWorker?.Start();
            return true;
        }
        protected override void PrepareStopCore()
        {
            // The worker is told to prepare first, before the base class prepares its own stop.
            this.channelWorker?.PrepareStop();
            base.PrepareStopCore();
        }
        protected override bool StopCore()
        {
            this.channelWorker?.Stop();
            // Cleared so that a later start builds a fresh worker.
            this.channelWorker = null;
            Status.Update(100, "Stopped");
            base.StopCore();
            return true;
        }
        string ICodabixEntityNode.Description => base.Description;
        string ICodabixEntityNode.Name => base.Name;
    }
}
