namespace Codabix.Plugin
{
    public abstract partial class CodabixBasicDeviceChannel<TVariableCollection, TVariable, TConnection> : ICodabixBasicChannel<TVariableCollection, TVariable>
    {
        /// <summary>
        /// Creates the worker that serves the variables of the channel while it runs (null: the channel runs without a worker).
        /// </summary>
        protected abstract CodabixBasicChannelWorker<TVariableCollection, TVariable, TConnection> CreateChannelWorker();
    }
}
