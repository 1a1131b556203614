using Codabix.EntityModel;
using Codabix.EntityModel.Modules;

namespace Codabix.Plugin
{
    /// <summary>
    /// The channel a <see cref="CodabixBasicChannelWorker{TVariableCollection, TVariable, TConnection}"/> serves
    /// (implemented by <see cref="CodabixBasicDeviceChannel{TVariableCollection, TVariable, TConnection}"/> and <see cref="CodabixBasicExchangeChannel{TVariableCollection, TVariable, TConnection}"/>).
    /// </summary>
    /// <typeparam name="TVariableCollection">Represents the variable collection type of the current module.</typeparam>
    /// <typeparam name="TVariable">Represents the variable type of the current module.</typeparam>
    public interface ICodabixBasicChannel<TVariableCollection, TVariable>
        where TVariableCollection : CodabixBasicModuleVariableCollection<TVariable> where TVariable : CodabixBasicModuleVariable<TVariable>
    {
        /// <summary>
        /// Gets the binding of the channel (its entity service and node).
        /// </summary>
        CodabixEntityBinding Binding { get; }

        /// <summary>
        /// Gets the name of the channel.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the status of the channel.
        /// </summary>
        CodabixModuleChannelStatus Status { get; }

        /// <summary>
        /// Gets the variables the worker serves.
        /// </summary>
        TVariableCollection Variables { get; }
    }
}
